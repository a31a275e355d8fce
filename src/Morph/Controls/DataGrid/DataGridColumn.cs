/*
 * Holds a grid column's header, width and optional extra visuals: an arrow content kind and a
 * highlight kind, each with a color. Brushes and the highlight pen are built lazily from those
 * colors, frozen and cached, and setting a color drops the cache so the next read rebuilds it.
 * With no explicit color, the color getters fall back to the owning grid's text color, so DataGrid
 * must be assigned before they are read.
 */
using System;
using System.Windows;
using System.Windows.Media;
using App.Controls;

namespace Morph.Controls.DataGrid
{
    /// <summary>
    /// Provides DataGrid columns information.
    /// </summary>
    internal class DataGridColumn
    {
        // Header.
        public string Name { get; set; } = string.Empty;

        public int Width { get; set; } = DefaultWidth;
        /// <summary>
        /// The width bounds below are constants only; the Width setter stores any value as given.
        /// </summary>
        public const int DefaultWidth = 80;
        public const int MinWidth = 25;
        public const int MaxWidth = 1000;

        public const int ArrowContentMargin = 4;


        public DataGridColumn()
        {

        }

        public DataGridColumn(string name)
        {
            Name = name;
        }

        public DataGridColumn(string name, int width)
        {
            Name = name;
            Width = width;
        }


        /// <summary>
        /// Lazy parses each geometry once, on first use, and the result is shared by every column.
        /// </summary>
        public static Lazy<Geometry> ArrowUpGeometry = new Lazy<Geometry>(()
            => Geometry.Parse("M 1,1 7.5,7 14,1"));

        public static Lazy<Geometry> ArrowDownGeometry = new Lazy<Geometry>(()
            => Geometry.Parse("M 1,8 7.5,2 14,8"));


        /// <summary>
        /// Column's additional content.
        /// </summary>
        public ArrowKind AdditionalContentType { get; set; }
        private Color? _additionalContentColor = null;
        private Brush _additionalContentBrush = null;


        /// <summary>
        /// Column's content highlight.
        /// </summary>
        public ColumnHighlightType AdditionalHighlightType { get; set; }
        private Color? _additionalHighlightColor = null;
        private Brush _additionalHighlightBrush = null;
        private Pen _additionalHighlightPen = null;

        
        public object Tag { get; set; }
        public DataGridControl DataGrid { get; set; }


        public Color? AdditionalContentColor
        {
            get
            {
                // An explicit color wins; otherwise the grid's text color is read on every call.
                return _additionalContentColor ?? DataGrid.GetTextColor();
            }

            set
            {
                _additionalContentColor = value;
                _additionalContentBrush = null;
            }
        }

        public Brush AdditionalContentBrush
        {
            get
            {
                if (_additionalContentBrush == null)
                {
                    _additionalContentBrush = new SolidColorBrush(AdditionalContentColor.Value);
                    // A frozen brush cannot change and can be shared across threads and renders
                    // cheaply.
                    _additionalContentBrush.Freeze();
                }

                return _additionalContentBrush;
            }
        }


        public Color? AdditionalHighlightColor
        {
            get
            {
                return _additionalHighlightColor ?? DataGrid.GetTextColor();
            }

            set
            {
                // Both cached brush and pen are reset because the pen is built from the brush.
                _additionalHighlightColor = value;
                _additionalHighlightBrush = null;
                _additionalHighlightPen = null;
            }
        }

        public Brush AdditionalHighlightBrush
        {
            get
            {
                if (_additionalHighlightBrush == null)
                {
                    _additionalHighlightBrush = new SolidColorBrush(AdditionalHighlightColor.Value);
                    _additionalHighlightBrush.Freeze();
                }

                return _additionalHighlightBrush;
            }
        }

        public Pen AdditionalHighlightPen
        {
            get
            {
                if (_additionalHighlightPen == null)
                {
                    // The pen is cached with the dash style chosen at creation, so a later change
                    // of AdditionalHighlightType alone does not rebuild it; only setting the color
                    // resets it.
                    _additionalHighlightPen = new Pen(AdditionalHighlightBrush, 2);
                    _additionalHighlightPen.DashCap = PenLineCap.Flat;
                    if (AdditionalHighlightType == ColumnHighlightType.Dotted)
                    {
                        // WPF dash lengths are multiples of the pen thickness, so with thickness 2
                        // this is a 2-unit dash followed by a 2-unit gap.
                        _additionalHighlightPen.DashStyle = new DashStyle(new DoubleCollection() { 1, 1 }, 0);
                    }
                    _additionalHighlightPen.Freeze();
                }

                return _additionalHighlightPen;
            }
        }
    }
}
