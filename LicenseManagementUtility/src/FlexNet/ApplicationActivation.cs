/*
 * Wraps one native activation object from lmgract.dll. The constructor creates it from a
 * CommonLibrary handle, and setters fill in the product id, activation id, expiration, duration
 * and vendor data. After that, CreateRequest returns request text, SendActivationRequest sends the
 * request, or ProcessResponse applies a response string. The native object's handle is the
 * inherited Handle, and each native failure, reported as a 0 result, becomes its own exception
 * type.
 */
using System;
using System.Runtime.InteropServices;
using LicenseManagementUtility.LMULog;

namespace FlexNet
{
    internal class ApplicationActivation : FlexObject
    {
        /// <summary>
        /// Library handle from the constructor, stored only after the native create succeeds;
        /// SendActivationRequest uses it, not Handle, to read the product license specification
        /// after a send.
        /// </summary>
        private readonly IntPtr appHandle;

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppActivationCreate(IntPtr handle, out IntPtr applicationActivation);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppActivationDelete(IntPtr applicationActivation);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppActivationDurationGet(IntPtr applicationActivation);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppActivationDurationSet(IntPtr applicationActivation, UInt64 duration);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActAppActivationEntitlementIdGet(IntPtr applicationActivation);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppActivationEntitlementIdSet(IntPtr applicationActivation, string entitlementId);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActAppActivationExpDateGet(IntPtr applicationActivation);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppActivationExpDateSet(IntPtr applicationActivation, string expDate);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActAppActivationProductIdGet(IntPtr applicationActivation);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppActivationProductIdSet(IntPtr applicationActivation, string productId);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppActivationVendorDataSet(IntPtr applicationActivation, string key, string value);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActAppActivationVendorDataGet(IntPtr applicationActivation, string key);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppActivationReqSet(IntPtr applicationActivation, out IntPtr xmlString);

        /// <summary>
        /// On failure the native side fills in the major, minor and system error numbers that
        /// SendActivationRequest logs.
        /// </summary>
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppActivationSend(IntPtr applicationActivation, out ActivationError error);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppActivationRespProcess(IntPtr applicationActivation, string xmlString, out UInt32 isConfig);
        
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonRespProdLicSpcGet(IntPtr applicationActivation, out IntPtr prodLicenseSpecHandle);

        /// <summary>
        /// The base receives flxActAppActivationDelete for releasing the native object; a 0 from
        /// create throws CreateClientException with the library's last error description before
        /// appHandle is stored.
        /// </summary>
        public ApplicationActivation(CommonLibrary appLibrary) : base(appLibrary, flxActAppActivationDelete)
        {
            if (flxActAppActivationCreate(appLibrary.Handle, out Handle) == 0)
            {
                throw new CreateClientException(AppLibrary.GetLastErrorDescription());
            }
            appHandle = appLibrary.Handle;
        }

        public UInt64 GetDuration()
        {
            return flxActAppActivationDurationGet(Handle);
        }

        public void SetDuration(UInt64 duration)
        {
            flxActAppActivationDurationSet(Handle, duration);
        }

        public string GetActivationId()
        {
            return Marshal.PtrToStringAnsi(flxActAppActivationEntitlementIdGet(Handle));
        }

        public void SetActivationId(string activationId)
        {
            flxActAppActivationEntitlementIdSet(Handle, activationId);
        }

        public string GetExpirationDate()
        {
            return Marshal.PtrToStringAnsi(flxActAppActivationExpDateGet(Handle));
        }

        public void SetExpirationDate(string expirationDate)
        {
            flxActAppActivationExpDateSet(Handle, expirationDate);
        }

        public string GetProductId()
        {
            return Marshal.PtrToStringAnsi(flxActAppActivationProductIdGet(Handle));
        }

        public void SetProductId(string productId)
        {
            flxActAppActivationProductIdSet(Handle, productId);
        }

        public void SetVendorData(string key, string value)
        {
            flxActAppActivationVendorDataSet(Handle, key, value);
        }

        public string GetVendorData(string key)
        {
            return Marshal.PtrToStringAnsi(flxActAppActivationVendorDataGet(Handle, key));
        }

        /// <summary>
        /// Builds request text from the values set so far and returns a managed copy; a 0 result
        /// throws CreateRequestException with the last error description.
        /// </summary>
        public string CreateRequest()
        {
            if (flxActAppActivationReqSet(Handle, out IntPtr request) == 0)
            {
                throw new CreateRequestException(AppLibrary.GetLastErrorDescription());
            }
            return Marshal.PtrToStringAnsi(request);
        }

        /// <summary>
        /// For product id P1 and fulfillment id F1 the result is "ProductID -  P1  FulfillmentID -
        /// F1".
        /// </summary>
        public string SendActivationRequest()
        {
            
            // The message is built before LMULogger.Debug runs, so these native getters are called
            // on every send even when debug output is off; null values concatenate as empty text.
            LMULogger.Debug("SendActivationRequest - Sending Activation Request\n\n" +
                              "Activation Server = " + AppLibrary.GetActivationServer() + "\n" +
                              "Communication Type = " + AppLibrary.GetCommunicationType() + "\n" +
                              "Product ID = " + GetProductId() + "\n" +
                              "Activation Id = " + GetActivationId() + "\n" +
                              "Expiration = " + GetExpirationDate() + "\n" +
                              "Duration = " + GetDuration());
            // On a 0 result the error numbers reach only the debug log, and the thrown exception
            // has no message, so callers see just its type.
            if (flxActAppActivationSend(Handle, out ActivationError error) == 0)
            {
                LMULogger.Debug("flxActAppActivationSend failed: " + error.majorError + " " + error.minorErrorNo + " " + error.systemErrorNo);
                throw new SendRequestException();
            }

            // Reads from the library handle kept in appHandle rather than from this object's
            // Handle.
            IntPtr productHandle = GetProductHandle(appHandle);
            ProductLicenseSpecification activationData = new ProductLicenseSpecification(AppLibrary, productHandle);
            string productId = activationData.GetProductId();
            string fulfillmentId = activationData.GetFulfillmentId();
            return "ProductID -  " + productId + "  FulfillmentID -  " + fulfillmentId;
        }

        /// <summary>
        /// Takes whichever handle the caller passes; a 0 result throws SendRequestException
        /// carrying the description of the library's last major error, so this failure also
        /// surfaces as a send error.
        /// </summary>
        public IntPtr GetProductHandle(IntPtr handle)
        {
            if (flxActCommonRespProdLicSpcGet(handle,out IntPtr LicSpecHandle ) == 0)
            {
                //Throw Exception
                throw new SendRequestException(CommonLibrary.GetDescriptionForEnum(AppLibrary.GetLastError().majorError));
            }
            return LicSpecHandle;
        }
        /// <summary>
        /// Throws ProcessResponseException with the last error description on a 0 result; otherwise
        /// returns true exactly when the native isConfig flag is nonzero.
        /// </summary>
        public bool ProcessResponse(string response)
        {
            if (flxActAppActivationRespProcess(Handle, response, out uint isConfig) == 0)
            {
                throw new ProcessResponseException(AppLibrary.GetLastErrorDescription());
            }
            return isConfig != 0;
        }


    }
}
