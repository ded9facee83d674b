/*
 * Wraps SOAP calls to an entitlement service and a user/organization service, and turns their
 * replies into fields on a FlexnetItemData or into an Organization. Each query method builds a
 * credential cache for Basic authentication, sets up a generated service proxy, sends one
 * exact-match search for page 1 and logs the outcome. Failures come back as null or false, with
 * text appended to or assigned into an error message. GetLineItemsQuery and
 * GetActivatableItemsQuery both read line item data and write name, version, part number, trial
 * and beta flags, state, expiry or term, and maintenance into the item data passed by ref. Version
 * strings become integers through ConvertVersionToLicenseVersionString and
 * GetLicenseNumberAsInteger, and terms become day counts through ConvertTermToDays.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Web.Services.Protocols;
using flexnet.entitlement;
using flexnet.userorg;
using log4net;
using SimpleQueryType = flexnet.entitlement.SimpleQueryType;
using simpleSearchType = flexnet.entitlement.simpleSearchType;
using StatusType = flexnet.entitlement.StatusType;
using StateType = flexnet.entitlement.StateType;

namespace FnoConnection
{
    /// <summary>
    /// Holds endpoint URLs, credentials and a page size taken from constructor arguments or from
    /// appSettings. No connection is kept open, because each query method creates its own service
    /// proxy per call.
    /// </summary>
    public class FlexnetConnection
    {
        private readonly string userName;
        private readonly string password;
        /// <summary>
        /// Entitlement service URL. Every entitlement query passes it to new Uri, so it must be an
        /// absolute URL; otherwise the Uri constructor throws before any request is sent.
        /// </summary>
        private readonly string serviceEndPoint;
        /// <summary>
        /// Assigned only by CreateCredentials, which only the appSettings constructor calls.
        /// GetActivatableItemsQuery and GetOrganisationByCustomerNumber read this field, while
        /// GetEntitlementLineItem, GetEntitlementChildLineItem and GetLineItemData build their own
        /// credential from userName and password.
        /// </summary>
        private NetworkCredential netCredentials;
        /// <summary>
        /// User/organization service URL. Only the appSettings constructor assigns it, and
        /// GetOrganisationByCustomerNumber turns it into a Uri.
        /// </summary>
        private readonly string userOrgAdminEndPoint;
        /// <summary>
        /// Static, so every instance shares one logger, and each constructor call replaces it for
        /// all existing instances.
        /// </summary>
        private static ILog _logger;
        /// <summary>
        /// Kept as the raw appSettings text and passed unchanged as the batch size of the
        /// organization query.
        /// </summary>
        private readonly string getOrganizationCount;
        /// <summary>
        /// Compared with each channel partner's tierName to pick the organization whose primary key
        /// name becomes CustomerNumber.
        /// </summary>
        private const string CustomerTier = "bo.constants.partnertiernames.endcustomer";

        /// <summary>
        /// Flexnet connection constructor
        /// </summary>
        /// <param name="logger">Initialized logger</param>
        /// <param name="userName">FNO web service user name</param>
        /// <param name="password">FNO web service password</param>
        /// <param name="serviceUrl">FNO service url</param>
        public FlexnetConnection(Type logger, string userName, string password, string serviceUrl)
        {
            _logger = LogManager.GetLogger(logger);
            this.userName = userName;
            this.password = password;
            serviceEndPoint = serviceUrl;
            // In this constructor only the batch size comes from appSettings. userOrgAdminEndPoint
            // and netCredentials stay unassigned, so the organization query and
            // GetActivatableItemsQuery need an instance made by the other constructor.
            getOrganizationCount = System.Configuration.ConfigurationManager.AppSettings["getOrganizationCount"];
        }

        /// <summary>
        /// Flexnet connection constructor. Uses configured service URLs and credentials (app.config)
        /// </summary>
        /// <param name="logger">Initialized logger</param>
        public FlexnetConnection(Type logger)
        {
            _logger = LogManager.GetLogger(logger);
            // Each setting is read once, at construction. A missing key yields null, which shows
            // up later when a method builds a Uri or a credential from it.
            serviceEndPoint = System.Configuration.ConfigurationManager.AppSettings["fnoEntitlementOrderService_ServiceEndPoint"];
            userOrgAdminEndPoint = System.Configuration.ConfigurationManager.AppSettings["UserOrgService"];
            userName = System.Configuration.ConfigurationManager.AppSettings["fnoWSUsername"];
            password = System.Configuration.ConfigurationManager.AppSettings["fnoWSPassword"];
            getOrganizationCount = System.Configuration.ConfigurationManager.AppSettings["getOrganizationCount"];
            // Must run after userName and password are assigned, because it reads both.
            CreateCredentials();
        }

        private void CreateCredentials()
        {
            // Appends a fixed suffix to the configured user name before it goes into the
            // credential. The per-call queries repeat the same concatenation themselves.
            var user = userName + "##FLEXnet";
            netCredentials = new NetworkCredential(user, password);
        }

        /// <summary>
        /// Gets data of line item
        /// </summary>
        /// <param name="fnoItemData">Data of Line item with activation id</param>
        public void GetLineItemsQuery(ref FlexnetItemData fnoItemData)
        {

            // Starts empty so that GetEntitlementLineItem, which appends with +=, leaves only this
            // call's failure text. The method then runs these checks in order: entitlement state,
            // customer, product name, version, part-number flags, product state, copies, start
            // date, expiration and maintenance. Most failed checks are logged and processing
            // continues. It returns early only when the entitlement state is missing or the
            // product name is null.
            var errorMsg = string.Empty;
            var item = GetEntitlementLineItem(fnoItemData.ActivationID, ref errorMsg);

            if (item == null)
            {
                // Appended rather than assigned, so earlier text in ErrorMessage is kept. The
                // checks below assign instead, which replaces whatever message was there.
                fnoItemData.ErrorMessage += errorMsg;
                fnoItemData.LineItemExists = false;
                
                return;
            }
            fnoItemData.LineItemExists = true;

            // Check that the activation ID has been deployed
            if (!item.entitlementStateSpecified)
            {
                // Stops before any product data is read, so State and every product field keep the
                // values they already had.
                errorMsg = "Entitlement state is not specified.";
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                return;
            }
            fnoItemData.EntitlementState = item.entitlementState.ToString();
            // A non-DEPLOYED entitlement does not stop processing. State is set to DISABLED here,
            // but the product-state switch further down assigns State again whenever
            // item.stateSpecified is true.
            if (item.entitlementState != flexnet.entitlement.StateType.DEPLOYED)
            {
                errorMsg = "Entitlement state should be DEPLOYED. State is " + item.entitlementState;
                fnoItemData.ErrorMessage = errorMsg;
                fnoItemData.State = FnoLineItemData.ProductState.DISABLED;
            }

            try
            {
                // Array.Find returns null when no partner has the tier name, and throws when
                // channelPartners is null. In either case the catch below fills both customer
                // fields with N/A. A match writes only CustomerNumber and leaves CustomerName
                // untouched.
                var customerTier = Array.Find(item.channelPartners, cp => cp.tierName == CustomerTier);
                fnoItemData.CustomerNumber = customerTier.organizationUnit.primaryKeys.name;
            }
            catch (Exception)
            {
                fnoItemData.CustomerName = "N/A";
                fnoItemData.CustomerNumber = "N/A";
            }
            // With relative versioned activation id - contains only product name
            if (item.product.primaryKeys.name == null)
            {
                errorMsg = "Product name does not exist. ActivationID exists, but is not valid.";
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("Item product name is null. Activation ID: " + fnoItemData.ActivationID);
                fnoItemData.State = FnoLineItemData.ProductState.DISABLED;
                // Returning here skips version, part number, state, copies, start date, expiration
                // and maintenance, so all of those keep their previous values.
                return;
            }

            //Add name of product to MariProduct. Flag for non-activatable products (assets) is currentItemIsActivatable.
            fnoItemData.AddProductName(item.product.primaryKeys.name);

            // A missing version is logged but does not stop processing. GetLicenseNumberAsInteger
            // turns the null into int.MaxValue, while VersionNumberStr receives the null itself.
            if (item.product.primaryKeys.version == null)
            {
                errorMsg = "Product version number is not specified. Activation ID: " + fnoItemData.ActivationID;
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn(errorMsg);
            }
            fnoItemData.VersionNumberStr = item.product.primaryKeys.version;
            fnoItemData.VersionNumber = GetLicenseNumberAsInteger(item.product.primaryKeys.version);
            var currentPartNumber = string.Empty;
            // A one-element array holding an empty string, so partNumberParts[0] can be read even
            // without a part number. In that case the empty part number sends the trial and beta
            // checks to the product-name tests instead.
            var partNumberParts = new[] { "" };
            if (item.partNumber == null)
            {
                errorMsg = "Product has no part number. ";
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("Item part number is null. Activation ID: " + fnoItemData.ActivationID);
            }
            else
            {
                currentPartNumber = item.partNumber.primaryKeys.partId;
                // Splitting on '-' gives the segments tested below. For example, 'AA-BB-TRL'
                // yields 'AA', 'BB' and 'TRL', and that third segment marks a trial.
                partNumberParts = currentPartNumber.Split('-');
            }

            // Called even when there is no part number, so AddPartNumber then receives an empty
            // string.
            fnoItemData.AddPartNumber(currentPartNumber);

            //Check if product is trial. Case: trial product
            if (string.IsNullOrEmpty(currentPartNumber))
            {
                // ToLower makes the match case-insensitive, so a name such as 'Pro Trial' sets
                // IsTrial. Nothing in this method sets IsTrial back to false.
                if (item.product.primaryKeys.name.ToLower().IndexOf("trial") != -1)
                    fnoItemData.IsTrial = true;
            }
            else
            {
                // Either a 'TR' prefix on the whole part number or a third segment of 'TRL' or
                // 'TRN' marks a trial. For example, 'TRX-A-B' matches through the prefix alone.
                if (currentPartNumber.StartsWith("TR") || "TRL".Equals(partNumberParts[2]) || "TRN".Equals(partNumberParts[2]))
                    fnoItemData.IsTrial = true;
            }

            //Check if product is test version of software product
            if (string.IsNullOrEmpty(currentPartNumber))
            {
                if (item.product.primaryKeys.name.ToLower().IndexOf("beta") != -1)
                    fnoItemData.HasBetaProduct = true;
            }
            else
            {
                // 'BT' must equal the whole first segment, whereas the trial test uses a prefix.
                // So 'BT-X-Y' sets HasBetaProduct, but 'BTX-Y-Z' does so only if its third segment
                // is BTN or BTS.
                if ("BT".Equals(partNumberParts[0]) || "BTN".Equals(partNumberParts[2]) || "BTS".Equals(partNumberParts[2]))
                    fnoItemData.HasBetaProduct = true;
            }

            // Unlike the entitlement check, a missing product state is only logged, and processing
            // goes on to copies, dates and maintenance.
            if (!item.stateSpecified)
            {
                errorMsg = "Product state is not specified.";
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
            }
            else
            {
                // Maps the service state onto the local ProductState enum. DEPLOYED becomes
                // ENABLED, UNSTABLE becomes NEW, UNDEPLOYED becomes DISABLED, and any unlisted
                // value falls to UNDEFINED.
                switch (item.state)
                {
                    case StateType.INACTIVE:
                        fnoItemData.State = FnoLineItemData.ProductState.INACTIVE;
                        break;
                    case StateType.DEPLOYED:
                        fnoItemData.State = FnoLineItemData.ProductState.ENABLED;
                        break;
                    case StateType.ACTIVE:
                        fnoItemData.State = FnoLineItemData.ProductState.ACTIVE;
                        break;
                    case StateType.UNSTABLE:
                        fnoItemData.State = FnoLineItemData.ProductState.NEW;
                        break;
                    case StateType.UNDEPLOYED:
                        fnoItemData.State = FnoLineItemData.ProductState.DISABLED;
                        break;
                    case StateType.AUTHORIZED:
                        fnoItemData.State = FnoLineItemData.ProductState.AUTH;
                        break;
                    case StateType.UNKNOWN:
                        fnoItemData.State = FnoLineItemData.ProductState.UNKNOWN;
                        break;
                    default:
                        fnoItemData.State = FnoLineItemData.ProductState.UNDEFINED;
                        break;
                }
            }

            //numOfCopies value should always be specified. (-1 should not be set as default value but now it is done that way for compatibility re-asons)
            int n;
            // TryParse fails on null or non-numeric text, so -1 means an unreadable count. For
            // example, '5' gives 5 and null gives -1.
            fnoItemData.NumberOfCopies = Int32.TryParse(item.numberOfCopies, out n) ? n : -1;

            int m;
            fnoItemData.NumberOfRemainingCopies = Int32.TryParse(item.numberOfRemainingCopies, out m) ? m : -1;

            // NOTE: Do not set start date if not specified
            if (item.startDateSpecified && item.startDate > DateTime.MinValue)
            {
                // A date equal to DateTime.MinValue is treated as absent, like an unspecified one,
                // and StartDate keeps its prior value in both cases.
                fnoItemData.StartDate = item.startDate;
            }
           // Expiration is worked out before maintenance. Neither step reads what the other
           // writes; both fill fields on the same item data.
           CheckLineItemExpiration(ref fnoItemData, item);
           SetMaintenanceData(ref fnoItemData, item);

        }

        /// <summary>
        /// Finds the latest specified expiration date among the maintenance line items. With no
        /// maintenance items at all, HasMaintenance becomes false. If items exist but none has a
        /// specified date after DateTime.MinValue, neither HasMaintenance nor
        /// MaintenanceExpirationDate is changed. Example: dates D and D+30 give HasMaintenance true
        /// and a date of D+30.
        /// </summary>
        private void SetMaintenanceData(ref FlexnetItemData fnoItemData, entitlementLineItemPropertiesType item)
        {
            if (item.maintenanceLineItems == null || !item.maintenanceLineItems.Any())
            {
                fnoItemData.HasMaintenance = false;
                return;
            }

            // MinValue marks that no date has been found yet; any specified date later than it
            // replaces it.
            var maintenanceExpirationDate = DateTime.MinValue;

            foreach (var maintenance in item.maintenanceLineItems)
            {
                if (maintenance.expirationDateSpecified && maintenance.expirationDate > maintenanceExpirationDate)
                {
                    maintenanceExpirationDate = maintenance.expirationDate;
                }
            }

            if (maintenanceExpirationDate > DateTime.MinValue)
            {
                fnoItemData.HasMaintenance = true;
                fnoItemData.MaintenanceExpirationDate = maintenanceExpirationDate;
            }
        }

        /// <summary>
        /// Checks Line Item expiration
        /// </summary>
        /// <param name="fnoItemData"></param>
        /// <param name="item"></param>
        private void CheckLineItemExpiration(ref FlexnetItemData fnoItemData, entitlementLineItemPropertiesType item)
        {
            //Default value must be set. Cannot set to 'false' only if marked as 'true'
            fnoItemData.Permanent = false;
            // Check whether license is permanent
            if (item.isPermanentSpecified && item.isPermanent)
            {
                // Returns before the date and term checks, so a permanent item's expiration date
                // and term are never read. Permanent was set to false just above, so this branch
                // is the only place it becomes true.
                fnoItemData.Deployed = true;
                fnoItemData.Activatable = true;
                fnoItemData.Permanent = true;
                fnoItemData.HasTerm = false;
                fnoItemData.IsExpirationDateSet = false;
                _logger.Info("ActivationID: '" + fnoItemData.ActivationID + "' validated. Permanent activationID.");
                return;
            }

            if (item.expirationDateSpecified && item.expirationDate > DateTime.MinValue)
            {
                // One day is added before comparing with today's date, so an item whose expiration
                // date is yesterday still validates today. An item that expired two days ago
                // shifts to yesterday, which is earlier than today, and is reported as expired.
                // The stored ExpirationDate keeps the added day.
                fnoItemData.ExpirationDate = item.expirationDate.AddDays(1);
                if (fnoItemData.ExpirationDate >= DateTime.Now.Date)
                {
                    fnoItemData.Deployed = true;
                    fnoItemData.Activatable = true;
                    fnoItemData.IsExpirationDateSet = true;
                    _logger.Info("ActivationID: '" + fnoItemData.ActivationID + "' validated. Expiration date is " + fnoItemData.ExpirationDate.ToShortDateString() + ". ");
                    return;
                }
                // An expired item leaves Deployed and Activatable as they were. Because the term
                // branch is an else, a term is never consulted once a date exists.
                var errorMsg = "Product has expired. Expiration date was " + fnoItemData.ExpirationDate.ToShortDateString() + ". ";
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
            }

            // Can no longer rely on expirationDate property for temporary activation ID. 
            // - A activation id can be marked permanent but still supports term mode (days,weeks...) or have expiration date
            // It is also possible to have free 60 day license without start-date
            else if (item.term != null)
            {
                fnoItemData.Deployed = true;
                fnoItemData.Activatable = true;
                fnoItemData.HasTerm = true;
                fnoItemData.Permanent = false;

                // ConvertTermToDays and Int32.Parse both throw on a null or non-numeric
                // numDuration, and nothing in this method catches that.
                fnoItemData.DurationInDays = ConvertTermToDays(item.term);
                fnoItemData.DurationUnit = item.term.durationUnit.ToString();
                fnoItemData.DurationNumber = Int32.Parse(item.term.numDuration);
                _logger.Info("ActivationID: '" + fnoItemData.ActivationID + "' validated. Term is set.");
            }
            else
            {
                var errorMsg = "Product expiration date is not specified and license is not permanent.";
                if (item.partNumber != null)
                {
                    errorMsg += " Product part number: " + item.partNumber;
                }
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
            }
        }

        /// <summary>
        /// Gets entitlement line item. It can be disabled / InActive / Deployed etc
        /// </summary>
        /// <param name="actId">Activation id</param>
        /// <param name="errorMsg">Function call failure message</param>
        /// <returns>Line item</returns>
        public entitlementLineItemPropertiesType GetEntitlementLineItem(string actId, ref string errorMsg)
        {

            //Try to overwrite network credential object (missing @domain part)
            var user = userName + "##FLEXnet"; // FLEXnet "##" constant
            // Builds a credential from userName and password on every call instead of using the
            // netCredentials field, so this query works with an instance made by either
            // constructor.
            var netCredentials = new NetworkCredential(user, password);
            var wcredentialsCache = new CredentialCache();
            var uri = new Uri(serviceEndPoint);
            // Registers the credential for Basic authentication against this one URI.
            // PreAuthenticate then lets the proxy reuse it on its requests.
            wcredentialsCache.Add(uri, "Basic", netCredentials);


            var testService = new EntitlementOrderService();
            testService.Url = uri.ToString();
            testService.Credentials = wcredentialsCache;
            testService.PreAuthenticate = true;

            // EXACT search means only an activation id equal to actId matches.
            var query = new SimpleQueryType { value = actId, searchType = simpleSearchType.EXACT };

            var request = new searchEntitlementLineItemPropertiesRequestType();
            // Requests the first page of at most 10 line items. Only the first returned item is
            // passed back.
            request.batchSize = "10";
            request.pageNumber = "1";
            var queryParameters = new searchActivatableItemDataType();
            request.queryParams = queryParameters;
            queryParameters.activationId = query;

            // Lists the line item fields the service should fill in. Each bool is paired with its
            // Specified flag, because the XML serializer omits an optional value whose Specified
            // companion is false.
            var entitlementConfig = new entitlementLineItemResponseConfigRequestType();
            entitlementConfig.activationId = true; entitlementConfig.activationIdSpecified = true;
            entitlementConfig.entitlementIdSpecified = true;
            entitlementConfig.entitlementState = true;
            entitlementConfig.entitlementStateSpecified = true;
            entitlementConfig.parentLineItem = true;
            entitlementConfig.parentLineItemSpecified = true;
            entitlementConfig.product = true;
            entitlementConfig.productSpecified = true;
            entitlementConfig.partNumber = true;
            entitlementConfig.partNumberSpecified = true;
            entitlementConfig.expirationDate = true;
            entitlementConfig.expirationDateSpecified = true;
            entitlementConfig.isPermanent = true;
            entitlementConfig.isPermanentSpecified = true;
            entitlementConfig.numberOfCopies = true;
            entitlementConfig.numberOfCopiesSpecified = true;
            entitlementConfig.numberOfRemainingCopies = true;
            entitlementConfig.numberOfRemainingCopiesSpecified = true;
            entitlementConfig.licenseTechnology = true;
            entitlementConfig.licenseTechnologySpecified = true;
            entitlementConfig.licenseModel = true;
            entitlementConfig.licenseModelSpecified = true;
            entitlementConfig.term = true;
            entitlementConfig.termSpecified = true;
            entitlementConfig.state = true;
            entitlementConfig.stateSpecified = true;
            entitlementConfig.maintenance = true;
            entitlementConfig.maintenanceSpecified = true;

            
            request.entitlementLineItemResponseConfig = entitlementConfig;

            searchEntitlementLineItemPropertiesResponseType response;
            try
            {
                // Any exception from the call, such as a connection failure or a SOAP fault, is
                // logged by message only. It becomes a null result with text appended to errorMsg.
                response = testService.getEntitlementLineItemPropertiesQuery(request);
            }
            catch (Exception ex)
            {
                errorMsg += "Search for line items failed. No connection to the license server";
                _logger.Error(ex.Message);
                return null;
            }

            //If no errors in query, iterate results list
            if (response.statusInfo.status == StatusType.SUCCESS)
            {
                // On success, a null array is reported as no line items found; otherwise the first
                // element is returned.
                var items = response.entitlementLineItem;
                // Should have only one item per Activation Id

                if (items == null)
                {
                    errorMsg += "No line items found. \nEntitlement ID may be invalid or entitlement may be in inactive state.";
                    // For debugging
                    _logger.Error("INVALID ACTIVATION ID. ActivationID: '" + actId + "' caused an error:" + errorMsg);
                    return null;
                }
                _logger.Info("Successful query (id exists), activationID: " + actId);
                return items[0];
            }
            //Error message should be returned from the remote service
            errorMsg += "Search for activatable items failed. ";
            // On a non-success status, the service's reason goes only to the log, and the caller
            // sees only the generic text in errorMsg.
            _logger.Error(errorMsg + "Reason for Failure -> " + response.statusInfo.reason);
            return null;
        }

        /// <summary>
        /// Gets entitlement child line item that can be used to get maintenance expiration date. 
        /// </summary>
        /// <param name="actId">Activation id</param>
        /// <param name="errorMsg">Function call failure message</param>
        /// <returns>Line item</returns>
        public entitlementLineItemPropertiesType GetEntitlementChildLineItem(string actId, ref string errorMsg)
        {

            //Try to overwrite network credential object (missing @domain part)
            var user = userName + "##FLEXnet"; // FLEXnet "##" constant
            // Sends the same request as GetEntitlementLineItem, except for the search field and
            // one extra response flag, so a change to one usually needs mirroring in the other.
            var netCredentials = new NetworkCredential(user, password);
            var wcredentialsCache = new CredentialCache();
            var uri = new Uri(serviceEndPoint);
            wcredentialsCache.Add(uri, "Basic", netCredentials);


            var testService = new EntitlementOrderService();
            testService.Url = uri.ToString();
            testService.Credentials = wcredentialsCache;
            testService.PreAuthenticate = true;

            var query = new SimpleQueryType { value = actId, searchType = simpleSearchType.EXACT };

            var request = new searchEntitlementLineItemPropertiesRequestType();
            request.batchSize = "10";
            request.pageNumber = "1";
            var queryParameters = new searchActivatableItemDataType();
            request.queryParams = queryParameters;
            // Here actId is matched against the parent line item id, so the results are line items
            // whose parent has this id.
            queryParameters.lineItemParentLineItemId = query;

            var entitlementConfig = new entitlementLineItemResponseConfigRequestType();
            entitlementConfig.activationId = true; entitlementConfig.activationIdSpecified = true;
            entitlementConfig.entitlementIdSpecified = true;
            entitlementConfig.entitlementState = true;
            entitlementConfig.entitlementStateSpecified = true;
            entitlementConfig.parentLineItem = true;
            entitlementConfig.parentLineItemSpecified = true;
            entitlementConfig.product = true;
            entitlementConfig.productSpecified = true;
            entitlementConfig.partNumber = true;
            entitlementConfig.partNumberSpecified = true;
            entitlementConfig.expirationDate = true;
            entitlementConfig.expirationDateSpecified = true;
            entitlementConfig.isPermanent = true;
            entitlementConfig.isPermanentSpecified = true;
            entitlementConfig.numberOfCopies = true;
            entitlementConfig.numberOfCopiesSpecified = true;
            entitlementConfig.numberOfRemainingCopies = true;
            entitlementConfig.numberOfRemainingCopiesSpecified = true;
            entitlementConfig.licenseTechnology = true;
            entitlementConfig.licenseTechnologySpecified = true;
            entitlementConfig.licenseModel = true;
            entitlementConfig.licenseModelSpecified = true;
            entitlementConfig.term = true;
            entitlementConfig.termSpecified = true;
            entitlementConfig.state = true;
            entitlementConfig.stateSpecified = true;
            entitlementConfig.maintenance = true;
            entitlementConfig.maintenanceSpecified = true;
            entitlementConfig.soldTo = true;


            request.entitlementLineItemResponseConfig = entitlementConfig;

            searchEntitlementLineItemPropertiesResponseType response;
            try
            {
                response = testService.getEntitlementLineItemPropertiesQuery(request);
            }
            catch (Exception ex)
            {
                errorMsg += "Search for line items failed. No connection to the license server";
                _logger.Error(ex.Message);
                return null;
            }

            //If no errors in query, iterate results list
            if (response.statusInfo.status == StatusType.SUCCESS)
            {
                var items = response.entitlementLineItem;
                // Should have only one item per Activation Id

                if (items == null)
                {
                    errorMsg += "No line items found. \nEntitlement ID may be invalid or entitlement may be in inactive state.";
                    // For debugging
                    _logger.Error("INVALID ACTIVATION ID. ActivationID: '" + actId + "' caused an error:" + errorMsg);
                    return null;
                }
                _logger.Info("Successful query (id exists), activationID: " + actId);
                // Only items[0] is returned, so when there are several children, which one comes
                // back depends on the order the service returns them in.
                return items[0];
            }
            //Error message should be returned from the remote service
            errorMsg += "Search for activatable items failed. ";
            _logger.Error(errorMsg + "Reason for Failure -> " + response.statusInfo.reason);
            return null;
        }

        /// <summary>
        /// Converts Term of a Product to Expiration Date
        /// </summary>
        /// <param name="dur">Duration field of a product</param>
        /// <returns>Duration converted to Expiration Date value</returns>
        public int ConvertTermToDays(DurationType dur)
        {
            // Int32.Parse throws on null or non-numeric text, and neither GetLineItemsQuery nor
            // GetActivatableItemsQuery catches that around their calls.
            int num = Int32.Parse(dur.numDuration);
            int returnVal = 0;
            // Switches on the enum's name as text, so each label must match a member name exactly;
            // any other unit leaves the result at 0. Months count as 30 days and years as 365
            // whatever the calendar says, so 3 WEEKS gives 21, 2 MONTHS gives 60 and 1 YEARS gives
            // 365.
            switch (dur.durationUnit.ToString())
            {
                case "DAYS":
                    returnVal = num;
                    break;
                case "WEEKS":
                    returnVal = 7 * num;
                    break;
                case "MONTHS":
                    returnVal = 30 * num;
                    break;
                case "YEARS":
                    returnVal = 365 * num;
                    break;
            }

            return returnVal;
        }
        #region Organization information
        /// <summary>
        /// Gets organisation by given name
        /// </summary>
        /// <param name="customerNumber">Customer no</param>
        /// <returns>Organizations extracted from flexnet</returns>
        public Organization GetOrganisationByCustomerNumber(string customerNumber)
        {
            // Uses the netCredentials field and userOrgAdminEndPoint, both of which only the
            // appSettings constructor assigns, so this method needs an instance built that way.
            var wcredentialsCache = new CredentialCache();
            wcredentialsCache.Add(new Uri(userOrgAdminEndPoint), "Basic", netCredentials);

            var service = new UserOrgHierarchyService();
            service.Credentials = wcredentialsCache;
            service.Url = userOrgAdminEndPoint;
            service.PreAuthenticate = true;

            var request = new getOrganizationsQueryRequestType();
            // The page size is the raw appSettings text, and only page 1 is requested. Of that
            // page, only the first organization is used.
            request.batchSize = getOrganizationCount;
            request.pageNumber = "1";

            var organizationqueryparams = new organizationQueryParametersType();

            //Only exact matches are now allowed
            var query = new flexnet.userorg.SimpleQueryType { value = customerNumber, searchType = flexnet.userorg.simpleSearchType.EXACT };

            // The customer number is searched as an exact organization name.
            organizationqueryparams.orgName = query;
            // Setting this to false means the search is not limited to top-level organizations.
            organizationqueryparams.onlyRootOrgs = false;

            request.queryParams = organizationqueryparams;

            getOrganizationsQueryResponseType response = null;

            try
            {
                response = service.getOrganizationsQuery(request);
            }
            catch (Exception ex)
            {
                _logger.Error("QueryOrganisationByName failed: " + ex.Message);
                return null;
            }

            // Builds a result only when the status is SUCCESS, data is present and the first entry
            // has a display name. CountryCode falls back to an empty string when that entry has no
            // address.
            if (response.statusInfo.status == flexnet.userorg.StatusType.SUCCESS && response.responseData != null && response.responseData[0].displayName != null)
            {
                return new Organization
                {
                    DisplayName = response.responseData[0].displayName,
                    Name = customerNumber,
                    CountryCode = response.responseData[0].address != null ? response.responseData[0].address.country : ""
                };
            }
            // Every outcome that is not an exception and does not build a result ends here; it is
            // logged at Info and null is returned.
            _logger.Info(string.Format("QueryOrganisationByName did not find organisation named {0} from flexnet. Reason: {1}", customerNumber, response.statusInfo.reason));
            return null;
        }
        #endregion

        /// <summary>
        /// Request whether an activation id is valid. If id is valid, returns activation id status 
        /// information. Updates fnoItemData fields.
        /// RETURNS: FALSE IF NO ID WAS FOUND or if PRODUCT IS EXPIRED.
        /// </summary>
        /// <param name="fnoItemData">Items activation id</param>
        /// <returns></returns>
        public bool GetActivatableItemsQuery(ref FlexnetItemData fnoItemData)
        {
            // Unlike GetLineItemsQuery, most failed checks return false at once. The flow is:
            // search activatable items, check the entitlement state, read the customer, then for
            // each item check name, version, part-number flags and product state. It then fetches
            // the line item again for maintenance and returns true on the first item that is
            // permanent, unexpired or has a term.
            var errorMsg = "";
            var wcredentialsCache = new CredentialCache();
            var uri = new Uri(serviceEndPoint);
            // Uses the netCredentials field, so the instance must come from the appSettings
            // constructor.
            wcredentialsCache.Add(uri, "Basic", netCredentials);
            var getActivatableItemsService = new EntitlementOrderService();
            getActivatableItemsService.Url = serviceEndPoint;
            getActivatableItemsService.Credentials = wcredentialsCache;
            getActivatableItemsService.PreAuthenticate = true;

            var query = new SimpleQueryType { value = fnoItemData.ActivationID, searchType = simpleSearchType.EXACT };

            var request = new searchActivatableItemRequestType();
            // Requests up to 50 activatable items, and the loop below may walk all of them.
            request.batchSize = "50";
            request.pageNumber = "1";
            var queryParameters = new searchActivatableItemDataType();
            request.activatableItemSearchCriteria = queryParameters;
            queryParameters.activationId = query;

            searchActivatableItemResponseType response;
            activatableItemDetailType[] items;

            try
            {
                response = getActivatableItemsService.getActivatableItemsQuery(request);
            }
            catch (Exception ex)
            {
                errorMsg += "No connection to the license server";
                _logger.Warn(ex.Message);
                fnoItemData.ErrorMessage = errorMsg;
                return false;
            }

            //If no errors in query, iterate results list
            if (response.statusInfo.status == StatusType.SUCCESS)
            {
                items = response.activatableItem;
                // Should have only one item per Activation Id (or more products per activation id)
                if (items == null || items.Length == 0)
                {
                    errorMsg += "No activatable items found. \nActivation ID may be invalid or entitlement may be in inactive state.";
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn("INVALID ACTIVATION ID. ActivationID: '" + fnoItemData.ActivationID + "' caused an error:" + errorMsg + response.statusInfo.reason);
                    return false;
                }
                _logger.Info("Successful query (id exists), activationID: " + fnoItemData.ActivationID);
            }
            else
            {
                errorMsg += "Search for activatable items failed. ";
                // A non-success status is always reported to the caller as an authentication
                // error; the service's actual reason goes only to the log.
                fnoItemData.ErrorMessage = errorMsg + "Authentication error.";
                _logger.Warn(errorMsg + "Reason for Failure -> " + response.statusInfo.reason);
                return false;
            }

            //Check that the activation ID has been deployed
            if (!items[0].entitlementStateSpecified)
            {
                errorMsg = "Entitlement state is not specified.";
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                return false;
            }

            fnoItemData.EntitlementState = items[0].entitlementState.ToString();
            // Entitlement state and customer are read from items[0] only. The loop does not check
            // them again for later items.
            if (items[0].entitlementState != flexnet.entitlement.StateType.DEPLOYED)
            {
                errorMsg = "Entitlement state should be DEPLOYED. State is " + items[0].entitlementState;
                fnoItemData.ErrorMessage = errorMsg;
                _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                return false;
            }

            try
            {
                // Same customer lookup as in GetLineItemsQuery. A missing match or a missing
                // partner list ends with N/A in both customer fields.
                var customerTier = Array.Find(items[0].channelPartners, cp => cp.tierName == CustomerTier);
                fnoItemData.CustomerNumber = customerTier.organizationUnit.primaryKeys.name;
            }
            catch (Exception)
            {
                fnoItemData.CustomerName = "N/A";
                fnoItemData.CustomerNumber = "N/A";
            }

            // Walks the returned items. An item lets the loop continue only if it has an
            // expiration date that has passed, or has neither a date nor a term; every other
            // outcome returns.
            foreach (var item in items)
            {
                entitlementLineItemDataType itemData = item.activatableItemData;
                //With relative versioned activation id - contains only product name
                if (itemData.product.primaryKeys.name == null)
                {
                    errorMsg = "Product name does not exist. ActivationID exists, but is not valid.";
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn("Item product name is null. Activation ID: " + fnoItemData.ActivationID);
                    return false;
                }

                //Add name of product to MariProduct. Flag for non-activatable products (assets) is currentItemIsActivatable.
                fnoItemData.AddProductName(itemData.product.primaryKeys.name);

                if (itemData.product.primaryKeys.version == null)
                {
                    errorMsg = "Product version number is not specified. Activation ID: " + fnoItemData.ActivationID;
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn(errorMsg);
                    // Here a missing version ends the query with false, whereas GetLineItemsQuery
                    // only logs it.
                    return false;
                }
                fnoItemData.VersionNumberStr = itemData.product.primaryKeys.version;
                fnoItemData.VersionNumber = GetLicenseNumberAsInteger(itemData.product.primaryKeys.version);
                var currentPartNumber = "";
                var partNumberParts = new[] { "" };
                if (itemData.partNumber == null)
                {
                    errorMsg = "Product has no part number. ";
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn("Item part number is null. Activation ID: " + fnoItemData.ActivationID);
                }
                else
                {
                    currentPartNumber = itemData.partNumber.primaryKeys.partId;
                    partNumberParts = currentPartNumber.Split('-');
                }

                fnoItemData.AddPartNumber(currentPartNumber);

                //Check if product is trial. Case: trial product
                if (string.IsNullOrEmpty(currentPartNumber))
                {
                    if (itemData.product.primaryKeys.name.ToLower().IndexOf("trial") != -1)
                        fnoItemData.IsTrial = true;
                }
                else
                {
                    if (currentPartNumber.StartsWith("TR") || "TRL".Equals(partNumberParts[2]) || "TRN".Equals(partNumberParts[2]))
                        fnoItemData.IsTrial = true;
                }

                //Check if product is test version of software product
                if (string.IsNullOrEmpty(currentPartNumber))
                {
                    if (itemData.product.primaryKeys.name.ToLower().IndexOf("beta") != -1)
                        fnoItemData.HasBetaProduct = true;
                }
                else
                {
                    if ("BT".Equals(partNumberParts[0]) || "BTN".Equals(partNumberParts[2]) || "BTS".Equals(partNumberParts[2]))
                        fnoItemData.HasBetaProduct = true;
                }

                //Check if product is "one" product
                if (!string.IsNullOrEmpty(currentPartNumber))
                {
                    // Assigned true or false on every item that has a part number, so the last
                    // such item decides; an empty part number leaves IsMcOne unchanged. For
                    // example, 'ONE-AB-CD' gives true and 'AB-ONE-CD' gives false.
                    fnoItemData.IsMcOne = "ONE".Equals(partNumberParts[0]);
                }

                // Check that the product has been deployed
                if (!itemData.stateSpecified)
                {
                    errorMsg = "Product state is not specified.";
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                    return false;
                }
                // Here the product state must be DEPLOYED, whereas GetLineItemsQuery maps every
                // state without failing.
                if (itemData.state != flexnet.entitlement.StateType.DEPLOYED)
                {
                    errorMsg = "Product state should be DEPLOYED. State is " + itemData.state;
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                    return false;
                }

                var licenseResponse = string.Empty;
                // A second query with the same activation id supplies the maintenance line items
                // that SetMaintenanceData reads. It runs on each loop iteration that gets this
                // far, and its failure ends the whole query.
                var licenseItem = GetEntitlementLineItem(fnoItemData.ActivationID, ref licenseResponse);

                if (licenseItem == null)
                {
                    fnoItemData.ErrorMessage = licenseResponse;
                    _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + licenseResponse);
                    return false;
                }
                
                SetMaintenanceData(ref fnoItemData, licenseItem);
                //  CHECK THAT THE LINE ITEM IS AVAILABLE

                // is product isPermanent ?
                if (itemData.isPermanentSpecified && itemData.isPermanent)
                {
                    fnoItemData.Deployed = true;
                    fnoItemData.Activatable = true;
                    fnoItemData.Permanent = true;
                    fnoItemData.HasTerm = false;
                    fnoItemData.IsExpirationDateSet = false;
                    _logger.Info("ActivationID: '" + fnoItemData.ActivationID + "' validated. Permanent activationId.");
                    return true;
                }
                // Cleared because fnoItemData may still carry Permanent set to true from an
                // earlier call.
                fnoItemData.Permanent = false;

                // Does product have an expiration date ?
                if (itemData.expirationDateSpecified)
                {
                    fnoItemData.ExpirationDate = itemData.expirationDate;
                    // Compared against the current time with no day added, unlike
                    // CheckLineItemExpiration. An expiration at midnight today is already expired
                    // for any later time today.
                    if (itemData.expirationDate > DateTime.Now)
                    {
                        fnoItemData.Deployed = true;
                        fnoItemData.Activatable = true;
                        fnoItemData.IsExpirationDateSet = true;
                        _logger.Info("ActivationID: '" + fnoItemData.ActivationID + "' validated. Expiration date is " + itemData.expirationDate.ToShortDateString() + ". ");
                        return true;
                    }
                    // An expired item does not return. The loop moves on to the next activatable
                    // item, and false results if no item validates.
                    errorMsg = "Product has expired. Expiration date was " + itemData.expirationDate.ToShortDateString() + ". ";
                    fnoItemData.ErrorMessage = errorMsg;
                    _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                }
                else
                    // Does product have a term ?
                    if (itemData.term != null)
                    {
                        fnoItemData.Deployed = true;
                        fnoItemData.Activatable = true;
                        fnoItemData.HasTerm = true;
                        // DurationInDays comes from ConvertTermToDays, while DurationNumber is the
                        // raw count; for example, a term of 3 WEEKS gives 21 and 3.
                        fnoItemData.DurationInDays = ConvertTermToDays(itemData.term);
                        fnoItemData.DurationUnit = itemData.term.durationUnit.ToString();
                        fnoItemData.DurationNumber = Int32.Parse(itemData.term.numDuration);
                        _logger.Info("ActivationID: '" + fnoItemData.ActivationID + "' validated. Term is set.");
                        return true;
                    }
                    else
                    {
                        errorMsg = "Product expiration date is not specified and license is not permanent.";
                        if (itemData.partNumber != null)
                        {
                            errorMsg += " Product part number: " + itemData.partNumber;
                        }
                        fnoItemData.ErrorMessage = errorMsg;
                        _logger.Warn("ActivationID: '" + fnoItemData.ActivationID + "' " + errorMsg);
                    }
            } // for loop

            // Reached when the items run out without one that is permanent, unexpired or
            // term-based. ErrorMessage then holds the failure text of the last item examined.
            return false;
        }

        /// <summary>
        /// Runs the same activatable item search as GetActivatableItemsQuery, limited to 5 results,
        /// and returns the raw array without any state, date or customer checks. Null, together
        /// with text appended to errorMsg, signals failure, and an empty result counts as a failure
        /// too.
        /// </summary>
        public flexnet.entitlement.activatableItemDetailType[] GetLineItemData(string activationID, ref string errorMsg)
        {

            //Try to overwrite network credential object (missing @domain part)
            var user = userName + "##FLEXnet"; // FLEXnet "##" constant
            // Builds its own credential, like GetEntitlementLineItem, so it does not depend on
            // which constructor made the instance.
            var netCredentials = new NetworkCredential(user, password);
            var wcredentialsCache = new CredentialCache();
            var uri = new Uri(serviceEndPoint);
            wcredentialsCache.Add(uri, "Basic", netCredentials);


            var testService = new EntitlementOrderService();
            testService.Url = uri.ToString();
            testService.Url = serviceEndPoint;
            testService.Credentials = wcredentialsCache;
            testService.PreAuthenticate = true;

            var query = new SimpleQueryType();
            query.value = activationID;
            query.searchType = simpleSearchType.EXACT;

            var request = new searchActivatableItemRequestType();
            request.batchSize = "5";
            request.pageNumber = "1";
            var queryParameters = new searchActivatableItemDataType();
            request.activatableItemSearchCriteria = queryParameters;
            queryParameters.activationId = query;

            searchActivatableItemResponseType response;
            activatableItemDetailType[] items;

            try
            {
                response = testService.getActivatableItemsQuery(request);
            }
            catch (Exception ex)
            {
                errorMsg += "Search for activatable items failed. No connection to the license server";
                _logger.Warn(errorMsg + ". " + ex.Message);
                return null;
            }

            //If no errors in query, iterate results list
            if (response.statusInfo.status == StatusType.SUCCESS)
            {
                items = response.activatableItem;

                // Should have only one item per Activation Id (or more products per activation id)
                if (items == null || items.Length == 0)
                {
                    errorMsg += "No activatable items found. \nActivation ID may be invalid or entitlement may be in inactive state.";
                    _logger.Warn("INVALID ACTIVATION ID. ActivationID: '" + activationID + "' caused an error:" + errorMsg + response.statusInfo.reason);
                    return null;
                }
                _logger.Info("Successful query (id exists), activationID: " + activationID);
            }
            else
            {
                // Any non-success status is described to the caller as an authentication error;
                // the service's reason goes only to the log.
                errorMsg += "Authentication error. Search for activatable items failed. ";
                _logger.Warn(errorMsg + "Reason for Failure -> " + response.statusInfo.reason);
                return null;
            }

            return items;

        }

        /// <summary>
        /// Any parse failure, including the empty string returned for null or wrong-length input,
        /// maps to int.MaxValue. Example: 'AB12C34' becomes '1234' and returns 1234, while a
        /// six-character version returns int.MaxValue.
        /// </summary>
        public static int GetLicenseNumberAsInteger(string versionIn)
        {
            try
            {
                return int.Parse(ConvertVersionToLicenseVersionString(versionIn));
            }
            catch (Exception)
            {
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Accepts only a seven-character string and joins the two characters at positions 2 and 3
        /// with the two at positions 5 and 6, so 'AB12C34' becomes '1234'. Null, empty or any other
        /// length gives an empty string. The characters are not checked to be digits.
        /// </summary>
        public static string ConvertVersionToLicenseVersionString(string versionIn)
        {
            if (String.IsNullOrEmpty(versionIn))
                return "";
            if (versionIn.Length != 7)
                return "";
            return versionIn.Substring(2, 2) + versionIn.Substring(5, 2);
        }
    }
}
