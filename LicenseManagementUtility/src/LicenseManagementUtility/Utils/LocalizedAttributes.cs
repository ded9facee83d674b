using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// A description read from a resource class by key, so enum values show localized text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string resourceKey;
        private readonly Type resourceType;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            this.resourceKey = resourceKey;
            this.resourceType = resourceType;
        }

        public override string Description => GetString(resourceType, resourceKey);

        /// <summary>
        /// Looks the key up in the static ResourceManager of the (generated, internal) resource
        /// class; the key itself when it is not there.
        /// </summary>
        internal static string GetString(Type resourceType, string resourceKey)
        {
            var resources = (ResourceManager)resourceType
                .GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .GetValue(null);
            return resources.GetString(resourceKey) ?? resourceKey;
        }
    }

    /// <summary>
    /// A tooltip read from a resource class by key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedToolTipAttribute : Attribute
    {
        private readonly string resourceKey;
        private readonly Type resourceType;

        public LocalizedToolTipAttribute(string resourceKey, Type resourceType)
        {
            this.resourceKey = resourceKey;
            this.resourceType = resourceType;
        }

        public string ToolTip => LocalizedDescriptionAttribute.GetString(resourceType, resourceKey);
    }
}
