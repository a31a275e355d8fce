namespace App.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    /// <summary>
    /// A group of radio buttons.
    /// </summary>
    internal sealed class RadioGroupPanel : UserControl
    {
        /// <summary>
        /// The panel that holds the items.
        /// </summary>
        private WrapPanel itemsPanel = new WrapPanel { Orientation = Orientation.Horizontal };

        /// <summary>
        /// The items' margin.
        /// </summary>
        private Thickness itemMargin = new Thickness(5);

        /// <inheritdoc />
        public RadioGroupPanel()
        {
            // All radio buttons share one WrapPanel, so they wrap onto new lines when the width is
            // too narrow.
            this.Content = this.itemsPanel;
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// The index's <see cref="DependencyProperty" />.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = System.Windows.DependencyProperty.Register("SelectedIndex", typeof(int), typeof(RadioGroupPanel), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

        /// <summary>
        /// Adds <see cref="RadioButton" /> items into <see cref="itemsPanel" /> by items.
        /// </summary>
        public void AddItem(string text)
        {
            // New items use the current item margin and report checks through OnItemChecked, the
            // same as buttons added directly.
            System.Windows.Controls.RadioButton button = ControlFactory.CreateRadioButton(text, this.itemMargin, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, this.OnItemChecked);

            this.itemsPanel.Children.Add(button);
        }

        /// <summary>
        /// Adds the <paramref name="button" />.
        /// </summary>
        public void AddRadioButton(System.Windows.Controls.RadioButton button)
        {
            button.Margin = this.itemMargin;
            button.Checked += this.OnItemChecked;
            this.itemsPanel.Children.Add(button);
        }

        /// <summary>
        /// Adds a separator in <see cref="itemsPanel" />.
        /// </summary>
        public void AddSeparator()
        {
            var separator = new Separator
            {
                Margin = new Thickness(5)
            };
            this.itemsPanel.Children.Add(separator);
        }

        /// <summary>
        /// Removes <see cref="itemsPanel" /> all items.
        /// </summary>
        public void ClearItems()
        {
            // GetRadioButtons returns a copy, so removing children while looping is allowed;
            // separators are kept.
            foreach (System.Windows.Controls.RadioButton button in this.GetRadioButtons())
            {
                button.Checked -= this.OnItemChecked;
                this.itemsPanel.Children.Remove(button);
            }
        }

        /// <summary>
        /// Event handle <see cref="itemsPanel" />'s check changed.
        /// </summary>
        private void OnItemChecked(object sender, System.EventArgs e)
        {
            // The selected index is read from the buttons themselves, so a check made by the user
            // is written back to SelectedIndex.
            int index = this.FindSelectedIndex();

            // This stops a loop: ApplySelectedIndex checks the buttons, which brings us back here
            // with the same index.
            if (this.SelectedIndex == index)
            {
                return;
            }

            this.SelectedIndex = index;

            // The cast assumes the button's content is a TextBlock, as made by the factory;
            // buttons added through AddRadioButton need the same content.
            var textBlock = (TextBlock)((System.Windows.Controls.RadioButton)sender).Content;

            OnItemClicked(textBlock.Text);
        }

        /// <summary>
        /// Gets or sets items.
        /// </summary>
        public string ItemsString
        {
            get
            {
                return string.Join(";", this.GetItems());
            }

            set
            {
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (WpfUtil.IsDesignMode())
                {
                    return;
                }

                // Separators and added buttons are removed as well, but Checked handlers are not
                // detached as they are in ClearItems.
                this.itemsPanel.Children.Clear();

                // A null or empty string leaves the group with no items at all, not with one empty
                // item.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Items are separated by semicolons, so "A;B" gives two buttons and "A;;B" gives
                // three, the middle one empty.
                foreach (string item in value.Split(';'))
                {
                    this.AddItem(item);
                }

                // The new buttons show the index that is still selected.
                this.ApplySelectedIndex(this.SelectedIndex);
            }
        }

        /// <summary>
        /// Gets the <see cref="itemsPanel" /> items.
        /// </summary>
        public string[] GetItems()
        {
            return this.GetRadioButtons().Select(e => ((TextBlock)e.Content).Text).ToArray();
        }

        /// <summary>
        /// Sets the <see cref="itemsPanel" /> items.
        /// </summary>
        public void SetItems(string[] items)
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            this.itemsPanel.Children.Clear();

            if (CollectionUtil.IsListNullOrEmpty(items))
            {
                return;
            }

            foreach (string item in items)
            {
                this.AddItem(item);
            }

            // The new buttons show the index that is still selected.
            this.ApplySelectedIndex(this.SelectedIndex);
        }

        /// <summary>
        /// Gets <see cref="RadioButton" /> item's <see cref="ContentControl.ContentProperty" />.
        /// </summary>
        public string GetItemText(int index)
        {
            // An index out of range returns an empty string, so a SelectionChanged event for -1
            // carries empty text.
            if (NumberUtil.IsBetween(index, 0, this.GetRadioButtons().Count - 1))
            {
                return ((TextBlock)this.GetRadioButtons()[index].Content).Text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets <see cref="RadioButton" /> item's <see cref="ContentControl.ContentProperty" />.
        /// </summary>
        public void SetItemText(int index, string text)
        {
            ((TextBlock)this.GetRadioButtons()[index].Content).Text = text;
        }

        /// <summary>
        /// Gets the index of the <see cref="RadioButton" /> item with the given content.
        /// </summary>
        public int IndexOfItem(string text)
        {
            return Array.IndexOf(this.GetItems(), text);
        }

        /// <summary>
        /// Sets <see cref="RadioButton" /> item's content.
        /// </summary>
        public bool TrySetItemText(string oldText, string newText)
        {
            int index = this.IndexOfItem(oldText);

            if (index >= 0)
            {
                this.SetItemText(index, newText);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets items.
        /// </summary>
        public List<System.Windows.Controls.RadioButton> GetRadioButtons()
        {
            return this.itemsPanel.Children.OfType<System.Windows.Controls.RadioButton>().ToList();
        }

        /// <summary>
        /// Gets or sets <see cref="itemsPanel" />'s orientation.
        /// </summary>
        public Orientation PanelOrientation
        {
            get
            {
                return this.itemsPanel.Orientation;
            }
            set
            {
                this.itemsPanel.Orientation = value;
            }
        }

        /// <summary>
        /// Focus selected item.
        /// </summary>
        public void FocusSelected()
        {
            if (NumberUtil.IsBetween(this.SelectedIndex, 0, this.GetRadioButtons().Count - 1))
            {
                this.GetRadioButtons()[this.SelectedIndex].Focus();
            }
            else if (CollectionHelper.HasItems(this.GetRadioButtons()))
            {
                this.GetRadioButtons()[0].Focus();
            }
        }

        /// <summary>
        /// Creates items by <see langword="enum" /> type.
        /// </summary>
        public void SetItemsFromEnum<T>()
        {
            // Items appear in the order of the enum's descriptions, so an index maps back to the
            // enum value only if the values run 0, 1, 2 and so on.
            this.SetItems(EnumUtil.GetEnumDescriptions<T>());
        }

        /// <summary>
        /// Creates items by <see langword="enum" /> type, and select default value.
        /// </summary>
        public void SetEnumValue<T>(T value)
        {
            this.SetItems(EnumUtil.GetEnumDescriptions<T>());
            // The enum value is used as the index; this is correct only when the enum values are
            // numbered from 0 without gaps.
            this.SelectedIndex = Convert.ToInt32(value);
            this.ApplySelectedIndex(this.SelectedIndex);
        }

        /// <summary>
        /// Gets <see cref="itemMargin" />.
        /// </summary>
        public Thickness GetItemMargin()
        {
            return this.itemMargin;
        }

        /// <summary>
        /// Sets <see cref="itemMargin" />.
        /// </summary>
        public void SetItemMargin(Thickness margin)
        {
            this.itemMargin = margin;
            this.GetRadioButtons().ForEach(this.ApplyItemMargin);
        }

        /// <summary>
        /// Gets selected <see cref="RadioButton" /> item's <see cref="FrameworkElement.Tag" />.
        /// </summary>
        public object GetSelectedTag()
        {
            // SingleOrDefault throws if more than one button is checked; the selection methods
            // here always clear the others first.
            System.Windows.Controls.RadioButton checkedButton = this.GetRadioButtons().SingleOrDefault(r => r.IsChecked.Value);

            return checkedButton?.Tag;
        }

        /// <summary>
        /// Selects the <see cref="RadioButton" /> item whose <see cref="FrameworkElement.Tag" /> equals <paramref name="tag" />.
        /// </summary>
        public void SelectByTag(object tag)
        {
            // ReSharper disable once VariableHidesOuterVariable
            System.Windows.Controls.RadioButton match = this.GetRadioButtons().SingleOrDefault(r => Equals(r.Tag, tag));

            if (match != null)
            {
                // Clear the other buttons first, so that only one button is checked even if the
                // buttons are in different group names.
                this.GetRadioButtons().Except(new[] { match }).ToList().ForEach(r => r.IsChecked = false);
                match.IsChecked = true;
            }
            else
            {
                // When no tag matches, the selection is cleared through the property, and its
                // change callback unchecks every button.
                this.SelectedIndex = -1;
            }
        }

        /// <summary>
        ///     Handle the <see cref="SelectedIndex" /> property changes.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((RadioGroupPanel)sender).ApplySelectedIndex((int)args.NewValue);
        }

        /// <summary>
        /// Gets or sets <see cref="SelectedIndex"/>.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return (int)this.GetValue(SelectedIndexProperty);
            }

            set
            {
                this.SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Sets <see cref="SelectedIndex"/>.
        /// </summary>
        public void ApplySelectedIndex(int index)
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            // When called from the property callback, SelectedIndex already equals index, so changed
            // is false and no event is raised; only direct calls raise it, once.
            bool changed = this.SelectedIndex != index;

            if (index < 0)
            {
                this.GetRadioButtons().ForEach(r => r.IsChecked = false);
                this.SelectedIndex = index;
            }
            else if (this.GetRadioButtons().Count >= index + 1)
            {
                System.Windows.Controls.RadioButton button = this.GetRadioButtons()[index];

                if (button != null)
                {
                    GetRadioButtons().Except(new[] { button }).ToList().ForEach(r => r.IsChecked = false);
                    button.IsChecked = true;
                    // A check that reached OnItemChecked has set the index and raised the event.
                    changed = this.SelectedIndex != index;
                }
            }

            if (changed)
            {
                // A change to -1 still raises the event, with empty text.
                OnSelectionChanged(new StringEventArgs(GetItemText(index)));
            }
        }

        /// <summary>
        /// Gets selected <see cref="RadioButton" />'s index.
        /// </summary>
        public int FindSelectedIndex()
        {
            System.Windows.Controls.RadioButton checkedButton = this.GetRadioButtons().SingleOrDefault(r => r.IsChecked.Value);

            if (checkedButton != null)
            {
                return this.GetRadioButtons().IndexOf(checkedButton);
            }

            return -1;
        }

        /// <inheritdoc />
        protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
        {
            // Sync the property with the checked button before focus leaves, in case a check did
            // not pass through OnItemChecked.
            this.SelectedIndex = this.FindSelectedIndex();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Occurs when <see cref="itemsPanel"/> selected item is changed.
        /// </summary>
        public event StringEventHandler SelectionChanged;

        /// <inheritdoc cref="SelectionChanged" />
        protected void OnSelectionChanged(StringEventArgs e)
        {
            this.SelectionChanged?.Invoke(this, e);
        }

        /// <inheritdoc cref="SelectionChanged" />
        protected void OnItemClicked(string text)
        {
            this.SelectionChanged?.Invoke(this, new StringEventArgs(text));
        }

        /// <summary>
        /// Toggelt the check event when loaded event.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // When the property is set before the buttons exist, nothing is checked, so the
            // current index is applied again once the control is loaded.
            this.ApplySelectedIndex(this.SelectedIndex);
        }

        /// <summary>
        /// Sets the margin of <paramref name="button"/>.
        /// </summary>
        private void ApplyItemMargin(System.Windows.Controls.RadioButton button)
        {
            button.Margin = this.itemMargin;
        }
    }
}
