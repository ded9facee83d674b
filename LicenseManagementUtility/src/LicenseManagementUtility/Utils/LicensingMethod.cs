namespace LicenseManagementUtility.Utils
{
    using System.ComponentModel;

    /// <summary>
    /// Used to distinguish SLM/NLM keys from each other.
    /// </summary>
    public enum LicensingMethod
    {
        /// <summary>
        /// The Description text is what gets shown, while the short names SLM and NLM stay in code.
        /// </summary>
        [Description("Stand Alone")]
        SLM = 0,
        [Description("Network")]
        NLM = 1,
    }
}
