#nullable enable

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace App.Controls {
    /// <summary>
    /// Text block holding a single hyperlink; clicks, Space, other keys and drags of the link are
    /// reported through its own handlers rather than the inline's events.
    /// </summary>
    internal sealed class FilterPanelControl: TextBlock {
        readonly Hyperlink hyperlink;
        readonly Run run;
        Point? hyperlinkStartPoint;
        MouseEventHandler? mouseMove;
        RoutedEventHandler? clicked;
        KeyEventHandler? previewKeyDown;

        public FilterPanelControl() {
            Padding = new System.Windows.Thickness(0);
            hyperlink = new Hyperlink();
            hyperlink.Click += OnHyperlinkActivated;
            hyperlink.KeyDown += OnHyperlinkActivated;
            // Preview events are used so the drag start is recorded before the hyperlink handles
            // the press itself.
            hyperlink.PreviewMouseDown += OnHyperlinkMouseDown;
            hyperlink.PreviewMouseUp += OnHyperlinkMouseUp;
            hyperlink.PreviewMouseMove += OnHyperlinkMouseMove;
            run = new Run(string.Empty);
            hyperlink.Inlines.Add(run);
            Inlines.Add(hyperlink);
        }

        public static readonly System.Windows.DependencyProperty LinkTextProperty = System.Windows.DependencyProperty.Register(
         nameof(LinkText),
            typeof(string),
            typeof(FilterPanelControl),
            new System.Windows.FrameworkPropertyMetadata(
                null,
                System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnLinkTextPropertyChanged));

        public void FocusLink() {
            hyperlink.Focus();
        }
        public Style GetLinkStyle() {
            return hyperlink.Style;
        }
        public void SetLinkStyle(Style style) {
            hyperlink.Style = style;
        }
        void OnHyperlinkMouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                // Only a left press arms a drag; other buttons leave any earlier start point in
                // place.
                hyperlinkStartPoint = e.GetPosition(hyperlink);
            }
        }
        void OnHyperlinkMouseUp(object sender, MouseButtonEventArgs e) {
            hyperlinkStartPoint = null;
        }
        void OnHyperlinkMouseMove(object sender, MouseEventArgs e) {
            // The start point is taken relative to the hyperlink but the current point relative to
            // this control, so the two differ by the link's offset inside the text block.
            if (e.LeftButton == MouseButtonState.Pressed
                && hyperlinkStartPoint.HasValue
                && WpfHelpers.IsBeyondDragThreshold(hyperlinkStartPoint.Value, e.GetPosition(this), 20, 20)
            ) {
                // Cleared before raising so one press reports at most one drag, even while the
                // mouse keeps moving.
                hyperlinkStartPoint = null;
                OnMouseDragged(e);
            }
        }
        public void AddMouseHandler(MouseEventHandler handler) {
            // Delegate.Combine and Remove accept null, so adding to or removing from an empty list
            // needs no check; removing a handler never added leaves the list unchanged.
            mouseMove = (MouseEventHandler?) Delegate.Combine(mouseMove, handler);
        }
        public void RemoveMouseHandler(MouseEventHandler handler) {
            mouseMove = (MouseEventHandler?) Delegate.Remove(mouseMove, handler);
        }
        protected void OnMouseDragged(MouseEventArgs e) {
            mouseMove?.Invoke(this, e);
        }
        /// <summary>
        /// Runs on every change, including bindings, since the property binds two ways by default;
        /// a null value reaches the run as null.
        /// </summary>
        static void OnLinkTextPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            ((FilterPanelControl)d).SetRunText((string) e.NewValue);
        }

        public string LinkText {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }
        /// <summary>
        /// Writes the run directly without updating LinkText, so the two can disagree after this
        /// call.
        /// </summary>
        public void SetRunText(string newValue) {
            run.Text = newValue;
        }

        public string GetRunText() {
            return run.Text;
        }

        public event RoutedEventHandler Clicked {
            add {
                clicked = (RoutedEventHandler?) Delegate.Combine(clicked, value);
            }
            remove {
                clicked = (RoutedEventHandler?) Delegate.Remove(clicked, value);
            }
        }
        public void AddKeyHandler(KeyEventHandler handler) {
            previewKeyDown = (KeyEventHandler?) Delegate.Combine(previewKeyDown, handler);
        }
        public void RemoveKeyHandler(KeyEventHandler handler) {
            previewKeyDown = (KeyEventHandler?) Delegate.Remove(previewKeyDown, handler);
        }

        protected void OnClicked(RoutedEventArgs e) {
            clicked?.Invoke(this, e);
        }
        protected void OnLinkKeyDown(KeyEventArgs e) {
            // Space is treated as activation and marked handled; all other keys go to the key
            // handlers unhandled, so they still bubble.
            if (e.Key == Key.Space) {
                OnClicked(e);
                e.Handled = true;
            } else {
                previewKeyDown?.Invoke(this, e);
            }
        }
        void OnHyperlinkActivated(object sender, RoutedEventArgs e) {
            OnClicked(e);
        }
        /// <summary>
        /// Overload on KeyEventArgs picks up the hyperlink's KeyDown, while the RoutedEventArgs one
        /// takes Click.
        /// </summary>
        void OnHyperlinkActivated(object sender, KeyEventArgs e) {
            OnLinkKeyDown(e);
        }
    }
} //Namespace
