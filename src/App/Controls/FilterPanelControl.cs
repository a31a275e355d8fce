/*
 * A text block that holds a single hyperlink, whose text comes from the LinkText property, which
 * binds two-way by default. Clicking the link or pressing Space on it raises Clicked. Other keys
 * go to the registered key handlers. Preview mouse handlers on the hyperlink record where a
 * left-button press happened and report one drag once movement passes the threshold; the start
 * point is cleared on release or after the drag is reported.
 */
#nullable enable

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace App.Controls {
    internal sealed class FilterPanelControl: TextBlock {
        readonly Hyperlink hyperlink;
        readonly Run run;
        /// <summary>
        /// Press position relative to the hyperlink; null when no drag is pending.
        /// </summary>
        Point? hyperlinkStartPoint;
        MouseEventHandler? mouseDragged;
        RoutedEventHandler? clicked;
        KeyEventHandler? keyDown;

        public FilterPanelControl() {
            Padding = new System.Windows.Thickness(0);
            hyperlink = new Hyperlink();
            hyperlink.Click += OnHyperlinkActivated;
            hyperlink.KeyDown += OnHyperlinkKeyDown;
            hyperlink.PreviewMouseDown += OnHyperlinkMouseDown;
            hyperlink.PreviewMouseUp += OnHyperlinkMouseUp;
            hyperlink.PreviewMouseMove += OnHyperlinkMouseMove;
            run = new Run(string.Empty);
            hyperlink.Inlines.Add(run);
            // The run sits inside the hyperlink, so its text is the visible, clickable link text.
            Inlines.Add(hyperlink);
        }

        /// <summary>
        /// Defaults to null, and each new value is pushed into the run through
        /// OnLinkTextPropertyChanged.
        /// </summary>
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
                hyperlinkStartPoint = e.GetPosition(hyperlink);
            }
        }
        void OnHyperlinkMouseUp(object sender, MouseButtonEventArgs e) {
            hyperlinkStartPoint = null;
        }
        void OnHyperlinkMouseMove(object sender, MouseEventArgs e) {
            // The drag test passes a threshold of 20 by 20 to WpfHelpers.IsBeyondDragThreshold and
            // needs the left button still held.
            if (e.LeftButton == MouseButtonState.Pressed
                && hyperlinkStartPoint.HasValue
                && WpfHelpers.IsBeyondDragThreshold(hyperlinkStartPoint.Value, e.GetPosition(this), 20, 20)
            ) {
                // Clearing the start point means a single press reports at most one drag.
                hyperlinkStartPoint = null;
                OnMouseDragged(e);
            }
        }
        public void AddMouseDraggedHandler(MouseEventHandler handler) {
            mouseDragged = (MouseEventHandler?) Delegate.Combine(mouseDragged, handler);
        }
        public void RemoveMouseDraggedHandler(MouseEventHandler handler) {
            mouseDragged = (MouseEventHandler?) Delegate.Remove(mouseDragged, handler);
        }
        protected void OnMouseDragged(MouseEventArgs e) {
            mouseDragged?.Invoke(this, e);
        }
        /// <summary>
        /// Runs whenever LinkText changes, including through a binding, and copies the new value
        /// into the run.
        /// </summary>
        static void OnLinkTextPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
            ((FilterPanelControl)d).SetRunText((string) e.NewValue);
        }

        public string LinkText {
            get { return (string)GetValue(LinkTextProperty); }
            set { SetValue(LinkTextProperty, value); }
        }
        /// <summary>
        /// Setting the run directly leaves LinkText unchanged, so the property and the shown text
        /// can differ until LinkText changes again.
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
            keyDown = (KeyEventHandler?) Delegate.Combine(keyDown, handler);
        }
        public void RemoveKeyHandler(KeyEventHandler handler) {
            keyDown = (KeyEventHandler?) Delegate.Remove(keyDown, handler);
        }

        protected void OnClicked(RoutedEventArgs e) {
            clicked?.Invoke(this, e);
        }
        protected void OnLinkKeyDown(KeyEventArgs e) {
            // Space becomes a click and is marked handled, without reaching the key handlers;
            // other keys go to the key handlers and are not marked handled here.
            if (e.Key == Key.Space) {
                OnClicked(e);
                e.Handled = true;
            } else {
                keyDown?.Invoke(this, e);
            }
        }
        void OnHyperlinkActivated(object sender, RoutedEventArgs e) {
            OnClicked(e);
        }
        /// <summary>
        /// Takes the hyperlink's KeyDown.
        /// </summary>
        void OnHyperlinkKeyDown(object sender, KeyEventArgs e) {
            OnLinkKeyDown(e);
        }
    }
} //Namespace
