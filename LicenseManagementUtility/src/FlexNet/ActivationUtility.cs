using System;
using System.Runtime.InteropServices;

namespace FlexNet
{
    /// <summary>
    /// Runs the licence operations: each applies the server, communication type and values set
    /// here to the library handle and a native request, and after a failure keeps the library's
    /// last error for LastActivationError and LastOperationsErrorDescription.
    /// </summary>
    public class ActivationUtility : IDisposable
    {
        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppReturnCreate(IntPtr handle, out IntPtr applicationReturn);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppReturnDelete(IntPtr applicationReturn);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppReturnFRIdSet(IntPtr applicationReturn, string fulfillmentId);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppReturnReqSet(IntPtr applicationReturn, out IntPtr xmlString);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppReturnSend(IntPtr applicationReturn, out ActivationError error);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppReturnRespProcess(IntPtr applicationReturn, string xmlString, out UInt32 isConfig);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppRepairCreate(IntPtr handle, out IntPtr repair);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActAppRepairDelete(IntPtr repair);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppRepairFRIdSet(IntPtr repair, string fulfillmentId);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActAppRepairSend(IntPtr repair, out ActivationError error);

        /// <summary>
        /// Static, so it outlives a reset of the utility and is set again on each new handle.
        /// </summary>
        private static StatusCallbackDelegate statusCallback;

        private CommonLibrary library;

        public CommunicationTypes CommunicationType { get; set; }

        /// <summary>Expiry asked for; for a borrow, the return date.</summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>The operations server's activation service URL, or port@host of a licence server.</summary>
        public string ActivationServer { get; set; }

        public string ActivationId { get; set; }

        public string ProductId { get; set; }

        /// <summary>
        /// Fulfillment record to return or repair; when it is not one of ActivationId's records,
        /// the record is looked up by ActivationId.
        /// </summary>
        public string FulfillmentId { get; set; }

        public ActivationError LastActivationError { get; private set; }

        public string LastOperationsErrorDescription { get; private set; }

        public void SetStatusCallback(StatusCallbackDelegate callback)
        {
            statusCallback = callback;
            library?.SetStatusCallback(callback);
        }

        /// <summary>
        /// Opens the library handle on first use and sets the current server, communication type
        /// and status callback on it.
        /// </summary>
        private CommonLibrary OpenLibrary()
        {
            if (library == null)
            {
                library = new CommonLibrary();
                if (statusCallback != null)
                {
                    library.SetStatusCallback(statusCallback);
                }
            }
            library.SetCommunicationType(CommunicationType);
            if (!string.IsNullOrEmpty(ActivationServer))
            {
                library.SetServer(ActivationServer);
            }
            return library;
        }

        /// <summary>Runs an operation and keeps the library's error when it fails.</summary>
        private T Run<T>(Func<CommonLibrary, T> operation)
        {
            CommonLibrary appLibrary = OpenLibrary();
            try
            {
                return operation(appLibrary);
            }
            catch
            {
                LastActivationError = appLibrary.GetLastError();
                LastOperationsErrorDescription = appLibrary.GetLastOperationsErrorDescription();
                throw;
            }
        }

        private T WithActivation<T>(Func<ApplicationActivation, T> operation)
        {
            return Run(appLibrary =>
            {
                using (var activation = new ApplicationActivation(appLibrary))
                {
                    if (!string.IsNullOrEmpty(ProductId))
                    {
                        activation.SetProductId(ProductId);
                    }
                    activation.SetActivationId(ActivationId);
                    if (ExpirationDate.HasValue)
                    {
                        activation.SetExpirationDate(ProductLicenseSpecification.FormatDate(ExpirationDate.Value));
                    }
                    return operation(activation);
                }
            });
        }

        /// <summary>Sends the activation to the server; returns the product and fulfillment IDs it granted.</summary>
        public string Activate() => WithActivation(activation => activation.SendActivationRequest());

        public string GenerateActivationRequest() => WithActivation(activation => activation.CreateRequest());

        public bool ProcessActivationResponse(string response) => WithActivation(activation => activation.ProcessResponse(response));

        /// <summary>
        /// Runs an operation on a native return object; with forRecord set, the fulfillment record
        /// to return is set on it first.
        /// </summary>
        private T WithReturn<T>(bool forRecord, Func<IntPtr, CommonLibrary, T> operation)
        {
            return Run(appLibrary =>
            {
                if (flxActAppReturnCreate(appLibrary.Handle, out IntPtr applicationReturn) == 0)
                {
                    throw new CreateActReturnException(appLibrary.GetLastErrorDescription());
                }
                try
                {
                    if (forRecord && flxActAppReturnFRIdSet(applicationReturn, FindFulfillmentId()) == 0)
                    {
                        throw new ActivationReturnException(appLibrary.GetLastErrorDescription() + " (" + ActivationId + ")");
                    }
                    return operation(applicationReturn, appLibrary);
                }
                finally
                {
                    flxActAppReturnDelete(applicationReturn);
                }
            });
        }

        public void Return()
        {
            WithReturn(true, (applicationReturn, appLibrary) =>
                flxActAppReturnSend(applicationReturn, out ActivationError error) != 0
                    ? true : throw new SendActReturnException(appLibrary.GetLastErrorDescription()));
        }

        public string GenerateReturnRequest()
        {
            return WithReturn(true, (applicationReturn, appLibrary) =>
                flxActAppReturnReqSet(applicationReturn, out IntPtr request) != 0
                    ? Marshal.PtrToStringAnsi(request) : throw new CreateRequestException(appLibrary.GetLastErrorDescription()));
        }

        public bool ProcessReturnResponse(string response)
        {
            return WithReturn(false, (applicationReturn, appLibrary) =>
                flxActAppReturnRespProcess(applicationReturn, response, out uint isConfig) != 0
                    ? isConfig != 0 : throw new ProcessResponseException(appLibrary.GetLastErrorDescription()));
        }

        /// <summary>Asks the server to restore the trust of ActivationId's fulfillment record.</summary>
        public void Repair()
        {
            Run(appLibrary =>
            {
                if (flxActAppRepairCreate(appLibrary.Handle, out IntPtr repair) == 0)
                {
                    throw new CreateClientException(appLibrary.GetLastErrorDescription());
                }
                try
                {
                    if (flxActAppRepairFRIdSet(repair, FindFulfillmentId()) == 0
                        || flxActAppRepairSend(repair, out ActivationError error) == 0)
                    {
                        throw new SendRequestException(appLibrary.GetLastErrorDescription());
                    }
                    return true;
                }
                finally
                {
                    flxActAppRepairDelete(repair);
                }
            });
        }

        /// <summary>
        /// FulfillmentId when it is one of ActivationId's records in trusted storage, else the
        /// first record of ActivationId; null when it has none.
        /// </summary>
        private string FindFulfillmentId()
        {
            string found = null;
            using (LicenseSpecification specification = GetLicenseSpecificationsW(false))
            {
                for (int i = 0; i < specification.GetNumberProducts(); i++)
                {
                    ProductLicenseSpecification record = specification.GetProduct(i);
                    if (record.GetEntitlementId() == ActivationId)
                    {
                        if (record.GetFulfillmentId() == FulfillmentId)
                        {
                            return FulfillmentId;
                        }
                        found = found ?? record.GetFulfillmentId();
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Reads trusted storage: with trustedOnly set only the enabled, trusted records, else every
        /// record, disabled and broken ones included.
        /// </summary>
        protected LicenseSpecification GetLicenseSpecificationsW(bool trustedOnly)
        {
            return new LicenseSpecification(OpenLibrary(), !trustedOnly);
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                library?.Dispose();
                library = null;
            }
        }
    }
}
