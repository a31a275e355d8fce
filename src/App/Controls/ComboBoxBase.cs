/*
 * A ComboBox that applies shared style and items-panel resources once it is initialized, and can
 * turn grouping of its items on and off. EnableGrouping adds grouping through WpfUtil and appends
 * a group style whose header is a bold text block bound to each group's Name. DisableGrouping
 * removes both.
 */
using System;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Util;
using System.Windows;

namespace App.Controls
{
    class ComboBoxBase : ComboBox
    {
        public ComboBoxBase()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after base.OnInitialized, so these assignments replace any Style or ItemsPanel
            // set in markup. FindResource throws if either key cannot be found up the resource
            // tree.
            Style = (Style)FindResource("ComboBoxStyle1");
            ItemsPanel = (ItemsPanelTemplate)FindResource("ComboBoxItemTemplate");
        }

        public void EnableGrouping( string groupPropertyName )
        {
            WpfUtil.AddGroupingToItemsControl( this, groupPropertyName );
            // Each call appends another GroupStyle, so calling this twice gives two of them.
            // DisableGrouping clears them all.
            GroupStyle.Add(CreateGroupStyle());
        }

        public void DisableGrouping()
        {
            WpfUtil.RemoveGroupingsFromItemsControl( this );
            GroupStyle.Clear();
        }

        private GroupStyle CreateGroupStyle()
        {
            GroupStyle groupStyle = new GroupStyle();
            DataTemplate template = new DataTemplate();
            FrameworkElementFactory txtBlock = CreateHeaderFactory( "Name", 1 );
            template.VisualTree = txtBlock;
            groupStyle.HeaderTemplate = template;

            return groupStyle;
        }

        private FrameworkElementFactory CreateHeaderFactory( string bindingMemberPath, int padding )
        {
            FrameworkElementFactory txtBlock = new FrameworkElementFactory( typeof( TextBlock ) );
            txtBlock.SetValue( TextBlock.FontWeightProperty, FontWeights.Bold );
            txtBlock.SetValue( TextBlock.PaddingProperty, new Thickness( padding ) );
            txtBlock.SetValue( TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center );

            var binding = new System.Windows.Data.Binding( bindingMemberPath );
            txtBlock.SetBinding( TextBlock.TextProperty, binding );

            return txtBlock;
        }

        public bool InvokeOnSelection( string itemType, Action onEmpty )
        {
            return InputValidation.RequireSelection( this, itemType, onEmpty );
        }
    }
}
