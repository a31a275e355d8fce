using System.Windows;
using System.Windows.Input;

namespace App.Controls
{
    /* A check box that reports when the user starts dragging it. */
    internal sealed class DragCheckBox : System.Windows.Controls.CheckBox
    {
        private Point? startPoint = null;
        private event MouseEventHandler dragStarted;

        /* Constructor. */
        public DragCheckBox()
        {
            // The template is looked up from resources in the constructor, which throws if no
            // resource with this key is reachable at that point.
            this.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("txtFileName");
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Center;
        }

        /* Override to track the start point. */
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only a left-button press starts tracking, matching the left-button check in
                // OnPreviewMouseMove.
                this.startPoint = e.GetPosition(this);
            }
        }

        /* Override to track the start point having been let go. */
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Releasing the button clears the start point so a later move without a new press
            // never starts a drag.
            this.startPoint = null;
        }

        /* Override to track the drag coordinates and compare then with the start point. */
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            // The fixed 20 by 20 threshold replaces the system drag distances for this control.
            if (e.LeftButton == MouseButtonState.Pressed && this.startPoint.HasValue && WpfHelpers.IsBeyondDragThreshold(this.startPoint.Value, e.GetPosition(this), 20, 20))
            {
                // The start point is cleared before notifying, so one press raises the drag at
                // most once.
                this.startPoint = null;
                this.OnDragStarted(e);
            }
        }

        /* Adds a handler that is called when a drag starts. */
        public void AddDragStarted(MouseEventHandler handler)
        {
            this.dragStarted += handler;
        }

        /* Removes a handler that is called when a drag starts. */
        public void RemoveDragStarted(MouseEventHandler handler)
        {
            this.dragStarted -= handler;
        }

        /* Notifies the handlers that a drag has started. */
        protected void OnDragStarted(MouseEventArgs e)
        {
            this.dragStarted?.Invoke(this, e);
        }
    }
}
