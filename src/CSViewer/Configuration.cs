/*
 * Keeps the viewer's window placements, window state, filter panel height, update settings and
 * tutorial flag, and round-trips them through an XML file under a Configuration root. Read
 * overwrites the defaults set by the initializers only for values present in an existing file.
 * Save rebuilds the whole document and overwrites the file. Element names written in Save match
 * the names looked up in Read.
 */
using System.IO;
using System.Windows;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace CSViewer
{
    internal class Configuration
    {
        /// <summary>
        /// The main window default includes a position and a size; the dialog defaults pass only
        /// two numbers.
        /// </summary>
        public LocationAndSize MainWindowLocationAndSize { get; private set; } = new LocationAndSize("MainWindow", 0, 0, 1024, 768);
        public WindowState MainWindowState { get; set; }

        public LocationAndSize LoadFileDialogLocationAndSize { get; private set; } = new LocationAndSize("LoadFileDialog", 600, 500);

        public LocationAndSize TableMetadataDialogLocationAndSize { get; private set; } = new LocationAndSize("TableMetadataDialog", 800, 500);

        public LocationAndSize LoadProgressWindowLocationAndSize { get; private set; } = new LocationAndSize("LoadProgressWindow", 600, 400);

        /// <summary>
        /// Stored as a string and written back unchanged.
        /// </summary>
        public string FilterPanelHeight { get; set; } = "280";

        public UpdateSettings CheckUpdatesConfiguration { get; set; } = new UpdateSettings(null);

        public bool ShowQuickTutorial { get; set; } = true;

        
        public void Read(string fileName)
        {
            // A missing file keeps every default untouched.
            if (!File.Exists(fileName))
            {
                return;
            }

            XDocument doc = XDocument.Load(fileName);
            XElement root = doc.Element("Configuration");

            MainWindowLocationAndSize.Read(root);
            // Normal is used when the element is absent.
            MainWindowState = root.GetXElementEnumValue<WindowState>("MainWindowState", WindowState.Normal);

            LoadFileDialogLocationAndSize.Read(root);
            TableMetadataDialogLocationAndSize.Read(root);
            LoadProgressWindowLocationAndSize.Read(root);

            // The current value is passed as the fallback, so an absent element keeps the
            // initializer's value.
            FilterPanelHeight = root.GetXElementValue("FilterPanelHeight", FilterPanelHeight);
            CheckUpdatesConfiguration.LoadFrom(root);

            ShowQuickTutorial = root.GetXElementBoolValue("ShowQuickTutorial", ShowQuickTutorial);
        }


        public void Save(string fileName)
        {
            // Each save starts from an empty root, so nothing from a previously read file survives
            // unless it is held in these properties.
            XElement root = new XElement("Configuration");
            MainWindowLocationAndSize.Save(root);
            LoadFileDialogLocationAndSize.Save(root);
            TableMetadataDialogLocationAndSize.Save(root);
            LoadProgressWindowLocationAndSize.Save(root);

            root.Add(
                new XElement("MainWindowState", MainWindowState),
                new XElement("FilterPanelHeight", FilterPanelHeight),
                new XElement("ShowQuickTutorial", ShowQuickTutorial));

            CheckUpdatesConfiguration.SaveTo(root);

            XDocument doc = new XDocument(root);
            doc.Save(fileName);
        }
    }
}
