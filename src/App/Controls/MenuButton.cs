/*
 * Supplies the drop-down half of the split button as a context menu: the base class asks whether
 * it is open and asks it to open, and closing the menu restores the base class's normal look.
 */
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    internal sealed class MenuButton : SplitButton
    {
        private ContextMenu menu;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton" /> class.
        /// </summary>
        public MenuButton()
        {
            SetMenu(new ContextMenu());

        }




        protected override bool IsDropDownOpen()
        {
            return menu != null && menu.IsOpen;
        }

        protected override void OpenDropDown(UIElement target)
        {
            if (menu != null && !menu.IsOpen)
            {
                // The base class passes its main button here, so the menu opens beneath the left
                // half.
                menu.PlacementTarget = target;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
            }
        }

        #region ContextMenu get and set
        /// <summary>
        /// Gets the context menu.
        /// </summary>
        public ContextMenu GetMenu()
        {
            return menu;
        }

        /// <summary>
        /// Sets the context menu.
        /// </summary>
        public void SetMenu(ContextMenu value)
        {
            menu = value;
            // value must not be null, since Closed is subscribed at once.
            menu.Closed += new System.Windows.RoutedEventHandler(OnMenuClosed);
        }
        #endregion

        private void OnMenuClosed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Mouse leave keeps the hover look while the menu is open, so this is what brings back
            // the normal look.
            RefreshStyle();
        }
    }
}
