using System;
using System.Reflection;

namespace Morph.CSContracts.Util
{
    internal static class WpfUtil
    {
        /// <summary>
        /// The version of this program (its AssemblyVersion).
        /// </summary>
        public static Version GetApplicationVersion()
        {
            return typeof(WpfUtil).Assembly.GetName().Version;
        }

        /// <summary>
        /// The version as major.minor.build.
        /// </summary>
        public static string GetApplicationVersionStringShort()
        {
            return GetApplicationVersion().ToString(3);
        }

        public static string GetApplicationProductName()
        {
            return typeof(WpfUtil).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        }
    }
}
