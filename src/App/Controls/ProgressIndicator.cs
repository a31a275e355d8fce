namespace App.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Morph.CSContracts.Util;

    /// <summary>
    /// A progress bar that shows a percentage.
    /// </summary>
    internal sealed class ProgressIndicator : UserControl
    {
        /// <summary>
        /// The label.
        /// </summary>
        private TextBlock labelText;

        /// <summary>
        /// The filled rectangle.
        /// </summary>
        private Rectangle fillRectangle;

        /// <summary>
        /// The percent.
        /// </summary>
        private double percent;

        /// <summary>
        /// The border.
        /// </summary>
        private Border border;

        /// <inheritdoc />
        public ProgressIndicator()
        {
            var grid = new Grid();
            // The border holds the grid, and the fill rectangle and the label share its single
            // cell, so the label is drawn over the fill.
            this.border = ControlFactory.CreateBorder(grid, "PercentProgressBarBackground", "PercentProgessBarFill", null, null, null, null);

            this.Content = this.border;

            this.labelText = ControlFactory.CreateTextBlock(string.Empty, new Thickness(2), HorizontalAlignment.Center, VerticalAlignment.Center, false, true, false, null);
            this.fillRectangle = new Rectangle
            {
                Fill = (System.Windows.Media.Brush)this.FindResource("PercentProgessBarFill"),
                Stretch = Stretch.Fill
            };

            // The rectangle is added first so that the label, added after it, stays on top.
            WpfUtil.AddToGrid(this.fillRectangle, grid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(this.labelText, grid, 0, 0, 1, 1);

            this.SizeChanged += this.OnSizeChanged;
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        /// <summary>
        /// Gets the show <see cref="TextBlock" />'s text.
        /// </summary>
        public string GetLabelText()
        {
            return this.labelText.Text;
        }

        /// <summary>
        /// Sets the show <see cref="TextBlock" />'s text.
        /// </summary>
        public void SetLabelText(string text)
        {
            this.labelText.Text = text;
            // The tooltip shows the same text, so a label clipped by a narrow bar can still be
            // read.
            this.ToolTip = text;
        }

        /// <summary>
        /// Gets the <see cref="labelText"/> alignment.
        /// </summary>
        public HorizontalAlignment GetLabelAlignment()
        {
            return this.labelText.HorizontalAlignment;
        }

        /// <summary>
        /// Sets the <see cref="labelText"/> alignment.
        /// </summary>
        public void SetLabelAlignment(HorizontalAlignment alignment)
        {
            this.labelText.HorizontalAlignment = alignment;
        }

        /// <summary>
        /// Gets or sets percent.
        /// </summary>
        public double Percent { get => this.percent;
            set
            {
                // Values from 0 to 100 inclusive are accepted; anything else throws and the
                // current value is kept.
                if (!NumberUtil.IsBetween(value, 0d, 100d, true, true))
                {
                    throw new System.ArgumentOutOfRangeException("Percent");
                }

                this.percent = value;
                this.DrawProgressBar();
            }
        }

        /// <summary>
        /// Gets the <see cref="border"/> thickness.
        /// </summary>
        public Thickness GetBorderThickness()
        {
            return this.border.BorderThickness;
        }

        /// <summary>
        /// Sets the <see cref="border"/> thickness.
        /// </summary>
        public void SetBorderThickness(Thickness thickness)
        {
            this.border.BorderThickness = thickness;
        }

        /// <summary>
        /// Gets the ProgressBar fill brush.
        /// </summary>
        public System.Windows.Media.Brush GetFillBrush()
        {
            return this.fillRectangle.Fill;
        }

        /// <summary>
        /// Sets the ProgressBar fill brush.
        /// </summary>
        public void SetFillBrush(System.Windows.Media.Brush brush)
        {
            this.fillRectangle.Fill = brush;
        }

        /// <summary>
        /// Draws the <see cref="Rectangle"/>.
        /// </summary>
        private void DrawProgressBar()
        {
            // The fill width is scaled to the current width, so 25 percent of a 200 wide bar gives
            // a fill 50 wide.
            double width = ((this.percent * this.ActualWidth) / 100D);

            // Any value above zero shows at least one pixel, so 0.1 percent of 200 gives 1 instead
            // of 0.2.
            if (width < 1 && this.percent > 0)
            {
                width = 1;
            }

            // The fill is drawn by shrinking it with a right margin equal to the unfilled width;
            // on a bar 200 wide at 25 percent that margin is 150.
            this.fillRectangle.Margin = new Thickness(0, 0, this.ActualWidth - width, 0);
        }

        /// <summary>
        /// Adjust drawing rectangle when this resized.
        /// </summary>
        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.DrawProgressBar();
        }

        /// <summary>
        /// Adjust drawing rectangle when this visiable changed.
        /// </summary>
        private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            this.DrawProgressBar();
        }
    }
}
