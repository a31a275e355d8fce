/*
 * A window that reports an update check: no alert, an invalid alert, or the version and tags of a
 * newer release. The update mode selector is loaded from the settings on construction and written
 * back when the window closes. Dismissing the window stores the shown version as skipped.
 */
#nullable enable

using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using CSViewer;
using Morph.CSContracts.Util;

namespace App.Controls {
    internal sealed partial class UpdateDialog: Window {
        readonly UpdateSettings settings;
        readonly Action onGetUpdate;

        string skippedVersion = string.Empty;

        public UpdateDialog(UpdateSettings settings, Action onGetUpdate) {
            InitializeComponent();
            this.settings = settings;
            this.onGetUpdate = onGetUpdate;
            optionSelector.SelectedIndex = (int) settings.GetMode();
        }
        protected override void OnClosing(CancelEventArgs e) {
            settings.SetMode((UpdateMode) optionSelector.SelectedIndex);
            base.OnClosing(e);
        }
        /// <summary>
        /// The window is shown before it is filled, and in the newer case the text is appended, so
        /// a second call adds to the earlier output; only that case leaves both buttons visible.
        /// </summary>
        public void ShowResult(UpdateInfo? info) {
            Show();
            if (info == null) {
                outputBox.Text = UIText.NoAlert;
                acceptButton.Visibility = Visibility.Collapsed;
                callbackButton.Visibility = Visibility.Collapsed;
            } else if (!info.IsNewerThanApp()) {
                outputBox.Text = UIText.InvalidAlert;
                acceptButton.Visibility = Visibility.Collapsed;
                callbackButton.Visibility = Visibility.Collapsed;
            } else {
                outputBox.AppendText("Alert ID: " + info.FormatVersion() + ";");
                if (!CollectionUtil.IsListNullOrEmpty(info.Tags())) {
                    outputBox.AppendText(" Alert Headers:");
                    foreach (string header in info.Tags()) {
                        outputBox.AppendText(" " + header + ";");
                    }
                }
                // Stays empty unless a newer version was shown, so dismissing after a null or
                // not-newer result stores an empty skipped version.
                skippedVersion = info.FormatVersion();
            }
        }
        void OnDismissClick(object sender, RoutedEventArgs e) {
            settings.SetSkippedVersion(skippedVersion);
            Close();
        }
        void OnSilenceClick(object sender, RoutedEventArgs e) {
            // Invokes the callback given to the constructor without closing the window.
            onGetUpdate?.Invoke();
        }
        void OnClose(object sender, RoutedEventArgs e) {
            Close();
        }
    }
} //Namespace
