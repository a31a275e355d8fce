/*
 * A dialog window that lists numbered rows in a DataViewController. Each row gets a "Row n" label
 * plus a heading and text looked up from supplied (index, heading, text) tuples. The static
 * helpers set the caption, row count, initial size and items before the window appears. The Loaded
 * handler then sizes the controller, adds the rows and, unless the window is a tool window, adds a
 * Close button. Show blocks until the dialog closes, while OpenToolWindow shows it without
 * blocking and returns it.
 */
using App.Controls;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

internal class TextListDialog : OwnedDialogWindow
{
    private string mCaption = string.Empty;
    private int mCount;
    private double mInitialWidth;
    private double mInitialHeight;
    private List<Tuple<int, string, string>> mSuppliedModelLines;
    private DataViewController mDataViewController;
    /// <summary>
    /// Protected so derived windows can reach the layout grid that holds the data view and the
    /// optional footer.
    /// </summary>
    protected Grid layoutGrid;

    public TextListDialog()
    {
        Loaded += TextListDialog_Loaded;

        layoutGrid = new Grid();
        layoutGrid.AddGridRow(new GridLength(1, GridUnitType.Star));

        mDataViewController = new DataViewController()
        {
            Margin = new Thickness(10),
        };
        mDataViewController.AddToGrid(layoutGrid, 0, 0, 1, 1);

        Content = layoutGrid;
    }

    public string GetCaption()
    {
        return mCaption;
    }
    public void SetCaption(string value)
    {
        mCaption = value;
    }

    public int GetRowCount()
    {
        return mCount;
    }
    public void SetRowCount(int value)
    {
        mCount = value;
    }

    /// <summary>
    /// These store the item size handed to the data view controller, not the window's own Width and
    /// Height.
    /// </summary>
    public double GetWidth()
    {
        return mInitialWidth;
    }
    public void SetWidth(double value)
    {
        mInitialWidth = value;
    }

    public double GetHeight()
    {
        return mInitialHeight;
    }
    public void SetHeight(double value)
    {
        mInitialHeight = value;
    }

    public List<Tuple<int, string, string>> GetItems()
    {
        return mSuppliedModelLines;
    }
    public void SetItems(List<Tuple<int, string, string>> value)
    {
        mSuppliedModelLines = value;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Escape closes the window in every style, including tool windows that have no Close
        // button; the key event still passes on to the base handler.
        if (e.Key == Key.Escape)
        {
            this.Close();
        }
        base.OnPreviewKeyDown(e);
    }

    private void TextListDialog_Loaded(object sender, EventArgs e)
    {
        // This needs the size, count and items already set, which both static helpers do before
        // showing the window.
        mDataViewController.SetItemSize(this.GetWidth(), this.GetHeight());

        LoadModelLines();
        if (this.WindowStyle != WindowStyle.ToolWindow)
        {
            InitializeFooter();
        }
    }

    private void InitializeFooter()
    {
        // An auto-sized row makes the footer take only the button's height below the star-sized
        // row.
        layoutGrid.AddGridRow(GridLength.Auto);
        Button closeButton = ControlFactory.CreateButton("Close", 75, 25, new Thickness(10, 0, 10, 10), HorizontalAlignment.Center, VerticalAlignment.Center, null);
        closeButton.IsDefault = true;
        // With IsDefault and IsCancel both set, Enter and Escape both activate the button.
        closeButton.IsCancel = true;
        closeButton.AddToGrid(layoutGrid, 0, 1, 1, 1);
    }

    private void LoadModelLines()
    {
        // Indexes run from 1 up to the row count inclusive, so a count of 0 or less adds no rows.
        for (int i = 1; i <= this.GetRowCount(); i++)
        {
            string displayHeading = string.Empty;
            string rowModel = string.Empty;
            if (!CollectionUtil.IsListNullOrEmpty(this.GetItems()))
            {
                // Items are matched by Item1, not by their position in the list. With a count of 3
                // and tuples for 1 and 3, row 2 gets an empty heading and text. SingleOrDefault
                // throws if two tuples share an index.
                Tuple<int, string, string> line = this.GetItems().SingleOrDefault(c => c.Item1 == i);
                if (line != null)
                {
                    displayHeading = line.Item2;
                    rowModel = line.Item3;
                }
            }
            // The format string uses only its second argument, so for i = 3 the label text is "Row
            // 3".
            mDataViewController.AddRow(ImageLoader.ToMonospacedText(string.Format("Row {1}", this.GetCaption(), i)), displayHeading, rowModel);
        }
    }

    public static void Show(string title, string caption, int controlsCount, double initialWidth, double initialHeight, List<Tuple<int, string, string>> suppliedModelLines, Window owner)
    {
        TextListDialog dataViewWindow = new TextListDialog()
        {
            Title = title,
        };
        dataViewWindow.SetCaption(caption);
        dataViewWindow.SetRowCount(controlsCount);
        dataViewWindow.SetWidth(initialWidth);
        dataViewWindow.SetHeight(initialHeight);
        dataViewWindow.SetItems(suppliedModelLines);
        dataViewWindow.Owner = owner;
        // ShowDialog blocks until the dialog closes.
        dataViewWindow.ShowDialog();
    }

    public static TextListDialog OpenToolWindow(string title, string caption, int controlsCount, double initialWidth, double initialHeight, List<Tuple<int, string, string>> suppliedModelLines, Window owner)
    {
        TextListDialog dataViewWindow = new TextListDialog()
        {
            Title = title,
        };
        dataViewWindow.SetCaption(caption);
        dataViewWindow.SetRowCount(controlsCount);
        dataViewWindow.SetWidth(initialWidth);
        dataViewWindow.SetHeight(initialHeight);
        dataViewWindow.SetItems(suppliedModelLines);
        // The tool-window style also means the Loaded handler adds no Close button.
        dataViewWindow.WindowStyle = WindowStyle.ToolWindow;
        dataViewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        dataViewWindow.SetNotifyParentWindow(false);
        dataViewWindow.Owner = owner;
        // Show returns at once, so the caller gets back the still-open window.
        dataViewWindow.Show();

        return dataViewWindow;
    }
}
