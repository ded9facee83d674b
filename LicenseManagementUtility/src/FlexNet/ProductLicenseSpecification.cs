/*
 * Reads one fulfillment record's fields through its native handle, calling the library afresh on
 * every getter and converting each returned string from ANSI. Expiry text is handled by static
 * helpers that share one format. IsPermanent and ParseDate read that text. FormatDate writes it,
 * and ActivationUtility uses FormatDate to turn ExpirationDate into request text. ToString gathers
 * every field into one block of text.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace FlexNet
{
    /// <summary>Trust bits of a fulfillment record; all three make it fully trusted.</summary>
    [Flags]
    public enum TrustFlags : uint
    {
        restore = 0x1,
        host = 0x2,
        time = 0x4,
        /// <summary>
        /// The value is restore | host | time, that is 1 | 2 | 4 = 7. Because the enum has Flags, a
        /// value of 3 prints as "restore, host" and a value of 7 prints as "fullyTrusted".
        /// </summary>
        fullyTrusted = 0x7,
        /// <summary>
        /// This is a bit of its own, outside the 0x7 mask, so it can be set alongside trust bits.
        /// </summary>
        untrusted = 0x8,
    }

    /// <summary>
    /// A native value with no name here still casts and prints as its number, for example 5.
    /// </summary>
    public enum FulfillmentTypes : uint
    {
        unknown = 0,
        servedActivation = 4,
        publisherActivation = 6,
    }

    /// <summary>
    /// One fulfillment record. The native record belongs to the list or response it came from, so
    /// it is not deleted here.
    /// </summary>
    public class ProductLicenseSpecification : FlexObject
    {
        /// <summary>Expiry dates are written like 1-jan-2027; "permanent" means none.</summary>
        private const string DateFormat = "d-MMM-yyyy";
        private const string Permanent = "permanent";

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonProdLicSpcProductIdGet(IntPtr product);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonProdLicSpcEntitlementIdGet(IntPtr product);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonProdLicSpcFulfillmentIdGet(IntPtr product);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonProdLicSpcExpDateGet(IntPtr product);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonProdLicSpcTrustFlagsGet(IntPtr product);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonProdLicSpcFulfillmentTypeGet(IntPtr product);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonProdLicSpcIsDisabled(IntPtr product);

        /// <summary>
        /// A null delete routine means Dispose only clears the handle and leaves the native record
        /// to the list that owns it.
        /// </summary>
        public ProductLicenseSpecification(CommonLibrary appLibrary, IntPtr handle) : base(appLibrary, null)
        {
            Handle = handle;
        }

        public string GetProductId() => Marshal.PtrToStringAnsi(flxActCommonProdLicSpcProductIdGet(Handle));

        public string GetEntitlementId() => Marshal.PtrToStringAnsi(flxActCommonProdLicSpcEntitlementIdGet(Handle));

        public string GetFulfillmentId() => Marshal.PtrToStringAnsi(flxActCommonProdLicSpcFulfillmentIdGet(Handle));

        private string GetExpirationText() => Marshal.PtrToStringAnsi(flxActCommonProdLicSpcExpDateGet(Handle));

        public bool IsPermanent() => IsPermanent(GetExpirationText());

        public DateTime? GetExpirationDate() => ParseDate(GetExpirationText());

        public TrustFlags GetTrustFlags() => (TrustFlags)flxActCommonProdLicSpcTrustFlagsGet(Handle);

        public bool IsDisabled() => flxActCommonProdLicSpcIsDisabled(Handle) != 0;

        public FulfillmentTypes GetFulfillmentType() => (FulfillmentTypes)flxActCommonProdLicSpcFulfillmentTypeGet(Handle);

        /// <summary>
        /// The match ignores case, so "Permanent" also counts, while null or a date gives false.
        /// </summary>
        internal static bool IsPermanent(string expiration) => Permanent.Equals(expiration, StringComparison.OrdinalIgnoreCase);

        /// <summary>Null when there is no date or it cannot be read.</summary>
        internal static DateTime? ParseDate(string expiration)
        {
            // "15-Mar-2026" gives 15 March 2026. "permanent", an empty string or null fails the
            // exact parse and gives null.
            return DateTime.TryParseExact(expiration, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date : (DateTime?)null;
        }

        /// <summary>
        /// The invariant culture keeps month names in English under any locale. For 5 March 2027
        /// this gives "5-Mar-2027", which is lowercased to "5-mar-2027".
        /// </summary>
        internal static string FormatDate(DateTime date) => date.ToString(DateFormat, CultureInfo.InvariantCulture).ToLowerInvariant();

        /// <summary>
        /// One "Name: value" line per field: the trusted-storage dump entry that NetworkProduct reads.
        /// </summary>
        public override string ToString()
        {
            // Every line calls the native getters again. Enums print through their ToString, and
            // Disabled prints True or False.
            return new StringBuilder()
                .AppendLine("ProductId: " + GetProductId())
                .AppendLine("EntitlementId: " + GetEntitlementId())
                .AppendLine("FulfillmentId: " + GetFulfillmentId())
                .AppendLine("FulfillmentType: " + GetFulfillmentType())
                .AppendLine("Expiration: " + GetExpirationText())
                .AppendLine("TrustFlags: " + GetTrustFlags())
                .AppendLine("Disabled: " + IsDisabled())
                .ToString();
        }
    }
}
