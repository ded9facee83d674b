using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Linq;
using FnoLineItemData;
using flexnet.entitlement;
using log4net;
using LicenseCheckUtils;

namespace FnoConnection
{
    /// <summary>
    /// Managine communications with FNO this class is controlling FlexnetConnection
    /// </summary>
    public class FlexnetManager
    {
        #region Members

        // Logger
        static private ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private FlexnetConnection _flexnet = null;

        #endregion


        #region Constructor

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="logger">Logger from creator</param>
        /// <param name="userName">Fno user name</param>
        /// <param name="password">Fno password</param>
        /// <param name="serviceUrl">Service Url</param>
        public FlexnetManager(Type logger, string userName,
                              string password, string serviceUrl)
        {
            _logger = LogManager.GetLogger(logger);

            _flexnet = new FlexnetConnection(logger, userName, password,
                                             serviceUrl);

        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Validate activation Id:
        /// - Check that activationId itself does lineitem exist
        /// - Check that has child items 
        /// </summary>
        public FlexnetItemData ValidateActivationId(string activationID, bool getAccountData)
        {
            // Whitespace is trimmed before lookup; a null activationID throws here.
            string _activationID = activationID.Trim();
            FlexnetItemData item = new FlexnetItemData(_activationID);
            // The query fills the item in place through the ref argument.
            _flexnet.GetLineItemsQuery(ref item);

            // Superseded started
            // Check has child item and update to
            string upgradeTo = string.Empty;
            if (item != null && item.State == ProductState.SUPERSEDED)
            {
                entitlementLineItemPropertiesType upgradeLi = null;

                // While upgrade product is SUPERSEDED
                do
                {
                    // Each pass moves one level down the upgrade chain, using the child found last
                    // as the next parent, until a FULFILLED item is reached or no child exists.
                    upgradeLi = _flexnet.GetEntitlementChildLineItem(_activationID, ref upgradeTo);
                    if (upgradeLi != null)
                    {
                        _activationID = upgradeLi.activationId.primaryKeys.activationId;
                    }
                } while (upgradeLi != null && upgradeLi.state != StateType.FULFILLED);

                // A null upgradeLi means the chain ended with no FULFILLED child, so the upgrade
                // fields stay unset.
                if (upgradeLi != null)
                {
                    if (upgradeLi.state == StateType.FULFILLED &&
                        item.State == ProductState.SUPERSEDED)
                    {
                        item.UpgradeProductActivationId = upgradeLi.activationId.primaryKeys.activationId;
                        item.UpgradeProductName = upgradeLi.product.primaryKeys.name;
                        item.UpgradeProductPartNumber = upgradeLi.partNumber.primaryKeys.partId;
                        // The upgrade counts as activatable if it is permanent, has a term, or has
                        // an expiration date that is already past DateTime.Now.
                        item.UpgradeProductIsActivatable = 
                            upgradeLi.isPermanent == true ||
                            (upgradeLi.expirationDateSpecified == true && upgradeLi.expirationDate < DateTime.Now) || 
                            (upgradeLi.term != null);
                    }
                    else
                    {
                        _logger.Error(String.Format("Parent line item {0} is {1} but child line item {2} is {3}", item.ActivationID, item.State.ToString(), upgradeLi.activationId, upgradeLi.state.ToString()));
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Checks that the activation id exists in the activatable items table.
        /// The connection is closed after the check.
        /// </summary>
        /// <param name="activationID">Activation id to look for</param>
        /// <param name="dbConn">Open database connection</param>
        /// <returns>True if the activation id was found</returns>
        public static bool CheckLicense(string activationID, SqlConnection dbConn)
        {
            string commandString = "SELECT OPS_ACTIVATABLE_ITEM.ACTIVATION_ID " +
                                   "FROM [OPS_ACTIVATABLE_ITEM] " +
                                   " WHERE (OPS_ACTIVATABLE_ITEM.ACTIVATION_ID = @activationId)";
            try
            {
                SqlCommand sqlComm = new SqlCommand(commandString, dbConn);
                // A null id is sent as an empty string so the parameter always has a value.
                sqlComm.Parameters.AddWithValue("@activationId", activationID ?? string.Empty);
                // ExecuteScalar returns null only when no row matches; a DBNull result counts as
                // found.
                if (sqlComm.ExecuteScalar() == null)
                {
                    return false;
                }
            }
            catch (SqlException sqlExep)
            {
                // SQL errors are wrapped so callers see the method name, and the SqlException is
                // kept as the inner exception.
                throw new Exception("CheckLicense: failed: ", sqlExep);
            }
            finally
            {
                // The caller's connection is closed on every path, including success, no match and
                // failure, so it cannot be reused without reopening.
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }

            return true;
        }


        /// <summary>
        /// This method gets platform from productname, and sets customers platferm to flexnet item, 
        /// error message to flexnet item if executin failed
        /// </summary>
        /// <param name="fnoItemData">Flexnet item</param>
        /// <returns></returns>
        /// 
        public static Platform SetCustomerPlatformByProductName(FlexnetItemData fnoItemData)
        {
            Platform platform = GetPlatformFromProductName(fnoItemData.ProductNames);
            if (platform == Platform.UNDEFINED)
            {
                _logger.Warn("Product has not platform (activationID: " + fnoItemData.ActivationID);
                // The message is appended, so any earlier ErrorMessage text is kept.
                fnoItemData.ErrorMessage += "Product platform is not specified.";
                return platform;
            }
            else
            {
                _logger.Info(String.Format("Product is {0} (activationID: {1}", platform.GetDescription(), fnoItemData.ActivationID));
                return platform;
            }
        }

        /// <summary>
        /// Gets platform specified for all products inluded in subscription
        /// </summary>
        /// <param name="productNames">List of productnames</param>
        /// <returns></returns>
        public static Platform GetPlatformFromProductName(List<string> productNames)
        {
            // A name can set more than one flag; flags are combined only after all names have been
            // seen.
            bool revit = false;
            bool acad = false;
            bool suite = false;
            Platform platform = Platform.UNDEFINED;

            // A null list throws here.
            foreach (var pn in productNames)
            {
                if (String.IsNullOrEmpty(pn) == false)
                {
                    if (pn.IndexOf("for Revit", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        revit = true;
                    }

                    if (pn.IndexOf("for AutoCAD", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        acad = true;
                    }

                    if (pn.IndexOf("Suite", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        suite = true;
                    }

                    // We have riuska on list
                    if (pn.IndexOf("Riuska", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Riuska names count as AutoCAD products.
                        acad = true;
                    }
                }
            }

            // An explicit Suite name, or a mix of Revit and AutoCAD products, gives SUITE. For
            // example, "X for Revit" plus "Y for AutoCAD" gives SUITE, while "X for Revit" alone
            // gives REVIT.
            if (suite == true || (acad == true && revit == true))
            {
                platform = Platform.SUITE;
            }
            else if (revit == true)
            {
                platform = Platform.REVIT;
            }
            else if (acad == true)
            {
                platform = Platform.ACAD;
            }
            else
            {
                // An empty list, or one with no recognised names, gives UNDEFINED.
                return Platform.UNDEFINED;
            }
            return platform;
        }
        #endregion
    }
}
