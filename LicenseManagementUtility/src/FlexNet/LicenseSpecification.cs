/*
 * Wraps a native list of fulfillment records read from trusted storage. The constructor creates
 * the list on the library handle and fills it at once, so a built object always holds a filled
 * list. GetNumberProducts and GetProduct read entries by index, and each entry is wrapped as a
 * ProductLicenseSpecification whose native record stays with this list. FlexObject's Dispose
 * deletes the list, so records should be read before that.
 */
using System;
using System.Runtime.InteropServices;

namespace FlexNet
{
    /// <summary>
    /// The fulfillment records read from trusted storage: the enabled and trusted ones, or all.
    /// </summary>
    public class LicenseSpecification : FlexObject
    {
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonLicSpcCreate(IntPtr handle, out IntPtr licenseSpecification);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActCommonLicSpcDelete(IntPtr licenseSpecification);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonLicSpcPopulateFromTS(IntPtr licenseSpecification);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonLicSpcPopulateAllFromTS(IntPtr licenseSpecification);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonLicSpcGetNumberProducts(IntPtr licenseSpecification);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonLicSpcGet(IntPtr licenseSpecification, UInt32 index);

        public LicenseSpecification(CommonLibrary appLibrary, bool all) : base(appLibrary, flxActCommonLicSpcDelete)
        {
            // The || stops at a failed create, so nothing is populated then; all chooses
            // PopulateAll, which takes every record, over Populate, which takes only the enabled,
            // trusted ones. Either failure is reported with the library's last error description.
            if (flxActCommonLicSpcCreate(appLibrary.Handle, out Handle) == 0
                || (all ? flxActCommonLicSpcPopulateAllFromTS(Handle) : flxActCommonLicSpcPopulateFromTS(Handle)) == 0)
            {
                throw new CommonLibraryException(appLibrary.GetLastErrorDescription());
            }
        }

        /// <summary>
        /// The count is unsigned; callers loop over it with an int index starting at 0.
        /// </summary>
        public uint GetNumberProducts()
        {
            return flxActCommonLicSpcGetNumberProducts(Handle);
        }

        public ProductLicenseSpecification GetProduct(int index)
        {
            // The int index is cast to uint for the native call, and a zero pointer becomes a
            // CommonLibraryException.
            IntPtr product = flxActCommonLicSpcGet(Handle, (uint)index);
            if (product == IntPtr.Zero)
            {
                throw new CommonLibraryException(AppLibrary.GetLastErrorDescription());
            }
            // The wrapper gets this list's library, so its errors are read from the same handle.
            return new ProductLicenseSpecification(AppLibrary, product);
        }
    }
}
