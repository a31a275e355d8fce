using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The text shown for enum values: the [Description] text of a member, or else its name.
    /// </summary>
    internal static class EnumUtil
    {
        public static string GetEnumDescription(this object value)
        {
            return GetDescription(value.GetType().GetField(value.ToString()));
        }

        /// <summary>
        /// The descriptions of all members, in declaration order.
        /// </summary>
        public static string[] GetEnumDescriptions<T>()
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).Select(GetDescription).ToArray();
        }

        /// <summary>
        /// The member with this description, or null.
        /// </summary>
        public static object GetEnumFromDescription(string description, Type enumType)
        {
            FieldInfo field = enumType.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => GetDescription(f) == description);
            return field == null ? null : field.GetValue(null);
        }

        private static string GetDescription(FieldInfo field)
        {
            DescriptionAttribute attribute = field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? field.Name : attribute.Description;
        }
    }
}
