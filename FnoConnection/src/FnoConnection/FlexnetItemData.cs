using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using log4net;

using FnoLineItemData;


namespace FnoConnection
{
    /// <summary>
    /// Item data from Flexnet connect
    /// </summary>
    public class FlexnetItemData
    {
        #region Properties

        public bool LineItemExists { get; set; }
        public bool? IsTrial { get; set; }
        public bool? HasBetaProduct { get; set; }
        public bool IsMcOne { get; set; }
        public string VersionNumberStr { get; set; }
        public int VersionNumber { get; set; }

        public string CustomerNumber { get; set; }
        public string CustomerName { get; set; }

        // Activation state
        public bool Activatable { get; set; }
        public bool Downloadable { get; set; }
        public string ActivationID { get; set; }

        public bool Deployed { get; set; }

        // Line item state
        public ProductState State { get; set; }
        /// <summary>
        /// One line item can carry several part numbers and product names, so these are lists and
        /// not single values.
        /// </summary>
        public List<string> PartNumbers { get; set; }
        public List<string> ProductNames { get; set; }

        // Expiration
        public bool Permanent { get; set; }
        public bool IsExpirationDateSet { get; set; }
        public bool HasTerm { get; set; }
        public int DurationInDays { get; set; }
        public string DurationUnit { get; set; }
        public int DurationNumber { get; set; }

        public DateTime ExpirationDate { get; set; }
        public DateTime StartDate { get; set; }

        // Maintenance
        public bool HasMaintenance { get; set; } // Only products in Flexnet with Maintenance. Maintenance pack is not set.
        public DateTime MaintenanceExpirationDate { get; set; }

        // Line item message from Flexnet
        public string EntitlementState { get; set; }
        public string ErrorMessage { get; set; }
        public string InfoMessage { get; set; }

        // For now we print only one cache property
        public int NumberOfRemainingCopies { get; set; }
        public int NumberOfCopies { get; set; }

        // Upgrade. If lin item state is SUPERSEDED, new items will be found with following properties:
        public string UpgradeProductActivationId { get; set; }
        public string UpgradeProductName { get; set; }
        public string UpgradeProductPartNumber { get; set; }
        public bool UpgradeProductIsActivatable { get; set; }

        #endregion


        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public FlexnetItemData()
        {
            // Both lists are created empty so AddPartNumber, AddProductName and platform detection
            // can run without null checks.
            PartNumbers = new List<string>();
            ProductNames = new List<string>();

            // Null means trial status has not been decided yet, which differs from an explicit
            // false.
            IsTrial = null;          
            HasBetaProduct = null;
            IsMcOne = false;
        }

        /// <summary>
        /// Constructor
        /// activationId = ActivationId
        /// </summary>
        public FlexnetItemData(string actID)
        {
            // This constructor sets the activation id that the line item query fills the rest of
            // the object against.
            PartNumbers = new List<string>();
            ActivationID = actID;
            ProductNames = new List<string>();

            // ExpirationDate starts at DateTime.MinValue, and duration fields start at zero or
            // empty, so readers can tell when no expiration data was filled in.
            ExpirationDate = DateTime.MinValue;
            DurationNumber = 0;
            DurationInDays = 0;
            DurationUnit = string.Empty;

            IsTrial = null;   // IsTrial is needed in TechDB, and created there if needed
            HasBetaProduct = null; // HasBetaProduct is needed in TechDB, and created there if needed
            IsMcOne = false;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Add partnumber to list
        /// </summary>
        /// <param name="partNumber">Partnumber to add to list</param>
        public void AddPartNumber(string partNumber)
        {
            // Duplicates and null entries are kept as given; platform detection skips null or
            // empty names.
            PartNumbers.Add(partNumber);
        }

        /// <summary>
        /// Add productname partnumber to list
        /// </summary>
        /// <param name="productName">Productname to add to list</param>
        public void AddProductName(string productName)
        {
            ProductNames.Add(productName);
        }

        #endregion
    }
}
