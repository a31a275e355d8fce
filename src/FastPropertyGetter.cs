using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Reads properties of the objects of one type by name, finding each property once.
/// </summary>
internal sealed class FastPropertyGetter
{
    private readonly Type type;
    private readonly Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();

    public FastPropertyGetter(Type type)
    {
        this.type = type;
    }

    /// <summary>
    /// The value of the property, or null where the type has no property of this name.
    /// </summary>
    public object Get(object target, string propertyName)
    {
        PropertyInfo property;
        if (!properties.TryGetValue(propertyName, out property))
        {
            property = type.GetProperty(propertyName);
            properties.Add(propertyName, property);
        }
        return property == null ? null : property.GetValue(target);
    }
}

/// <summary>
/// Orders objects by the value of one property, nulls first, or in the reverse order.
/// </summary>
internal sealed class FastObjectComparer : IComparer
{
    private readonly string propertyName;
    private readonly FastPropertyGetter getter;
    private readonly bool descending;

    public FastObjectComparer(string propertyName, FastPropertyGetter getter, bool descending)
    {
        this.propertyName = propertyName;
        this.getter = getter;
        this.descending = descending;
    }

    public int Compare(object x, object y)
    {
        int order = Comparer.Default.Compare(GetValue(x), GetValue(y));
        return descending ? -order : order;
    }

    private object GetValue(object target)
    {
        return getter != null ? getter.Get(target, propertyName) : Morph.CSContracts.Util.ReflectionUtil.GetPropertyValue(target, propertyName);
    }
}
