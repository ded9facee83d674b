/*
 * Wraps the FlexNet activation library as a single shared object that activates, repairs and
 * returns licenses against an operations server, and borrows or returns them against a network
 * license server. Each public operation first writes the inherited fields CommunicationType,
 * ActivationServer, ActivationId and sometimes ExpirationDate or ProductId, then calls the
 * matching inherited routine, so these values are shared state that the next call overwrites.
 * InitializeFlexnetLibraries must run before library work, and DisposeFlexnetLibraries releases
 * the job and handle in reverse order. Local licenses are read from trusted storage into
 * stand-alone and network lists, and borrowable licenses are collected by parsing text dumps from
 * each configured network server.
 */
using FlexNet;
using LicenseManagementUtility.LMULog;
using LicenseManagementUtility.Models;
using LicenseManagementUtility.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Activation utility class.
    /// Inherit activation utility from the Flexnet library.
    /// </summary>
    public class FlexnetUtility : ActivationUtility
    {
        /// <summary>
        /// Activity modes.
        /// </summary>
        public enum ActivityModes
        {
            /// <summary>
            /// Activation.
            /// </summary>
            Activation,
            /// <summary>
            /// Repair.
            /// </summary>
            Repair,
            /// <summary>
            /// Return.
            /// </summary>
            Return,
        }

        /// <summary>
        /// Default operations server activation service address.
        /// </summary>
        private const string DefaultActivationServerUrl = "https://flexnet.example/flexnet/services/ActivationService";

        /// <summary>
        /// Activation service path appended to a given operations server.
        /// </summary>
        private const string ActivationServicePath = "/flexnet/services/ActivationService";

        private const uint OneShotUsed = 41147;
        private const uint ReturnWouldExceedLimit1 = 15;
        private const uint ReturnWouldExceedLimit2 = 7288;
        private const uint SystemErrorBroken = 7189;
        private const uint ActivationIdNotExist = 7174;

        /// <summary>
        /// Blank private constructor.
        /// Prevent instantiation.
        /// </summary>
        private FlexnetUtility()
        {
            // No communication channel is chosen until an operation method sets one.
            CommunicationType = CommunicationTypes.none;
        }

        /// <summary>
        /// Backing field for Instance; Reset sets it to null so the next Instance call builds a
        /// fresh object.
        /// </summary>
        private static FlexnetUtility flexnetUtility;
        /// <summary>
        /// Activation utility instances.
        /// Use singleton pattern.
        /// </summary>
        public static FlexnetUtility Instance
        {
            get
            {
                // Lazily creates the single instance on first access; the null-coalescing
                // assignment is not guarded by a lock.
                return flexnetUtility ?? (flexnetUtility = new FlexnetUtility());
            }
        }

        /// <summary>
        /// Dispose and reset activation utility and FlexNet libraries.
        /// </summary>
        public void Reset()
        {
            // Disposal runs before the field is cleared, so the old object is released while it is
            // still the current instance.
            Dispose();
            flexnetUtility = null;
        }

        /// <summary>
        /// Analyse message from ActivationError structure.
        /// </summary>
        /// <param name="fnpError">ActivationError structure.</param>
        /// <returns>Localized message string from activation error.</returns>
        public static string GetErrorString(ActivationError fnpError)
        {
            // Specific messages are only produced for operations errors whose minor error matches
            // OneShotUsed; every other combination falls through to an empty string.
            if (fnpError.majorError == ActivationErrors.operationsError
                  && fnpError.minorErrorNo == OneShotUsed)
            {
                switch (fnpError.systemErrorNo)
                {
                    // Both limit codes share one branch: ReturnWouldExceedLimit1 yields
                    // ReturnLimitExceeded, while ReturnWouldExceedLimit2 skips the inner check and
                    // yields ErrorLicenseCountExeeced.
                    case ReturnWouldExceedLimit1:
                    case ReturnWouldExceedLimit2:
                        if (fnpError.minorErrorNo == OneShotUsed &&
                            fnpError.systemErrorNo == ReturnWouldExceedLimit1)
                        {
                          return Resources.ReturnLimitExceeded;
                        }
                        return Resources.ErrorLicenseCountExeeced;
                    case SystemErrorBroken:
                        return Resources.ErrorWrongLicenseModel;
                    case ActivationIdNotExist:
                        return Resources.ErrorInvalidActivationID;
                    default:
                        break;
                }
            }

            // An empty result tells GetLastError to keep its generic message unchanged.
            return string.Empty;
        }

        /// <summary>
        /// Get last error message as ErrorMessageContainer.
        /// </summary>
        /// <returns>ErrorMessageContainer.</returns>
        public ErrorMessageContainer GetLastError()
        {
            // Captures LastActivationError once so the message and the code stay consistent even
            // if another operation runs later.
            var containerError =  new ErrorMessageContainer { ActivationError = LastActivationError };

            if (containerError.ActivationError.majorError == ActivationErrors.operationsError)
            {
                var description = LastOperationsErrorDescription;
                // A missing or empty server description is replaced by a generic localized
                // message.
                containerError.ErrorMessage = string.IsNullOrEmpty(description) ? Resources.UnknownOperationsError : description;
            }
            else
            {
                // For non-operations errors the text comes from the description attached to the
                // major error enum value.
                containerError.ErrorMessage = CommonLibrary.GetDescriptionForEnum(containerError.ActivationError.majorError);
            }


            var detailedMessage = FlexnetUtility.GetErrorString(containerError.ActivationError);

            // When a specific message exists it takes the main slot and the generic text moves to
            // DetailedErrorMessage, so neither is lost.
            if (!string.IsNullOrEmpty(detailedMessage))
            {
              containerError.DetailedErrorMessage = containerError.ErrorMessage;
              containerError.ErrorMessage = detailedMessage;
            }

            return containerError;
        }

        /// <summary>
        /// Call to intialize FlexNet.
        /// </summary>
        public void InitializeFlexnetLibraries()
        {
            try
            {
                // The callback is registered before the handle and job are created.
                SetStatusCallback(StatusCallback);

                //Log flexnet library versions
                var version = FlexNet.Feature.GetVersion();
                var vmStatus = Utils.VirtualMachineStatus();
                // The version line also records the virtual machine status reported by Utils.
                LMULogger.Info("BelviLix License Management Utility " + vmStatus + " " + version);

                // Handle, job and attribute are set up in this order; DisposeFlexnetLibraries
                // frees the job before cleaning up the handle.
                FlexNet.Feature.InitializeHandle();
                FlexNet.Feature.CreateJob();
                FlexNet.Feature.SetAttribute();
            }
            catch (Exception ex)
            {
                // Only the original message text is kept; the inner exception is not attached to
                // the new one.
                throw new Exception("Intialization Failed:" + Environment.NewLine + ex.Message);
            }
        }
        /// <summary>
        /// Releases the FlexNet job and then its handle; failures are logged and swallowed, so
        /// callers never see an exception from here.
        /// </summary>
        public void DisposeFlexnetLibraries()
        {
            try
            {
                FlexNet.Feature.FreeJob();
                FlexNet.Feature.CleanupHandle();
            }
            catch (Exception e)
            {
                LMULogger.Error("DisposeFlexnetLibraries failed:" + e.Message);
            }
        }

        /// <summary>
        /// Implementation for IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after the explicit dispose keeps the object from being
            // finalized a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get license setup from trusted storage.
        /// </summary>
        public void TrustedStorageContents(ObservableCollection<StandAloneProduct> standAloneProducts, ObservableCollection<NetworkProduct> networkProducts, List<Product> allLocalProducts, bool getAll = false)
        {
          // standAloneProducts and networkProducts must not be null because items are added to
          // them directly; allLocalProducts may be null.
          LMULog.LMULogger.Debug("TrustedStorageContents");

          // Collects the text form of every product specification for one combined debug entry at
          // the end.
          System.Text.StringBuilder sb;
          LicenseSpecification ls = GetLicenseSpecificationsW(false);
          uint numberOfProducts = ls.GetNumberProducts();
          sb = new System.Text.StringBuilder();
          for (int i = 0; i < numberOfProducts; i++)
          {
            var product = new Product();
            ProductLicenseSpecification productLicenseSpecification = ls.GetProduct(i);
            product.ActivationID = productLicenseSpecification.GetEntitlementId();
            product.FulfillmentID = productLicenseSpecification.GetFulfillmentId();
            product.IsPermanent = productLicenseSpecification.IsPermanent();
            // Stays MinValue for permanent licenses and for non-permanent ones that report no
            // expiration date.
            DateTime expiryDate = DateTime.MinValue;
            if (product.IsPermanent)
            {
              product.Expiration = Resources.Permanent;
            }
            else
            {
              DateTime? expr = productLicenseSpecification.GetExpirationDate();
              
              if (expr.HasValue)
              {
                
                product.Expiration = productLicenseSpecification.GetExpirationDate().Value.ToShortDateString();
                expiryDate = productLicenseSpecification.GetExpirationDate().Value;
              }
            }
            TrustFlags flags = productLicenseSpecification.GetTrustFlags();
            // Any flag value other than fullyTrusted marks the product broken, and each cleared
            // trust bit appends its own reason to the message.
            product.IsBroken = flags != FlexNet.TrustFlags.fullyTrusted;
            if (product.IsBroken)
            {
              if((flags&FlexNet.TrustFlags.untrusted)!=0)
                product.Message += "Not trusted.";
              // The restore, host and time checks fire when the bit is absent, while the untrusted
              // check fires when its bit is present.
              if ((flags & FlexNet.TrustFlags.restore) == 0)
                product.Message += "Restore flag set to not trusted.";
              if ((flags & FlexNet.TrustFlags.host) == 0)
                product.Message += "Host flag set to not trusted.";
              if ((flags & FlexNet.TrustFlags.time) == 0)
                product.Message += "Time trust flag set to not trusted.";
              LMULog.LMULogger.Warn(string.Format("Product activationID {0} and fullfilmentID {1} is broken: {2}", product.ActivationID, product.FulfillmentID, product.Messages));
              // Broken products keep the Broken state; only unbroken ones are set to Activated or
              // Disabled on the next step.
              product.State = LicenseState.Broken;
            }
            product.EnabledInTrustedStorage = !productLicenseSpecification.IsDisabled();
            if (!product.IsBroken)
              product.State = product.EnabledInTrustedStorage ? LicenseState.Activated : LicenseState.Disabled;
            product.ParseProductID(productLicenseSpecification.GetProductId());
            product.ExpirationDate = expiryDate;

            // Every product is recorded here before classification, including ones later skipped
            // or logged as invalid.
            if (null != allLocalProducts)
              allLocalProducts.Add(product);
            
            FlexNet.FulfillmentTypes type = productLicenseSpecification.GetFulfillmentType();
            
            // Stand-alone entries need publisher activation, a name containing "stand alone" in
            // any case, and a physical machine; on a virtual machine they fall through to the
            // error log.
            if (type == FlexNet.FulfillmentTypes.publisherActivation && product.Name.ToLower().Contains("stand alone") && !Utils.RunningOnVirtualMachine())
            {
              LMULog.LMULogger.Debug("Stand alone product in TS: " + product.Name);
              var standAloneProduct = new StandAloneProduct(product);
              standAloneProduct.ExpirationDate = expiryDate;
              standAloneProducts.Add(standAloneProduct);
            }
            else if (type == FlexNet.FulfillmentTypes.servedActivation && product.Name.ToLower().Contains("network"))
            {
              //hide old license info that has expired more than a day. Show all only if "show all" clicked
              if (!product.IsPermanent && expiryDate.AddDays(1) < DateTime.Now && !getAll) continue;
              
              LMULog.LMULogger.Debug("Network product in TS: " + product.Name);
              // For network licenses the expiry is shown as the return date of the borrow, and
              // ExpirationDate is cleared.
              var networkProduct = new NetworkProduct(product) { ReturnDate = expiryDate, ExpirationDate = null };
              networkProduct.ServerName = Models.Settings.Instance.GetBorrowServer(false, networkProduct.ActivationID);
              // With getAll, disabled or broken network entries are listed as well.
              if ((networkProduct.EnabledInTrustedStorage && !product.IsBroken) | getAll)
              {
                if (networkProduct.State == LicenseState.Activated)
                {
                  // An active network license found in local storage is a borrowed copy, so its
                  // state is shown as Borrowed.
                  networkProduct.State = LicenseState.Borrowed;
                }

                networkProducts.Add(networkProduct);
              }
            }            
            else
            {
                // Entries that match neither rule are logged, not listed, but they remain in
                // allLocalProducts.
                LMULog.LMULogger.Error(string.Format("Product {0} TS entry is invalid. Fulfillment type {1}. Fulfillment ID {2}.", product.Name, type, product.FulfillmentID));
            }
            
            sb.AppendLine(productLicenseSpecification.ToString());
          }
          LMULog.LMULogger.Debug("TrustedStorageContents: " + Environment.NewLine + sb); 
        }

        /// <summary>
        /// Connection failures are added to connectionErrors and the search moves on to the next
        /// server. Any other exception, including the empty-dump one below, ends the whole search.
        /// connectionErrors must not be null.
        /// </summary>
        public List<NetworkProduct> GetBorrowableLicensesFromLicenseServers(List<ConnectionException> connectionErrors)
        {
            LMULog.LMULogger.Debug("GetBorrowableLicensesFromLicenseServers");
            // Holds the dump of the server currently being queried; it is overwritten on each
            // iteration.
            var TSDump = string.Empty;

            // We may have to retry reading the list again, as the address may not be a valid address
            // for network license server until we do ReadFNOServers()
            if (!Utils.ReadFNOServers())
            {
                var exceptionMessage = Resources.LicenseServerAddressIsNotValid + ": " + Models.Settings.Instance.NetworkLicenseServerAddress;
                LMULog.LMULogger.Error(exceptionMessage);
                throw new Exception(exceptionMessage);
            }

            //List of network products
            List<NetworkProduct> networkProducts = new List<NetworkProduct>();

            // Servers are queried one after another and their results are concatenated in list
            // order.
            foreach (NetworkServer networkServer in Models.Settings.Instance.NetworkServers)
            {
                LMULog.LMULogger.Debug("Search from server: " + networkServer.ServerName);
                if (string.IsNullOrEmpty(networkServer.ServerName))
                {
                    // Blank server entries are skipped without recording an error.
                    continue;
                }
                // Every server is queried on the same borrow port from Settings.
                var connector = new ProductDataServiceConnector(networkServer.ServerName, Models.Settings.Instance.NetworkLicenseBorrowPort);
                LMULog.LMULogger.Debug("Connector made, get TS dump.");
                try
                {
                    TSDump = connector.GetLicenseDataTSDump();
                    LMULog.LMULogger.Debug("Server TS dump: " + TSDump);
                    // The literal text "connection failed" is treated like an empty dump.
                    if (string.IsNullOrEmpty(TSDump) || "connection failed".Equals(TSDump))
                    {
                      var exceptionMessage = string.Format(Resources.ProductDataQueryFailed, networkServer.ServerName, Models.Settings.Instance.NetworkLicenseBorrowPort);
                      LMULog.LMULogger.Error(exceptionMessage);
                      throw new Exception(exceptionMessage);
                    }
                    // A non-empty dump without any separator line makes ParseTSDump throw a
                    // ConnectionException, which the catch below records, so that server is
                    // skipped rather than ending the search.
                    var serverLicenseList = ParseTSDump(TSDump, networkServer.ServerName);

                    networkProducts.AddRange(serverLicenseList);
                    if (null != serverLicenseList && serverLicenseList.Any())
                    {
                      // The maximum borrow time is only fetched from servers that returned at
                      // least one borrowable license.
                      networkServer.MaxBorrowTime = connector.GetMaxBorrowTime();
                    }
                   
                }
                catch (ConnectionException ce)
                {
                    connectionErrors.Add(ce);
                }
            }
            return  networkProducts;
        }

        /// <summary>
        /// Splits the dump into entries delimited by separator lines and keeps enabled entries that
        /// have no expiration date or have not yet expired.
        /// </summary>
        public List<NetworkProduct> ParseTSDump(string TSDump, string serverName)
        {
            List<NetworkProduct> networkProducts = new List<NetworkProduct>();

            int start = 0;
            if (TSDump.IndexOf("--------------------------------------------------------------------", start, StringComparison.Ordinal) == -1)
            {
                // Reported as a ConnectionException carrying the server and port, so
                // GetBorrowableLicensesFromLicenseServers records it and continues with the next
                // server.
                throw new ConnectionException("Local License Server license list has errors: " + TSDump, serverName, Models.Settings.Instance.NetworkLicenseBorrowPort);
            }

            while ((start = TSDump.IndexOf("--------------------------------------------------------------------", start, StringComparison.Ordinal)) != -1)
            {
                // Moves past the separator so the next search finds the closing separator of this
                // entry.
                start += "--------------------------------------------------------------------".Length;
                int end = TSDump.IndexOf("--------------------------------------------------------------------", start, StringComparison.Ordinal);

                if (end == -1)
                {
                    // Text after the last separator has no closing line and is ignored, as is any
                    // text before the first separator.
                    break;
                }

                // Each entry is the text between two consecutive separators; three separators
                // produce two entries.
                NetworkProduct p = new NetworkProduct(TSDump.Substring(start, end - start)) { ServerName = serverName };

                //Let's hide the expired licenses that weren't explicitly returned
                if (p.EnabledInTrustedStorage && (p.ExpirationDate == null || p.ExpirationDate >= DateTime.Now))
                {
                    networkProducts.Add(p);
                }

                // The closing separator of this entry is reused as the opening separator of the
                // next.
                start = end;
            }

            return networkProducts;
        }

        public string ActivateProduct(string activationID, string activationServer)
        {
            // Clears any return date left from an earlier borrow so that it does not apply to this
            // activation.
            ExpirationDate = null;
            CommunicationType = CommunicationTypes.operationsServer;

            // An empty server falls back to the default service address; otherwise the service
            // path is appended to the given server, so a server value S becomes S followed by
            // ActivationServicePath.
            ActivationServer = string.IsNullOrEmpty(activationServer) ? DefaultActivationServerUrl :
                activationServer + ActivationServicePath;
            ActivationId = activationID;
            // Returns whatever the inherited Activate produces with the fields set above.
            return Activate();
        }

        public void ReturnProduct(string activationID, string activationServer)
        {
            // Uses the same server fallback as ActivateProduct; ExpirationDate is left as it was.
            CommunicationType = CommunicationTypes.operationsServer;

            ActivationServer = string.IsNullOrEmpty(activationServer) ? DefaultActivationServerUrl :
                activationServer + ActivationServicePath;
            ActivationId = activationID;
            Return();
        }

        public void Repair(string activationID, string activationServer)
        {
            // The activation ID is set first here, but all fields are in place before the
            // inherited Repair runs.
            ActivationId = activationID;
            CommunicationType = CommunicationTypes.operationsServer;

            ActivationServer = string.IsNullOrEmpty(activationServer) ? DefaultActivationServerUrl :
                activationServer + ActivationServicePath;
            Repair();
        }

        public string BorrowNetworkProduct(string activationID, DateTime returnDate, NetworkServer server)
        {
            // Only calendar dates are compared, so a return date of today is accepted whatever its
            // time of day.
            if (returnDate.Date < DateTime.Now.Date)
            {
                throw new ReturnDateException(Resources.ReturnDateCantBeInPast);
            }
            // The return date is passed to the library as the expiration of the borrowed license.
            ExpirationDate = returnDate;
            CommunicationType = CommunicationTypes.licenseServer;
            // The address comes from the network server object rather than from the operations
            // server path.
            ActivationServer = server.GetFlexnetServerAddress();
            ActivationId = activationID;
            return Activate();
        }

        public void ReturnNetworkProduct(string activationID, NetworkServer server)
        {
            ActivationId = activationID;
            CommunicationType = CommunicationTypes.licenseServer;
            ActivationServer = server.GetFlexnetServerAddress();
            Return();
        }

        public string GenerateActivationRequest(string activationID)
        {
            // Clearing ProductId and ExpirationDate keeps values from earlier operations out of
            // the generated request.
            ProductId = null;
            ExpirationDate = null;
            ActivationId = activationID;
            return GenerateActivationRequest();
        }

        public string GenerateReturnRequest(string activationID)
        {
            // Same reset as GenerateActivationRequest, so the return request carries only the
            // activation ID.
            ProductId = null;
            ExpirationDate = null;
            ActivationId = activationID;
            return GenerateReturnRequest();
        }

        /// <summary>
        /// Flexnet pooling status callback method implementation.
        /// </summary>
        /// <param name="oldStatus">Old status.</param>
        /// <param name="newStatus">New status.</param>
        /// <returns>Return a boolean value to indicate whether the job should continue to wait or not.</returns>
        private bool StatusCallback(uint oldStatus, uint newStatus)
        {
            // Always returns true, so the library is always told to keep waiting whatever the
            // status change.
            return true;
        }
    }
}
