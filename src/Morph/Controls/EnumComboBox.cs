/*
 * A combo box that lists an enum type's descriptions as strings and converts the selected string
 * back to an enum value. Initialize fills the list and remembers the enum type; SelectedValue and
 * SelectedEnumValue depend on that type being set first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using App.Controls;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    internal class EnumComboBox : ComboBoxBase
    {
        private Type _type = null;


        public EnumComboBox()
        {

        }


        public void Initialize<T>(params T[] excludeValues)
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("typeof(T).IsEnum");
            }

            List<string> descriptions = new List<string>();
            // Exclusions are compared by description, so any value whose description matches an
            // excluded one is dropped as well.
            foreach (T excludeValue in excludeValues)
            {
                descriptions.Add(excludeValue.GetEnumDescription());
            }

            Items.Clear();
            foreach (string description in EnumUtil.GetEnumDescriptions<T>())
            {
                if (!descriptions.Contains(description))
                {
                    Items.Add(description);
                }
            }

            // Stored last, so if filling throws the previously remembered type is kept.
            _type = typeof(T);
        }

        public void Initialize<T>(T selectedValue, params T[] excludeValues)
        {
            Initialize(excludeValues);
            SelectedValue = selectedValue;
        }

        public void InsertSeparator(int index)
        {
            // The separator shifts the indices of every later item by one.
            Items.Insert(index, new Separator());
        }


        public object SelectedValue
        {
            get
            {
                // Returns null before Initialize has run or while nothing is selected.
                if (SelectedItem != null && (_type != null))
                {
                    return EnumUtil.GetEnumFromDescription(SelectedItem.ToString(), _type);
                }

                return null;
            }

            set
            {
                // Selection is by description string; a value whose description is not in the list
                // selects nothing.
                SelectedItem = value.GetEnumDescription();
            }
        }

        /// <summary>
        /// Type must be enum. 
        /// </summary>
        public T SelectedEnumValue<T>()
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("typeof(T).IsEnum");
            }

            if (SelectedValue == null)
            {
                // With no selection this gives the enum's zero value, which cannot be told apart
                // from a real zero selection.
                return default;
            }

            return (T)SelectedValue;
        }
    }
}
