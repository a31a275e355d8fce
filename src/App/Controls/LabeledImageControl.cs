/*
 * Builds a two-column row inside a Border in code: a 16 by 16 image sits in an auto-sized first
 * column, and a text block capped at 200 high sits in a star-sized second column. Properties and
 * get/set pairs pass straight through to the image, the text block and the grid. The AddButton
 * overloads and AddImageButton extend the grid with a button, either below the row or in a new
 * third column. AddCopyButton uses the third-column form to copy Text to the clipboard.
 */
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.Controls
{
    internal class LabeledImageControl : UserControl
    {
        private readonly Image cardImage;
        private readonly TextBlock cardText;
        protected readonly Grid layout;
        protected readonly Border border;


        public LabeledImageControl()
        {
            border = new Border();
            layout = new Grid();
            // The Auto column sizes to the image, and the star column gives the text whatever
            // width remains.
            WpfUtil.AddGridColumns( layout, GridLength.Auto, new GridLength( 1, GridUnitType.Star ) );

            cardText = ControlFactory.CreateTextBlock( string.Empty, new Thickness( 5, 0, 0, 0 ), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null );
            cardText.MaxHeight = 200;

            cardImage = ControlFactory.CreateImage( null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null );
            // These calls place the image in column 0 and the text in column 1, both in row 0 with
            // spans of 1. The Add methods below use the same argument order.
            WpfUtil.AddToGrid( cardImage, layout, 0, 0, 1, 1 );
            WpfUtil.AddToGrid( cardText, layout, 1, 0, 1, 1 );

            border.Child = layout;
            Content = border;
        }

        public virtual string Text
        {
            get { return cardText.Text; }
            set { cardText.Text = value; }
        }

        public InlineCollection GetInlines()
        {
            return cardText.Inlines;
        }

        public ImageSource Icon
        {
            get
            {
                return cardImage.Source;
            }
            set
            {
                cardImage.Source = value;
            }
        }

        public double GetIconWidth()
        {
            return cardImage.Width;
        }

        public void SetIconWidth(double imageWidth)
        {
            cardImage.Width = imageWidth;
        }

        public double GetIconHeight()
        {
            return cardImage.Height;
        }

        public void SetIconHeight(double imageHeight)
        {
            cardImage.Height = imageHeight;
        }

        public HorizontalAlignment GetAlignment()
        {
            return layout.HorizontalAlignment;
        }

        public void SetAlignment(HorizontalAlignment horizontalAlignment)
        {
            layout.HorizontalAlignment = horizontalAlignment;
        }

        public Button AddButton(string text, double width, HorizontalAlignment horizontalAlignment, RoutedEventHandler clickHandler )
        {
            // Adds two Auto rows, so the existing image and text stay in row 0 and the button goes
            // in row 1 spanning both columns. The alignment argument then places it within that
            // span.
            WpfUtil.AddGridRows( layout, GridLength.Auto, GridLength.Auto );

            var button = ControlFactory.CreateButton( text, width, 24, new Thickness( 5 ), horizontalAlignment, VerticalAlignment.Center, clickHandler );
            WpfUtil.AddToGrid( button, layout, 0, 1, 2, 1 );

            return button;
        }

        public Button AddButton( string text, double width, RoutedEventHandler clickHandler )
        {
            // Adds a third Auto column and places the button in it, to the right of the text on
            // the first row.
            layout.ColumnDefinitions.Add( new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto } );

            var button = ControlFactory.CreateButton( text, width, 24, new Thickness( 5 ), HorizontalAlignment.Right, VerticalAlignment.Center, clickHandler );
            WpfUtil.AddToGrid( button, layout, 2, 0, 1, 1 );

            return button;
        }

        public ImageButton AddImageButton( ImageSource image, string tooltipText, double width, double height, Thickness? padding, RoutedEventHandler clickHandler )
        {
            layout.ColumnDefinitions.Add( new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto } );

            var button = ControlFactory.CreateImageButton( image, tooltipText, 24, 24, 16, 16, new Thickness(5), padding, HorizontalAlignment.Right, VerticalAlignment.Center, null, clickHandler );
            WpfUtil.AddToGrid( button, layout, 2, 0, 1, 1 );

            return button;
        }

        public void AddCopyButton()
        {
            // The button copies Text as it is at click time, not the text present when the button
            // was added.
            AddImageButton( ImageLoader.Load( "CopyToClipboardIcon" ), "Copy To Clipboard", 24, 24, new Thickness( 0 ), OnCopyClicked );
        }

        private void OnCopyClicked( object sender, RoutedEventArgs e )
        {
            ClipboardHelper.CopyToClipboard( Text );
        }

    }
}
