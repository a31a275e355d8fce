/*
 * Builds a two-part button in code: a main button that raises Activated when clicked, and a narrow
 * arrow toggle that asks a subclass to open its drop-down. Both halves are restyled by swapping
 * brushes on the named Border inside each one's template, using hover, pressed, normal and
 * selected brushes looked up once in the constructor. Mouse enter, mouse leave and two IsPressed
 * watchers drive those swaps, and an open drop-down holds off the normal look until a subclass
 * calls RefreshStyle. Subclasses supply only IsDropDownOpen and OpenDropDown; the content
 * properties forward to the inner button.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Controls
{
    internal abstract class SplitButton : UserControl
    {
        private Brush hoverBackgroundBrush;
        private Brush hoverBorderBrush;
        private Brush pressedBackgroundBrush;
        private Brush pressedBorderBrush;
        private Brush normalBackgroundBrush;
        private Brush selectedBorderBrush;
        private IconTextItem button;
        private ToggleButton dropDownToggle;
        /// <summary>
        /// The named Borders found inside the two templates; every style change goes through these
        /// two rather than through the controls' own Background.
        /// </summary>
        private Border leftBorder;
        private Border rightBorder;
        /// <summary>
        /// Affects only the normal look: selected shows selectedBorderBrush where an unselected
        /// button has a transparent border.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// Invocation list behind AddActivatedHandler and RemoveActivatedHandler; null while
        /// nothing is subscribed.
        /// </summary>
        private RoutedEventHandler activated;


        /// <summary>
        /// Initializes a new instance of the <see cref="SplitButton" /> class.
        /// </summary>
        public SplitButton()
        {
            // FindResource throws when a key is not found, so every brush resource must be
            // reachable when the control is created.
            hoverBackgroundBrush = (Brush)FindResource(ResourceStrings.GetString(1641163169));
            hoverBorderBrush = (Brush)FindResource(ResourceStrings.GetString(1641163142));
            pressedBackgroundBrush = (Brush)FindResource(ResourceStrings.GetString(1641163163));
            pressedBorderBrush = (Brush)FindResource(ResourceStrings.GetString(1641163262));

            normalBackgroundBrush = (Brush)FindResource(ResourceStrings.GetString(1641164403));
            selectedBorderBrush = (Brush)FindResource(ResourceStrings.GetString(1641164375));

            var content = new Grid();
            // Column 0 takes all remaining width for the main button; column 1 sizes itself to the
            // arrow toggle.
            WpfUtil.AddGridColumns(content, new GridLength(1, GridUnitType.Star),
                GridLength.Auto);
            Content = content;


            button = new IconTextItem();
            // The template has to be applied before FindName, otherwise the named Border does not
            // exist yet and the next line has nothing to set.
            button.ApplyTemplate();

            leftBorder = (Border)button.Template.FindName(ResourceStrings.GetString(1641163217), button);
            // Rounding only the outer corners of each half (left here, right on the toggle) makes
            // the pair read as one rounded control.
            leftBorder.CornerRadius = new CornerRadius(2, 0, 0, 2);

            button.Click += new RoutedEventHandler(OnButtonClick);
            WpfUtil.AddToGrid(button, content, 0, 0, 1, 1);

            // IsPressed has no change event of its own, so a value-changed watch on the dependency
            // property is used; both halves share OnIsPressedChanged.
            var isPressedDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
            isPressedDescriptor.AddValueChanged(button, new EventHandler(OnIsPressedChanged));


            // Not focusable, so keyboard focus stays on the main button, where F4 opens the
            // drop-down.
            dropDownToggle = new ToggleButton()
            {
                Focusable = false,
                Template = (ControlTemplate)FindResource(ResourceStrings.GetString(1641163044)),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };
            // Checked opens the drop-down, and OnDropDownChecked clears IsChecked straight after,
            // so each click checks it again.
            dropDownToggle.Checked += new RoutedEventHandler(OnDropDownChecked);
            isPressedDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
            isPressedDescriptor.AddValueChanged(dropDownToggle, new EventHandler(OnIsPressedChanged));


            Path path = new Path()
            {
                Data = Geometry.Parse(ResourceStrings.GetString(1641164887)),
                Fill = (Brush)FindResource(ResourceStrings.GetString(1641163071)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(3)
            };
            dropDownToggle.Content = path;

            WpfUtil.AddToGrid(dropDownToggle, content, 1, 0, 1, 1);


            // Same apply-then-find step as for the main button; the same resource key names the
            // Border in both templates.
            dropDownToggle.ApplyTemplate();
            rightBorder = (Border)dropDownToggle.Template.FindName(ResourceStrings.GetString(1641163217), dropDownToggle);
            rightBorder.CornerRadius = new CornerRadius(0, 2, 2, 0);
            // No left edge, so the toggle adds no line of its own at the joint with the main
            // button.
            rightBorder.BorderThickness = new Thickness(0, 1, 1, 1);
        }


        #region Events
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Both halves light up together, whichever half the pointer entered over.
            ApplyHoverStyle();

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // While the drop-down is open the hover look stays, and the subclass's RefreshStyle
            // call on close restores the normal look.
            if (IsDropDownOpen())
            {
                return;
            }


            ApplyNormalStyle();

            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // The keyboard path to the drop-down, anchored to the main button just as the arrow
            // click is.
            if (e.Key == Key.F4)
            {
                OpenDropDown(button);
            }

            base.OnKeyDown(e);
        }
        #endregion Events

        private void OnIsPressedChanged(object sender, EventArgs e)
        {
            var pressedButton = (ButtonBase)sender;
            // The main button maps to leftBorder; any other sender, meaning the toggle, maps to
            // rightBorder.
            var border = pressedButton == button ? leftBorder : rightBorder;

            if (pressedButton.IsPressed)
            {
                SetPressedBrushes(border);
            }
            else
            {
                // Release returns the half to the hover look; only mouse leave, SetSelected or
                // RefreshStyle bring back the normal look.
                SetHoverBrushes(border);
            }
        }

        private void OnDropDownChecked(object sender, RoutedEventArgs e)
        {
            ApplyHoverStyle();
            // Hover look first, so the button stays highlighted while the drop-down is open and
            // mouse leave is being ignored.
            OpenDropDown(button);

            // Keeps the toggle momentary: left checked, the next click would uncheck it and raise
            // no Checked.
            dropDownToggle.IsChecked = false;
        }

        private void ApplyHoverStyle()
        {
            SetHoverBrushes(leftBorder);
            SetHoverBrushes(rightBorder);
        }

        private void SetHoverBrushes(Border border)
        {
            border.BorderBrush = hoverBorderBrush;
            border.Background = hoverBackgroundBrush;
        }

        private void SetPressedBrushes(Border border)
        {
            border.BorderBrush = pressedBorderBrush;
            border.Background = pressedBackgroundBrush;
        }

        private void ApplyNormalStyle()
        {
            // Example: selected gives both halves selectedBorderBrush over normalBackgroundBrush;
            // unselected gives a transparent border over that same background.
            leftBorder.BorderBrush = isSelected ? selectedBorderBrush : Brushes.Transparent;
            leftBorder.Background = normalBackgroundBrush;

            rightBorder.BorderBrush = isSelected ? selectedBorderBrush : Brushes.Transparent;
            rightBorder.Background = normalBackgroundBrush;
        }

        /// <summary>
        /// Restores the normal appearance of the button.
        /// </summary>
        protected void RefreshStyle()
        {
            ApplyNormalStyle();
        }


        #region Icon get and set
        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        public ImageSource Icon
        {
            // These content properties keep no state here; each reads and writes the inner button
            // directly.
            get { return button.Icon; }
            set { button.Icon = value; }
        }
        #endregion

        #region IconWidth get and set
        /// <summary>
        /// Gets or sets the icon width.
        /// </summary>
        public double IconWidth
        {
            get { return button.IconWidth; }
            set { button.IconWidth = value; }
        }
        #endregion

        #region IconHeight get and set
        /// <summary>
        /// Gets or sets the icon height.
        /// </summary>
        public double IconHeight
        {
            get { return button.IconHeight; }
            set { button.IconHeight = value; }
        }
        #endregion

        #region TextMargin get and set
        /// <summary>
        /// Gets or sets the text margin of the inner button.
        /// </summary>
        public int TextMargin
        {
            get { return button.TextMargin; }
            set { button.TextMargin = value; }
        }
        #endregion

        #region Text get and set
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get { return button.Text; }
            set { button.Text = value; }
        }
        #endregion

        #region Spacing get and set
        public int GetSpacing()
        {
            // Spacing is the inner button's IconMargin.
            return button.IconMargin;
        }

        public void SetSpacing(int value)
        {
            button.IconMargin = value;
        }
        #endregion

        #region StackDirection get and set
        /// <summary>
        /// Gets or sets the button orientation.
        /// </summary>
        public Orientation StackDirection
        {
            get { return button.Orientation; }
            set { button.Orientation = value; }
        }
        #endregion

        #region ButtonFontSize get and set
        /// <summary>
        /// Gets or sets the font size of the inner button.
        /// </summary>
        public double ButtonFontSize
        {
            get { return button.FontSize; }
            set { button.FontSize = value; }
        }
        #endregion

        #region Selected get and set
        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        public bool GetSelected()
        {
            return isSelected;
        }

        /// <summary>
        /// Sets a value indicating whether this instance is selected.
        /// </summary>
        public void SetSelected(bool value)
        {
            isSelected = value;
            // Applied at once, even under the pointer, so changing selection while hovered
            // replaces the hover look until the next mouse enter.
            ApplyNormalStyle();
        }
        #endregion

        #region Command get and set
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public System.Windows.Input.ICommand Command
        {
            // The inner button's click both runs this command and raises Activated through
            // OnButtonClick.
            get { return button.Command; }
            set { button.Command = value; }
        }
        #endregion

        public void AddActivatedHandler(System.Windows.RoutedEventHandler handler)
        {
            // Lock-free add: build the combined list from the last value read and publish it only
            // if the field still holds that value; if another thread changed it in between,
            // CompareExchange returns the newer value and the loop retries with it.
            var current = this.activated;
            System.Windows.RoutedEventHandler expected;
            do
            {
                expected = current;
                System.Windows.RoutedEventHandler combined = (System.Windows.RoutedEventHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.activated, combined, expected);
            }
            while (current != expected);
        }

        public void RemoveActivatedHandler(System.Windows.RoutedEventHandler handler)
        {
            var current = this.activated;
            System.Windows.RoutedEventHandler expected;
            do
            {
                expected = current;
                // Delegate.Remove takes off the last matching occurrence and leaves the list as it
                // was when the handler is absent; the retry works as in AddActivatedHandler.
                System.Windows.RoutedEventHandler remaining = (System.Windows.RoutedEventHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.activated, remaining, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Notifies the activated handlers.
        /// </summary>
        protected virtual void RaiseActivated(System.Windows.RoutedEventArgs e)
        {
            // The local copy means a handler removed on another thread after the null check cannot
            // turn the call into a null call.
            var eventHandler = this.activated;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private void OnButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the main button's clicks raise Activated; the arrow toggle opens the drop-down
            // instead.
            RaiseActivated(e);
        }

        /// <summary>
        /// OpenDropDown receives the element the drop-down should be anchored to.
        /// </summary>
        protected abstract bool IsDropDownOpen();
        protected abstract void OpenDropDown(UIElement target);
    }
}
