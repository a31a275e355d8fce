/*
 * Progress dialog for a list of FileLoadItem entries that appears only after a delay. StartTimer
 * arms a DispatcherTimer whose first tick shows the window modally, unless ForceClose ran first.
 * Cancel triggers the shared CancellationTokenSource and closes the window. ResetCancelButton
 * drops that source, so Cancel then only closes. Size and position are loaded in the constructor
 * and saved on closing through WindowLayout.Sync.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace App.Controls
{
    internal sealed partial class ProgressWindow : Window
    {
        private List<FileLoadItem> items;

        private CancellationTokenSource cancellationSource;

        private System.Windows.Threading.DispatcherTimer showTimer;

        /// <summary>
        /// Set by ForceClose so that a tick still in the queue closes the window instead of showing
        /// it.
        /// </summary>
        private bool closeRequested;

        public ProgressWindow()
        {
            this.InitializeComponent();
            this.Icon = AppStartup.GetAppIcon();
            this.LoadPlacement();
        }

        public ProgressWindow(List<FileLoadItem> items, CancellationTokenSource cancellationSource, Window owner)
            : this()
        {
            this.items = items;
            this.cancellationSource = cancellationSource;
            this.ItemsList.ItemsSource = this.items;
            base.Owner = owner;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            this.SavePlacement();
            base.OnClosing(e);
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Detaching the handler and stopping the timer first means no later tick can call
            // ShowDialog on the closed window.
            this.showTimer.Tick -= new EventHandler(this.ShowTimer_Tick);
            this.showTimer.Stop();
            this.cancellationSource?.Cancel();
            base.Close();
        }

        private void ShowTimer_Tick(object sender, EventArgs e)
        {
            // The handler is detached and the timer stopped before ShowDialog because ShowDialog
            // blocks until the window closes. The dispatcher keeps running ticks during that time,
            // and they would otherwise re-enter this method.
            this.showTimer.Tick -= new EventHandler(this.ShowTimer_Tick);
            this.showTimer.Stop();
            if (!this.closeRequested)
            {
                base.ShowDialog();
            }
            else
            {
                base.Close();
            }
        }

        public void StartTimer(int delayMilliseconds)
        {
            // The delay is in milliseconds, so 500 gives an interval of half a second.
            this.showTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 0, 0, delayMilliseconds)
            };
            this.showTimer.Tick += new EventHandler(this.ShowTimer_Tick);
            this.showTimer.Start();
        }

        public void RetryShowTimer()
        {
            if (!base.IsVisible)
            {
                this.showTimer?.Stop();
                // A 1 ms interval shows the window almost at once; nothing happens if it is
                // already visible.
                this.StartTimer(1);
            }
        }

        public void ForceClose()
        {
            this.closeRequested = true;
            this.showTimer?.Stop();
            base.Close();
        }

        public void ResetCancelButton()
        {
            // With the source null, CancelButton_Click skips cancellation and only closes the
            // window.
            this.cancellationSource = null;
            this.CancelButton.Content = ResourceStrings.GetString(1641167273);
        }

        private void LoadPlacement()
        {
            WindowLayout.Sync(this, AppStartup.GetConfiguration().LoadProgressWindowLocationAndSize, false);
        }

        private void SavePlacement()
        {
            WindowLayout.Sync(this, AppStartup.GetConfiguration().LoadProgressWindowLocationAndSize);
        }
    }
}
