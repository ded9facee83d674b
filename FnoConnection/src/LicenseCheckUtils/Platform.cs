using System.ComponentModel;

namespace LicenseCheckUtils
{
    /// <summary>
    /// The CAD platform that a customer's products run on, as told by their product names.
    /// </summary>
    public enum Platform
    {
        [Description("Undefined")]
        UNDEFINED,
        [Description("AutoCAD")]
        ACAD,
        [Description("Revit")]
        REVIT,
        [Description("Suite (AutoCAD and Revit)")]
        SUITE
    }

    public static class PlatformExtensions
    {
        /// <summary>
        /// The platform's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Platform platform)
        {
            var field = typeof(Platform).GetField(platform.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? platform.ToString() : attribute.Description;
        }
    }
}
