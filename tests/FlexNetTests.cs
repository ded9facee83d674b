/*
 * Runs the licensing helpers where no licence server answers. Activation, return, repair and
 * borrow requests end in typed exceptions, and GetLastError keeps the reason. Trusted storage
 * lists nothing, and Utils.AppendFNODataToProduct turns line-item data into a product state. A
 * text dump of trusted storage is parsed into network products, keeping only usable entries. The
 * tests write to FlexnetUtility.Instance and Settings.Instance instead of fresh objects, so values
 * such as ExpirationDate, FulfillmentId, the server address and the borrow port are set on the
 * shared instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using FlexNet;
using FnoLineItemData;
using FnoLineItemInfoService;
using LicenseManagementUtility.Models;
using LicenseManagementUtility.Utils;
using Xunit;

namespace Tests
{
    public class FlexNetTests
    {
        /// <summary>
        /// This dashed line delimits entries in a trusted-storage dump; the last test shows that a
        /// dump without it raises ConnectionException.
        /// </summary>
        private const string Separator = "--------------------------------------------------------------------";

        /// <summary>
        /// Builds one dump entry as "Key: value" lines. The fulfillment ID is "FR-" plus the
        /// activation ID, so ACT-1 gives FR-ACT-1, which the dump test expects back.
        /// </summary>
        private static string DumpEntry(string activationId, string productId, string expiration, bool disabled)
        {
            return "\nProductId: " + productId + "\nEntitlementId: " + activationId + "\nFulfillmentId: FR-" + activationId +
                   "\nFulfillmentType: servedActivation\nExpiration: " + expiration + "\nTrustFlags: fullyTrusted\nDisabled: " + disabled + "\n";
        }

        /// <summary>
        /// Adds the line item's data to a fresh stand-alone product with activation ID AID-1 and an
        /// empty product list, then returns the state the product ends with. LineItemExists is set
        /// to true first, and the helper asserts that the append reports success.
        /// </summary>
        private static LicenseState StateOfAddedActivationId(FnoLineItem lineItem)
        {
            var product = new StandAloneProduct { ActivationID = "AID-1" };
            lineItem.LineItemExists = true;
            Assert.True(Utils.AppendFNODataToProduct(lineItem, ref product, new List<Product>()));
            return product.State;
        }

        [Fact]
        public void AddedActivationIdTakesTheStateOfTheLineItemThatPart002Gives()
        {
            // A disabled item gives Disabled. An enabled, activatable item with 2 of 2 copies left
            // gives DeployedActivatable. An obsolete item that has an upgrade gives
            // ObsoleteUpgradeable.
            Assert.Equal(LicenseState.Disabled, StateOfAddedActivationId(new FnoLineItem { ProductState = ProductState.DISABLED }));
            Assert.Equal(LicenseState.DeployedActivatable, StateOfAddedActivationId(new FnoLineItem
            {
                ProductState = ProductState.ENABLED, Activatable = true, NumberOfCopies = 2, RemainingCopies = 2
            }));
            Assert.Equal(LicenseState.ObsoleteUpgradeable, StateOfAddedActivationId(new FnoLineItem { ProductState = ProductState.OBSOLETE, HasUpgrade = true }));
        }

        [Fact]
        public void TrustedStorageListsNothingFromTheEmptyStore()
        {
            var standAlone = new ObservableCollection<StandAloneProduct>();
            var network = new ObservableCollection<NetworkProduct>();
            var all = new List<Product>();

            // The assertions hold only if the call adds nothing to any of the three collections.
            FlexnetUtility.Instance.TrustedStorageContents(standAlone, network, all, true);

            Assert.Empty(standAlone);
            Assert.Empty(network);
            Assert.Empty(all);
        }

        [Fact]
        public void ActivationAndReturnAreRefusedAndTheLastErrorSaysWhy()
        {
            FlexnetUtility utility = FlexnetUtility.Instance;

            // The activation ends in SendRequestException, and GetLastError then holds an
            // operationsError whose message names the refused activation request.
            Assert.Throws<SendRequestException>(() => utility.ActivateProduct("ACT-1", "http://localhost:8080"));
            ErrorMessageContainer error = utility.GetLastError();
            Assert.Equal(ActivationErrors.operationsError, error.ActivationError.majorError);
            Assert.Contains("refused the activation request", error.ErrorMessage);

            // With fulfillment ID FR-1 set, the return throws ActivationReturnException naming
            // ACT-1, and the last error becomes the description text of notInTrustedStorage.
            utility.FulfillmentId = "FR-1";
            var returnError = Assert.Throws<ActivationReturnException>(() => utility.ReturnProduct("ACT-1", "http://localhost:8080"));
            Assert.Contains("ACT-1", returnError.Message);
            Assert.Equal(CommonLibrary.GetDescriptionForEnum(ActivationErrors.notInTrustedStorage), utility.GetLastError().ErrorMessage);

            // Even a minimal well-formed XML response is refused, and a repair fails with the same
            // exception type as an activation.
            Assert.Throws<ProcessResponseException>(() => utility.ProcessActivationResponse("<Response/>"));
            Assert.Throws<SendRequestException>(() => utility.Repair("ACT-1", "http://localhost:8080"));
        }

        [Fact]
        public void ActivationRequestHoldsTheActivationId()
        {
            // ExpirationDate is set on the shared instance, yet the request must not carry an
            // ExpirationDate element. The ID with angle brackets must come back unchanged from the
            // parsed XML, so the request has to escape it.
            FlexnetUtility.Instance.ExpirationDate = DateTime.Now;
            string request = FlexnetUtility.Instance.GenerateActivationRequest("ACT-<42>");

            Assert.Equal("ACT-<42>", XDocument.Parse(request).Root.Element("EntitlementId").Value);
            Assert.Null(XDocument.Parse(request).Root.Element("ExpirationDate"));
        }

        [Fact]
        public void BorrowIsRefusedAndAReturnDateInThePastIsNotSent()
        {
            var server = new NetworkServer { ServerName = "localhost", Port = 27000 };

            // Borrowing until now is sent and refused with SendRequestException, while a return
            // date one day back gets ReturnDateException instead.
            Assert.Throws<SendRequestException>(() => FlexnetUtility.Instance.BorrowNetworkProduct("ACT-1", DateTime.Now, server));
            Assert.Throws<ReturnDateException>(() =>
                FlexnetUtility.Instance.BorrowNetworkProduct("ACT-1", DateTime.Now.AddDays(-1), server));
        }

        [Fact]
        public void NetworkLicensesFromAServerThatDoesNotAnswerFail()
        {
            // Port 0 lets the operating system pick a free port; stopping the listener at once
            // leaves that port closed, so nothing answers on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The license server address uses the port@host form, and the borrow port is the
            // closed one.
            Settings.Instance.NetworkLicenseServerAddress = "27000@localhost";
            Settings.Instance.NetworkLicenseBorrowPort = freePort;

            var failures = new List<ConnectionException>();
            // The failure is a plain Exception, and its message must name both the host and the
            // closed port.
            var error = Assert.Throws<Exception>(() => FlexnetUtility.Instance.GetBorrowableLicensesFromLicenseServers(failures));

            Assert.Contains("localhost", error.Message);
            Assert.Contains(freePort.ToString(), error.Message);
        }

        [Fact]
        public void TrustedStorageDumpKeepsOnlyEnabledUnexpiredEntries()
        {
            // The dump holds three entries: ACT-1 enabled and permanent, ACT-2 expired in 2000,
            // and ACT-3 disabled. The trailing separator closes the last entry, and only ACT-1
            // must survive.
            string dump = Separator + DumpEntry("ACT-1", "BelviLix_NLM", "permanent", false)
                          + Separator + DumpEntry("ACT-2", "BelviLix_NLM", "1-jan-2000", false)
                          + Separator + DumpEntry("ACT-3", "BelviLix_NLM", "permanent", true)
                          + Separator;

            List<NetworkProduct> products = FlexnetUtility.Instance.ParseTSDump(dump, "server1");

            // The kept entry becomes a Borrowable network product carrying the server name passed
            // in. In its name, the product ID's _NLM suffix becomes " Network".
            NetworkProduct product = Assert.Single(products);
            Assert.Equal("ACT-1", product.ActivationID);
            Assert.Equal("FR-ACT-1", product.FulfillmentID);
            Assert.Equal("BelviLix Network", product.Name);
            Assert.Equal(LicenseState.Borrowable, product.State);
            Assert.Equal("server1", product.ServerName);
        }

        [Fact]
        public void TrustedStorageDumpWithoutSeparatorIsAConnectionError()
        {
            // Text with no separator line, here an error message, raises ConnectionException
            // carrying the server name.
            var error = Assert.Throws<ConnectionException>(() =>
                FlexnetUtility.Instance.ParseTSDump("ERROR: could not read trusted storage.", "server1"));

            Assert.Equal("server1", error.ServerName);
        }
    }
}
