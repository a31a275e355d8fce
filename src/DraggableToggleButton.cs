/*
 * An abstract toggle button that turns a left-button press followed by enough pointer movement
 * into a drag. OnMouseDown records where the press began, and OnMouseMove compares each new
 * position with that point. Once the movement passes the threshold, the button is checked and
 * DragMoved is raised. Releasing the button or starting a drag clears the point, so one press
 * raises DragMoved at most once.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

internal abstract class DraggableToggleButton : ToggleButton
{
    /// <summary>
    /// Null whenever no left-button press is pending.
    /// </summary>
    private Point? mostRecentMouseDownPoint;
    private MouseEventHandler dragMoved;

    protected DraggableToggleButton()
    {
    }

    #region On Events

    protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
        {
            mostRecentMouseDownPoint = e.GetPosition(this);
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
    {
        mostRecentMouseDownPoint = null;

        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed
            && mostRecentMouseDownPoint.HasValue
            )
        {
            if (WpfHelpers.IsBeyondDragThreshold(e.GetPosition(this), mostRecentMouseDownPoint.Value, null, null))
            {
                // Clearing the point here stops later moves in the same press from raising the
                // event again.
                mostRecentMouseDownPoint = null;

                this.IsChecked = true;
                RaiseDragMoved(e);
            }
        }
        // Every move is marked handled, whether or not a drag started.
        e.Handled = true;
    }

    public void AddDragMoved(MouseEventHandler value)
    {
        // Adds without a lock: the combined delegate is stored only if the field still holds the
        // value that was read. If another thread changed it in between, the loop retries with the
        // new value.
        MouseEventHandler handler = dragMoved;
        MouseEventHandler oldValue;
        do
        {
            oldValue = handler;
            MouseEventHandler newValue = oldValue + value;
            handler = System.Threading.Interlocked.CompareExchange(ref dragMoved, newValue, oldValue);
        }
        while (handler != oldValue);
    }

    public void RemoveDragMoved(MouseEventHandler value)
    {
        MouseEventHandler handler = dragMoved;
        MouseEventHandler oldValue;
        do
        {
            oldValue = handler;
            MouseEventHandler newValue = oldValue - value;
            handler = System.Threading.Interlocked.CompareExchange(ref dragMoved, newValue, oldValue);
        }
        while (handler != oldValue);
    }

    protected virtual void RaiseDragMoved(System.Windows.Input.MouseEventArgs e)
    {
        dragMoved?.Invoke(this, e);
    }

    #endregion On Events
}
