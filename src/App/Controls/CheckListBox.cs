/*
 * A ListBox whose item visuals are built in code: either the bound text alone, or a horizontal row
 * with a bound check box followed by the text and its tooltip. SetItemTemplateOptions stores the
 * binding paths and rebuilds the ItemTemplate. The container style created in the constructor
 * attaches press, move, release, double-click and context-menu handlers to every generated
 * ListBoxItem. Those handlers track a drag start point shared across press, move and release, and
 * forward to the custom events. Subscribers are held in delegate fields that are updated with
 * compare-exchange loops and invoked through the Raise methods.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Controls
{
    /// <summary>
    /// ListBox with:
    /// - optional check box before item text
    /// - custom item context menu.
    /// 
    /// Mouse actions:
    /// - button press = set SelectedItem (single selection mode only)
    /// - double-click = fire ItemClicked event
    /// - left button drag = fire DragStarted event
    /// - button release = fire ItemRightClicked event
    /// - check box toggle = focus item, fire ItemFocused event
    /// </summary>
    internal sealed class CheckListBox : ListBox
    {
        /// <summary>
        /// Property paths for the item template, set only through SetItemTemplateOptions; a null or
        /// empty path leaves that part of the item unbound.
        /// </summary>
        protected string TextBinding;
        protected string CheckedBinding;
        protected string TooltipBinding;
        protected string ContextBinding;
        protected string ExtraBinding;
        /// <summary>
        /// Border found in the control template; it stays null if the template has no Border under
        /// the expected name, and the border accessors then do nothing or return defaults.
        /// </summary>
        private Border _contentBorder = null;
        /// <summary>
        /// Position relative to this list where the left button went down; it holds a value only
        /// between that press and either the drag starting or the button being released.
        /// </summary>
        private Point? _dragStartPoint = null;
        private bool _showCheckBox = false;


        public CheckListBox()
        {
            // The style must be set before ApplyTemplate below, because the template it supplies
            // is what contains the content border.
            Style = (Style)FindResource(C.ListBox.dhResKey);

            // Each instance gets its own container style so the event setters bind to this
            // instance's handlers; BasedOn keeps the shared default item look.
            ItemContainerStyle = new Style(typeof(ListBoxItem));
            ItemContainerStyle.BasedOn = (Style)FindResource(C.ListBoxItem.dhResKeyDefaultStyle);
            ItemContainerStyle.Setters.Add(new EventSetter(MouseDoubleClickEvent, new MouseButtonEventHandler(OnItemMouseDoubleClick)));
            ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseDownEvent, new MouseButtonEventHandler(OnItemPreviewMouseDown)));
            ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseMoveEvent, new MouseEventHandler(OnItemPreviewMouseMove)));
            ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseUpEvent, new MouseButtonEventHandler(OnItemPreviewMouseUp)));
            ItemContainerStyle.Setters.Add(new EventSetter(ContextMenuOpeningEvent, new ContextMenuEventHandler(OnItemContextMenuOpening)));

            // Forces the template to build now so OnApplyTemplate fills _contentBorder; without it
            // the SetBorderBrush call below would find no border and silently do nothing.
            ApplyTemplate();
            SetBorderBrush((Brush)FindResource(C.CommonRes.ColorButtonBorder));
        }


        /// <summary>
        /// Until this is called there is no ItemTemplate, so items show with the ListBox's default
        /// presentation; each call replaces the template, so already shown items are re-rendered.
        /// </summary>
        public void SetItemTemplateOptions(bool showCheckBox, string textBinding, string checkedBinding, string tooltipBinding, string contextBinding, string extraBinding)
        {
            _showCheckBox = showCheckBox;
            TextBinding = textBinding;
            CheckedBinding = checkedBinding;
            TooltipBinding = tooltipBinding;
            ContextBinding = contextBinding;
            ExtraBinding = extraBinding;
            CreateItemTemplate();
        }


        /// <summary>
        /// Runs on every template application, so _contentBorder always refers to the border of the
        /// current template; the as-cast gives null instead of throwing when the part is missing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _contentBorder = GetTemplateChild(C.ListBox.ContentBorderName) as Border;
            base.OnApplyTemplate();
        }


        #region Item template, Columns for Item

        /// <summary>
        /// Builds a fresh template from the current fields each time and installs it as
        /// ItemTemplate; the return value is the same object that was assigned.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            DataTemplate dataTemplate = new DataTemplate();
            FrameworkElementFactory panelFactory = CreateItemContent();

            dataTemplate.VisualTree = panelFactory;
            ItemTemplate = dataTemplate;

            return dataTemplate;
        }


        protected FrameworkElementFactory CreateItemContent()
        {
            // The tooltip binding is used only in the check-box layout; the plain layout passes
            // null for it.
            if (_showCheckBox)
            {
                FrameworkElementFactory panel = CreateStackPanel();
                panel.AppendChild(CreateCheckBox(CheckedBinding));
                panel.AppendChild(CreateTextBlock(TextBinding, TooltipBinding, false, 0));
                return panel;
            }

            return CreateTextBlock(TextBinding, null, false, 0);
        }


        /// <summary>
        /// Horizontal stack panel for item content.
        /// </summary>
        protected FrameworkElementFactory CreateStackPanel()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return panel;
        }


        /// <summary>
        /// Text can be empty and bindingName null.
        /// </summary>        
        protected FrameworkElementFactory CreateTextBlock(string bindingName, string toolTipBindingName, bool isBold, int padding)
        {
            FrameworkElementFactory textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetValue(TextBlock.NameProperty, C.ListBox.ItemTextBlockName);
            if (isBold)
            {
                textFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            }
            // Padding is applied uniformly on all four sides; the callers here pass 0.
            textFactory.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
            textFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);

            if (!string.IsNullOrEmpty(bindingName))
            {
                Binding textBinding = new Binding(bindingName);
                textFactory.SetBinding(TextBlock.TextProperty, textBinding);
            }

            if (!string.IsNullOrEmpty(toolTipBindingName))
            {
                Binding tooltipBinding = new Binding(toolTipBindingName);
                textFactory.SetBinding(TextBlock.ToolTipProperty, tooltipBinding);
            }

            return textFactory;
        }

        #endregion


        /// <summary>
        /// The container's Content is the data item, so subscribers receive the bound object.
        /// Marking the event handled keeps the double-click from bubbling on to outer handlers.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RaiseItemClicked(new ObjectEventArgs(((ListBoxItem)sender).Content));
            e.Handled = true;
        }
        

        public void SelectIndex(int idx)
        {
            // Setting -1 clears the selection; scrolling then targets whatever SelectedItem has
            // become.
            SelectedIndex = idx;
            ScrollIntoView(SelectedItem);
        }

        
        /// <summary>
        /// Returns ToString() of VALUE object! null if nothing is selected.
        /// </summary>
        public string GetSelectedText()
        {
            if (SelectedItem != null)
            {
                // This is the data item's ToString, not the text shown in the item template, so
                // the two can differ.
                return SelectedItem.ToString();
            }

            return null;
        }

        
        public Brush GetBorderBrush()
        {
            return _contentBorder?.BorderBrush;
        }


        public void SetBorderBrush(Brush brush)
        {
            if (_contentBorder != null)
            {
                _contentBorder.BorderBrush = brush;
            }
        }


        public Thickness GetBorderThickness()
        {
            if (_contentBorder != null)
            {
                return _contentBorder.BorderThickness;
            }

            // A zero thickness is reported when the template has no content border.
            return new Thickness(0);
        }


        public void SetBorderThickness(Thickness thickness)
        {
            if (_contentBorder != null)
            {
                _contentBorder.BorderThickness = thickness;
            }
        }

        #region ItemContextMenu

        /// <summary>
        /// Each call appends another setter to the shared container style; passing null adds a
        /// setter that clears the menu. A style already in use is sealed, so a copy based on it
        /// takes the setter.
        /// </summary>
        public void SetItemContextMenu(ContextMenu contextMenu)
        {
            // A style that has been applied is sealed and throws if setters are added; the
            // replacement is based on the old style, so the event setters added in the constructor
            // carry over.
            if (ItemContainerStyle.IsSealed)
            {
                ItemContainerStyle = new Style(typeof(ListBoxItem), ItemContainerStyle);
            }
            if (contextMenu != null)
            {
                ItemContainerStyle.Setters.Add(new Setter(ListBoxItem.ContextMenuProperty, contextMenu));
            }
            else
            {
                ItemContainerStyle.Setters.Add(new Setter(ListBoxItem.ContextMenuProperty, null));
            }
        }

        private void OnItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Forwards the original sender, the ListBoxItem, rather than this list, unlike the
            // other Raise calls.
            RaiseItemContextMenuOpening(sender, e);
        }

        #endregion


        private void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In multiple or extended selection mode the press is left to the ListBox, and no drag
            // start point is recorded either, so DragStarted only fires in single selection mode.
            if (SelectionMode != SelectionMode.Single)
            {
                return;
            }

            ListBoxItem item = sender as ListBoxItem;
            if (item != null)
            {
                SelectedItem = item;
                // Any button selects the pressed item, so a right press selects the item before
                // its context menu opens.
                item.IsSelected = true;
            }

            // Only the left button starts a drag candidate; a right press still selects but leaves
            // any earlier point in place.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _dragStartPoint = e.GetPosition(this);
            }
        }


        private void OnItemPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Passes 3 and 3 as the helper's threshold arguments, measured from the stored press
            // point in this list's coordinates.
            if ((e.LeftButton == MouseButtonState.Pressed) &&
                _dragStartPoint.HasValue &&
                WpfHelpers.IsBeyondDragThreshold(_dragStartPoint.Value, e.GetPosition(this), 3, 3))
            {
                // Cleared before raising, so one press produces at most one DragStarted, however
                // far the mouse moves afterwards.
                _dragStartPoint = null;
                RaiseDragStarted(e);
            }
        }


        private void OnItemPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing here keeps a later move without a fresh press from starting a drag.
            _dragStartPoint = null;
            // Fires on release of any mouse button, and the event args carry only the data item,
            // not which button was released.
            RaiseItemRightClicked(new ObjectEventArgs(((ListBoxItem)sender).Content));
        }


        /// <summary>
        /// Handles both Checked and Unchecked and runs on every IsChecked change, including changes
        /// that arrive through the binding, not only user clicks.
        /// </summary>
        private void OnCheckBoxCheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            ListBoxItem item = WpfUtil.FindParentByType<ListBoxItem>(checkBox);
            // The check box itself is not focusable, so focus goes to the container that holds it.
            item.Focus();

            // Maps the container back to its data item, which is what ItemFocused subscribers
            // receive.
            object focusedItem = ItemContainerGenerator.ItemFromContainer(item);
            RaiseItemFocused(new ObjectEventArgs(focusedItem));
        }


        #region FrameworkElementFactory components for template

        protected FrameworkElementFactory CreateCheckBox(string bindingName)
        {
            FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
            checkBox.SetValue(TextBlock.NameProperty, C.ListBox.ItemCheckBoxName);
            // Not focusable, so clicking the box keeps keyboard focus handling on the list item.
            checkBox.SetValue(FocusableProperty, false);
            checkBox.SetValue(MarginProperty, new Thickness(3));
            checkBox.SetValue(TemplateProperty, (ControlTemplate)FindResource(C.ToggleButton.dhResKeyCheckBoxColored));
            checkBox.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            if (!string.IsNullOrEmpty(bindingName))
            {
                Binding checkBinding = new Binding(bindingName);
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, checkBinding);
            }

            // Handlers registered on the factory are attached to every check box the template
            // creates.
            checkBox.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnCheckBoxCheckedChanged));
            checkBox.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnCheckBoxCheckedChanged));

            return checkBox;
        }


        /// <summary>
        /// Builds a non-focusable image whose Source and ToolTip come from the given paths, using
        /// the same null or empty rule as the text block.
        /// </summary>
        protected FrameworkElementFactory CreateImage(string bindingName, string toolTipBindingName)
        {
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(Image.NameProperty, C.ListBox.ItemImageName);
            image.SetValue(FocusableProperty, false);
            image.SetValue(MarginProperty, new Thickness(3));
            image.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            if (!string.IsNullOrEmpty(bindingName))
            {
                Binding imageBinding = new Binding(bindingName);
                image.SetBinding(Image.SourceProperty, imageBinding);
            }

            if (!string.IsNullOrEmpty(toolTipBindingName))
            {
                Binding tooltipBinding = new Binding(toolTipBindingName);
                image.SetBinding(Image.ToolTipProperty, tooltipBinding);
            }

            return image;
        }

        #endregion


        #region Events

        private ObjectEventHandler _itemClicked;
        /// <summary>
        /// Lock-free add: read the current list, combine the handler, and swap only if the field
        /// still holds what was read; if another thread changed it, retry with the new value.
        /// Adding null leaves the list as it is.
        /// </summary>
        public void AddItemClickedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler expected;
            ObjectEventHandler current = _itemClicked;
            do
            {
                expected = current;
                ObjectEventHandler newValue = (ObjectEventHandler)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemClicked, newValue, expected);
            } while (current != expected);
        }

        /// <summary>
        /// Same retry loop as the add; Delegate.Remove drops the last occurrence of the handler,
        /// and removing one that is absent leaves the list unchanged.
        /// </summary>
        public void RemoveItemClickedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler expected;
            ObjectEventHandler current = _itemClicked;
            do
            {
                expected = current;
                ObjectEventHandler newValue = (ObjectEventHandler)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemClicked, newValue, expected);
            } while (current != expected);
        }


        private ObjectEventHandler _itemRightClicked;
        public void AddItemRightClickedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler expected;
            ObjectEventHandler current = _itemRightClicked;
            do
            {
                expected = current;
                ObjectEventHandler newValue = (ObjectEventHandler)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemRightClicked, newValue, expected);
            } while (current != expected);
        }

        public void RemoveItemRightClickedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler expected;
            ObjectEventHandler current = _itemRightClicked;
            do
            {
                expected = current;
                ObjectEventHandler newValue = (ObjectEventHandler)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemRightClicked, newValue, expected);
            } while (current != expected);
        }


        private ObjectEventHandler _itemFocused;
        public void AddItemFocusedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler expected;
            ObjectEventHandler current = _itemFocused;
            do
            {
                expected = current;
                ObjectEventHandler newValue = (ObjectEventHandler)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemFocused, newValue, expected);
            } while (current != expected);
        }

        public void RemoveItemFocusedHandler(ObjectEventHandler handler)
        {
            ObjectEventHandler expected;
            ObjectEventHandler current = _itemFocused;
            do
            {
                expected = current;
                ObjectEventHandler newValue = (ObjectEventHandler)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemFocused, newValue, expected);
            } while (current != expected);
        
        }


        private MouseEventHandler _dragStarted;
        public void AddDragStartedHandler(MouseEventHandler handler)
        {
            MouseEventHandler expected;
            MouseEventHandler current = _dragStarted;
            do
            {
                expected = current;
                MouseEventHandler newValue = (MouseEventHandler)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _dragStarted, newValue, expected);
            } while (current != expected);
        }

        public void RemoveDragStartedHandler(MouseEventHandler handler)
        {
            MouseEventHandler expected;
            MouseEventHandler current = _dragStarted;
            do
            {
                expected = current;
                MouseEventHandler newValue = (MouseEventHandler)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _dragStarted, newValue, expected);
            } while (current != expected);
        }


        private ContextMenuEventHandler _itemContextMenuOpening;
        public void AddItemContextMenuOpeningHandler(ContextMenuEventHandler handler)
        {
            ContextMenuEventHandler expected;
            ContextMenuEventHandler current = _itemContextMenuOpening;
            do
            {
                expected = current;
                ContextMenuEventHandler newValue = (ContextMenuEventHandler)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemContextMenuOpening, newValue, expected);
            } while (current != expected);
        }

        public void RemoveItemContextMenuOpeningHandler(ContextMenuEventHandler handler)
        {
            ContextMenuEventHandler expected;
            ContextMenuEventHandler current = _itemContextMenuOpening;
            do
            {
                expected = current;
                ContextMenuEventHandler newValue = (ContextMenuEventHandler)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref _itemContextMenuOpening, newValue, expected);
            } while (current != expected);
        }


        /// <summary>
        /// The null-conditional operator reads the field once, so with no subscribers each Raise
        /// method does nothing.
        /// </summary>
        protected void RaiseItemClicked(ObjectEventArgs args)
        {
            _itemClicked?.Invoke(this, args);
        }
        protected void RaiseItemRightClicked(ObjectEventArgs args)
        {
            _itemRightClicked?.Invoke(this, args);
        }
        protected void RaiseItemFocused(ObjectEventArgs args)
        {
            _itemFocused?.Invoke(this, args);
        }
        protected void RaiseDragStarted(MouseEventArgs args)
        {
            _dragStarted?.Invoke(this, args);
        }
        protected void RaiseItemContextMenuOpening(object sender, ContextMenuEventArgs args)
        {
            _itemContextMenuOpening?.Invoke(sender, args);
        }

        #endregion
    }
}
