/*
 * A label on a colored border whose text is hidden unless its measured width is smaller than the
 * control's new width, and whose background switches between the active and inactive brush
 * resources.
 */
#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CSViewer;
using wp = Morph.CSContracts.Util.WpfUtil;

namespace App.Controls {
    internal sealed partial class TruncatingLabel: UserControl {
        bool active;

        public TruncatingLabel() {
            InitializeComponent();
            SetActive(false);
            SizeChanged += OnSizeChanged;
        }
        /// <summary>
        /// For example, text 120 wide is hidden when the control is resized to 100 and shown at
        /// 130; the check runs only on size changes, not when the text is set.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            wp.SetVisibility((contentText.ActualWidth < e.NewSize.Width), contentText);
        }
        public string GetContent() {
            return contentText.Text;
        }
        public void SetContent(string text) {
            contentText.Text = text;
        }
        public bool IsActive() {
            return active;
        }
        public void SetActive(bool value) {
            active = value;
            backgroundBorder.Background = (Brush) FindResource(IsActive() ? UIResources.ActiveLabelBrush : UIResources.InactiveLabelBrush);
        }
    }
} //Namespace
