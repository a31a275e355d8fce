/*
 * A list row control that shows a text label with a small image button docked on its right. It
 * paints itself with one of two brushes, chosen by a highlighted flag. A left-button press
 * followed by movement past the drag threshold becomes one MouseDragged event. A click on the
 * image button raises the changed notification. Dragging depends on dragStartPoint: a press sets
 * it, and a release or the first reported drag clears it, so each press yields at most one drag.
 */
#nullable enable

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CSViewer;
using Morph.Controls;

namespace App.Controls {
    internal sealed class ActionTextRow: UserControl {
        bool highlighted;
        readonly DockPanel panel;
        readonly TextBlock label;
        readonly ImageButton actionButton;
        /// <summary>
        /// Both brushes are looked up once in the constructor, so SetHighlighted does not pick up
        /// resource changes made after construction.
        /// </summary>
        readonly Brush highlightBrush;
        readonly Brush normalBrush;
        /// <summary>
        /// Position of the last left-button press, relative to this row; null when no drag is
        /// pending.
        /// </summary>
        Point? dragStartPoint;
        MouseEventHandler? mouseDragged;
        EventHandler? changed;

        public ActionTextRow() {
            highlightBrush = (Brush) FindResource(UIResources.HighlightedRowBrush);
            normalBrush = (Brush) FindResource(UIResources.NormalRowBrush);
            panel = new DockPanel {
                LastChildFill = true
            };
            Content = panel;
            actionButton = ControlFactory.CreateImageButton(ImageLoader.Load(UIResources.RowActionImage), UIText.RowActionToolTip, 20, 20, 16, 16, new Thickness(2), null, HorizontalAlignment.Left, VerticalAlignment.Center, null, OnActionButtonClick);
            actionButton.ImageMargin = 0;
            actionButton.Focusable = false;
            // The button is docked and added before the label because LastChildFill gives the
            // remaining width to the last child, which is the label.
            DockPanel.SetDock(actionButton, Dock.Right);
            panel.Children.Add(actionButton);
            label = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, (Brush) FindResource(UIResources.RowTextBrush));
            label.Padding = new Thickness(4, 0, 4, 0);
            panel.Children.Add(label);
            // Applies the normal brush at start, since highlighted starts out false.
            UpdateBackground();
        }
        void UpdateBackground() {
            Background = highlighted ? highlightBrush : normalBrush;
        }
        void OnActionButtonClick(object sender, RoutedEventArgs e) {
            RaiseChanged();
        }
        public string GetLabel() {
            return label.Text;
        }
        public void SetLabel(string text) {
            label.Text = text;
        }
        public bool GetHighlighted() {
            return highlighted;
        }
        public void SetHighlighted(bool value) {
            highlighted = value;
            UpdateBackground();
        }
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                dragStartPoint = e.GetPosition(this);
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e) {
            dragStartPoint = null;
            base.OnMouseUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed && dragStartPoint.HasValue) {
                // Clearing the start point stops later moves from raising the event again until
                // the next left press.
                if (WpfHelpers.IsBeyondDragThreshold(e.GetPosition(this), dragStartPoint.Value, null, null)) {
                    dragStartPoint = null;
                    RaiseMouseDragged(e);
                }
            }
            // Every move is marked handled, whether or not a drag started, and the base handler is
            // not called.
            e.Handled = true;
        }
        public event MouseEventHandler MouseDragged {
            add {
                mouseDragged = (MouseEventHandler?) Delegate.Combine(mouseDragged, value);
            }
            remove {
                mouseDragged = (MouseEventHandler?) Delegate.Remove(mouseDragged, value);
            }
        }
        protected void RaiseMouseDragged(MouseEventArgs e) {
            mouseDragged?.Invoke(this, e);
        }
        /// <summary>
        /// Changed handlers use add and remove methods instead of an event; in this class only the
        /// action button's click raises them.
        /// </summary>
        public void AddChangedHandler(EventHandler handler) {
            changed = (EventHandler?) Delegate.Combine(changed, handler);
        }
        public void RemoveChangedHandler(EventHandler handler) {
            changed = (EventHandler?) Delegate.Remove(changed, handler);
        }
        protected void RaiseChanged() {
            changed?.Invoke(this, EventArgs.Empty);
        }
    }
} //Namespace
