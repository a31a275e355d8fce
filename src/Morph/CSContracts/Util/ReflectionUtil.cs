/*
 * Reads and writes properties and calls methods by name through reflection. Each lookup uses the
 * target's runtime type, so public members declared on a subclass are found too.
 */
namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Reaches public properties and methods by name.
    /// </summary>
    internal static class ReflectionUtil
    {
        public static object GetPropertyValue(object target, string propertyName)
        {
            return target.GetType().GetProperty(propertyName).GetValue(target);
        }

        public static void SetPropertyValue(object target, string propertyName, object value)
        {
            target.GetType().GetProperty(propertyName).SetValue(target, value);
        }

        public static object InvokeInstanceMethod(object target, string methodName, object[] arguments)
        {
            // Type.EmptyTypes makes GetMethod match only an overload that takes no parameters.
            return target.GetType().GetMethod(methodName, System.Type.EmptyTypes).Invoke(target, arguments);
        }
    }
}
