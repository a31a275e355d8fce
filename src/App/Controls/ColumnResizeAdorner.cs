using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.Controls
{
    /// <summary>
    /// A vertical line over an element, where a column border or a drop would go: at x from its left
    /// edge, or from its right edge.
    /// </summary>
    internal sealed class ColumnResizeAdorner : Adorner
    {
        private static readonly Pen LinePen = CreatePen();
        private readonly bool fromRightEdge;
        private readonly double x;
        private readonly double? height;

        public ColumnResizeAdorner(UIElement adornedElement, bool fromRightEdge, double x, double? height)
            : base(adornedElement)
        {
            this.fromRightEdge = fromRightEdge;
            this.x = x;
            this.height = height;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double left = fromRightEdge ? AdornedElement.RenderSize.Width - x : x;
            drawingContext.DrawLine(LinePen, new Point(left, 0), new Point(left, height ?? AdornedElement.RenderSize.Height));
        }

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.DimGray, 2);
            pen.Freeze();
            return pen;
        }
    }
}
