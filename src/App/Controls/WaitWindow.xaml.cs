/*
 * A wait window that appears only if work outlasts a delay. StartPolling runs a one-shot
 * DispatcherTimer. When it fires, the window closes if CompleteAndClose already set the completed
 * flag, and otherwise it is shown modally. A Cancel button appears only when a
 * CancellationTokenSource is passed in. Pressing it cancels that source, closes the window and
 * then raises the cancelled event. Handlers for that event are added and removed with a lock-free
 * compare-exchange loop.
 */
namespace App.Controls
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    internal sealed partial class WaitWindow : Window
    {
        private DispatcherTimer pollTimer;
        private bool isCompleted;
        private CancellationTokenSource cancellationSource;
        private EventHandler cancelled;

        public WaitWindow(string message, Window owner, CancellationTokenSource cancellationSource = null)
        {
            // The owner is set before the window is shown, so OnLoaded can center the window on
            // it.
            base.Owner = owner;
            this.InitializeComponent();
            this.cancellationSource = cancellationSource;
            this.ProgressPanel.Text = message;
            // The Cancel button is hidden when no cancellation source is given, because there is
            // nothing for it to cancel.
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.cancellationSource != null, new UIElement[] { this.CancelButton });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.CenterOwner(this);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (this.cancellationSource != null)
            {
                // The token is cancelled before the window closes and before the event is raised,
                // so handlers already see it as cancelled.
                this.cancellationSource.Cancel();
            }
            base.Close();
            this.OnCancelled(EventArgs.Empty);
        }

        /// <summary>
        /// After one interval the window either closes, if the work already finished, or is shown
        /// modally. The timer stops first, since ShowDialog blocks until the window closes;
        /// a single tick happens in either case.
        /// </summary>
        private void OnPollTimerTick(object sender, EventArgs e)
        {
            this.pollTimer.Stop();
            if (this.isCompleted)
            {
                base.Close();
            }
            else
            {
                this.ShowDialog();
            }
        }

        public void StartPolling(int milliseconds)
        {
            // The interval is in milliseconds. A DispatcherTimer fires on the dispatcher thread,
            // so the tick can show or close the window directly.
            this.pollTimer = new DispatcherTimer { 
                Interval = new TimeSpan(0, 0, 0, 0, milliseconds)
            };
            this.pollTimer.Tick += new EventHandler(this.OnPollTimerTick);
            this.pollTimer.Start();
        }

        public void CompleteAndClose()
        {
            // The flag is set first, so a tick that still arrives closes the window instead of
            // showing it.
            this.isCompleted = true;
            // The timer is null when StartPolling was never called.
            if (this.pollTimer != null)
            {
                this.pollTimer.Stop();
            }
            base.Close();
        }

        /// <summary>
        /// Retries until no other thread has changed the delegate between the read and the swap.
        /// CompareExchange returns the value it found, and that matches the snapshot only when the
        /// new combined delegate was stored.
        /// </summary>
        public void AddCancelledHandler(EventHandler handler)
        {
            EventHandler eventHandler = this.cancelled;
            while (true)
            {
                EventHandler left = eventHandler;
                EventHandler combined = (EventHandler) Delegate.Combine(left, handler);
                if (left == Interlocked.CompareExchange<EventHandler>(ref this.cancelled, combined, left))
                {
                    break;
                }
                eventHandler = this.cancelled;
            }
        }

        /// <summary>
        /// Uses the same retry loop as AddCancelledHandler. Removing a handler that is not in the
        /// list leaves the delegate unchanged.
        /// </summary>
        public void RemoveCancelledHandler(EventHandler handler)
        {
            EventHandler eventHandler = this.cancelled;
            while (true)
            {
                EventHandler left = eventHandler;
                EventHandler remaining = (EventHandler) Delegate.Remove(left, handler);
                if (left == Interlocked.CompareExchange<EventHandler>(ref this.cancelled, remaining, left))
                {
                    break;
                }
                eventHandler = this.cancelled;
            }
        }

        /// <summary>
        /// With no subscribers, raising the event does nothing.
        /// </summary>
        protected void OnCancelled(EventArgs e)
        {
            if (this.cancelled != null)
            {
                this.cancelled(this, e);
            }
        }
    }
}
