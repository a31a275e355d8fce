namespace App.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Morph.CSContracts.Util;

    /// <summary>
    /// A text box with a clear button and an empty-value check.
    /// </summary>
    internal sealed class ValidatedTextBox : TextBox
    {
        /// <summary>
        /// The template's border.
        /// </summary>
        private Border border;

        /// <summary>
        /// The template's clear presenter.
        /// </summary>
        private Border resetButton;

        /// <summary>
        /// Whether the adorner border is shown.
        /// </summary>
        private bool validationEnabled = true;

        /// <inheritdoc />
        public ValidatedTextBox()
        {
            // The template must be applied now so that _Border exists when UnderlineBrush is set
            // on the next line; if it did not, the brush would be silently ignored.
            this.Style = (System.Windows.Style)this.FindResource("TextBoxSearchTextBox");
            this.ApplyTemplate();
            this.UnderlineBrush = (System.Windows.Media.Brush)this.FindResource("PercentProgessBarFill");
        }

        /// <inheritdoc cref="System.Windows.Controls.Control.OnApplyTemplate" />
        public override void OnApplyTemplate()
        {
            // The template parts are optional: when they are missing, the reset button and border
            // brush do nothing instead of throwing.
            this.resetButton = this.GetTemplateChild("_ResetButton") as Border;

            if (this.resetButton != null)
            {
                this.resetButton.MouseLeftButtonUp += this.OnResetButtonMouseUp;
            }

            this.border = this.GetTemplateChild("_Border") as Border;
            // The reset button state is set as soon as the template loads, so text set before that
            // is taken into account.
            this.UpdateResetButton();
            base.OnApplyTemplate();
        }

        /// <inheritdoc />
        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            this.UpdateResetButton();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Enable/Disable the clear (<see cref="resetButton" />) presenter.
        /// </summary>
        private void UpdateResetButton()
        {
            if (this.resetButton != null)
            {
                // The clear button is disabled while the text is empty, so clicking it then does
                // nothing.
                this.resetButton.IsEnabled = !string.IsNullOrEmpty(this.Text);
            }
        }

        /// <summary>
        /// Validate TextBox empty.
        /// </summary>
        /// <returns><i>true</i> if textbox's <see cref="P:System.Windows.Controls.TextBox.Text" /> <see cref="P:System.String.Length" /> greater than 0</returns>
        public bool ValidateText(string fieldName)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                // Focus moves to the box before the message shows, so the user returns to the
                // empty field.
                this.Focus();
                MessageDialogs.ShowError(fieldName + " 不能為空");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets whether the adorner border is shown.
        /// </summary>
        public bool IsValidationEnabled()
        {
            return this.validationEnabled;
        }

        /// <summary>
        /// Sets whether the adorner border is shown.
        /// </summary>
        public void SetValidationEnabled(bool value)
        {
            this.validationEnabled = value;
            this.UpdateAdornerVisibility();
        }

        /// <summary>
        /// Gets or sets <see cref="border" />'s border brush.
        /// </summary>
        public Brush UnderlineBrush
        {
            get
            {
                return this.border?.BorderBrush;
            }
            set
            {
                if (this.border != null)
                {
                    this.border.BorderBrush = value;
                }
            }
        }

        /// <summary>
        /// Collapses or shows the template's adorner border.
        /// </summary>
        private void UpdateAdornerVisibility()
        {
            // The template is applied first so that the adorner part can be found even when this
            // is called before the control is shown.
            this.ApplyTemplate();
            var adorner = (Border)this.GetTemplateChild("_AdornerBorder");

            if (adorner != null)
            {
                WpfUtil.SetVisibility(this.validationEnabled, adorner);
            }
        }

        /// <summary>
        /// Clears textbox.
        /// </summary>
        private void OnResetButtonMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Clear();
        }
    }
}
