/*
 * Edits a TextSeparator through a combo box of separator types and an apply button that is visible
 * only for the Custom type. SetSeparator binds the object and fills the combo from the types set
 * earlier, so SetSeparatorTypes has to be called first to take effect. A choice in the combo, or a
 * custom value picked in the character dialog, is written straight into the bound separator and
 * announced through Changed. ValidateCustomSeparator and EnsureCustomSeparator reject a Custom
 * selection without a custom value, the first with a message and the second by throwing.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    /// <summary>
    /// ucTextSeparator.xaml 的互動邏輯
    /// </summary>
    internal sealed partial class SeparatorPanel : UserControl
    {
        /// <summary>
        /// Edited in place: combo and dialog changes are written into this same object.
        /// </summary>
        private TextSeparator separator;
        private EventHandler changed;
        /// <summary>
        /// Starts empty; read only when UpdateCombo runs.
        /// </summary>
        private TextSeparatorType[] separatorTypes;


        /// <summary>
        /// Initializes a new instance of the <see cref="SeparatorPanel" /> class.
        /// </summary>
        public SeparatorPanel()
        {
            InitializeComponent();
            SetSeparatorTypes(Array.Empty<TextSeparatorType>());
        }
        #region SeparatorTypes
        /// <summary>
        /// Gets the separator types offered in the combo box.
        /// </summary>
        public TextSeparatorType[] GetSeparatorTypes()
        {
            return separatorTypes;
        }

        /// <summary>
        /// Sets the separator types offered in the combo box.
        /// </summary>
        public void SetSeparatorTypes(TextSeparatorType[] types)
        {
            // Does not refresh the combo; the new list shows the next time SetSeparator runs.
            separatorTypes = types;
        }
        #endregion

        private void UpdateCombo()
        {
            // Nothing to show until a separator is bound, which is the state right after
            // construction.
            if (separator == null)
            {
                return;
            }

            // Detached while the combo is filled, so selection changes made during filling are not
            // written back to the separator or raised as Changed.
            separatorCombo.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(OnSeparatorTypeChanged);

            separatorCombo.Initialize(separator.SeparatorType, GetSeparatorTypes());

            // Finds where to draw the divider line: at the Custom entry if offered, otherwise at 次数;
            // with neither in the list no divider is added.
            int dividerIndex = separatorCombo.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.Custom));
            if (dividerIndex == -1) dividerIndex = separatorCombo.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.次数));
            if (dividerIndex != -1) separatorCombo.InsertSeparator(dividerIndex);

            separatorCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnSeparatorTypeChanged);

            // Apply button visibility follows the bound type, matching OnSeparatorTypeChanged.
            WpfUtil.SetVisibility(separator.SeparatorType == TextSeparatorType.Custom, applyButton);
        }


        public bool ValidateCustomSeparator()
        {
            // Same check as EnsureCustomSeparator for interactive use: it focuses the apply button
            // so the value can be set, shows the message and returns false.
            if (GetSelectedSeparatorType() == TextSeparatorType.Custom
                && string.IsNullOrEmpty(separator.CustomSeparator))
            {
                applyButton.Focus();
                MessageDialogs.ShowError(ResourceStrings.GetString(1641160621), this);
                return false;
            }

            return true;
        }


        #region EnsureCustomSeparator
        /// <summary>
        /// Throws when a custom separator is selected but not set.
        /// </summary>
        public void EnsureCustomSeparator()
        {
            if (GetSelectedSeparatorType() == TextSeparatorType.Custom
                && string.IsNullOrEmpty(separator.CustomSeparator))
            {
                // For callers that cannot show a dialog; the message is the same resource
                // ValidateCustomSeparator shows.
                throw new Exception(ResourceStrings.GetString(1641160621));
            }
        }
        #endregion

        public void FocusCombo()
        {
            separatorCombo.Focus();
        }

        private void OnCustomSeparatorClick(object sender, RoutedEventArgs e)
        {
            string customSeparator = separator.CustomSeparator;
            // The dialog works on the local copy through ref; the separator changes, and Changed
            // fires, only when it returns true.
            if (CharPickerDialog.PromptForHexString(ref customSeparator))
            {
                separator.CustomSeparator = customSeparator;

                OnChanged(EventArgs.Empty);
            }
        }

        private void OnSeparatorTypeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The type is read back from the combo's selection rather than from the event
            // arguments.
            separator.SeparatorType = GetSelectedSeparatorType();
            WpfUtil.SetVisibility(separator.SeparatorType == TextSeparatorType.Custom, applyButton);
            OnChanged(EventArgs.Empty);
        }

        private TextSeparatorType GetSelectedSeparatorType()
        {
            return separatorCombo.SelectedEnumValue<TextSeparatorType>();
        }

        #region TextSeparator get and set
        /// <summary>
        /// Gets the text separator.
        /// </summary>
        public TextSeparator GetSeparator()
        {
            return separator;
        }

        /// <summary>
        /// Sets the text separator.
        /// </summary>
        public void SetSeparator(TextSeparator value)
        {
            separator = value;
            UpdateCombo();
        }
        #endregion

        public double GetWidth()
        {
            return separatorCombo.Width;
        }

        public void SetWidth(double width)
        {
            separatorCombo.Width = width;
        }

        public event EventHandler Changed
        {
            add
            {
                // Lock-free add: retries until no other thread replaced the list between the read
                // and the swap.
                EventHandler current = this.changed;
                EventHandler expected;
                do
                {
                    expected = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.changed, combined, expected);
                }
                while (current != expected);
            }
            remove
            {
                EventHandler current = this.changed;
                EventHandler expected;
                do
                {
                    expected = current;
                    // Removes the last matching occurrence; an absent handler leaves the list
                    // unchanged.
                    EventHandler remaining = (EventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.changed, remaining, expected);
                }
                while (current != expected);
            }
        }
        /// <summary>
        /// Raises the Changed event.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            // The local copy keeps a concurrent removal from turning the call into a null call.
            var eventHandler = this.changed;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }
    }
}
