/*
 * Carries the details of one line item as a plain data transfer object that XmlSerializer writes
 * under the root element FnoLineItem. It has only a parameterless constructor and public
 * auto-properties, so each property keeps its type default until a caller sets it.
 */
using System;
using System.Xml.Serialization;

using FnoLineItemData;

namespace FnoLineItemInfoService
{
    /// <summary>
    /// A data transfer object that contains information
    /// about a given line item id.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "FnoLineItem")]
    public class FnoLineItem
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object when
        /// reading XML.
        /// </summary>
        public FnoLineItem() { }

        /// <summary>
        /// A value that specifies if database
        /// contains information about given line
        /// item id.
        /// </summary>
        public bool LineItemExists { get; set; }

        public int VersionNumber { get; set; }

        public string ActivationID { get; set; }

        public bool Deployed { get; set; }

        public string PartNumber { get; set; }

        public string ProductName { get; set; }

        public string ParentId { get; set; }

        /// <summary>
        /// Left unset, this holds TEST, the enum's first member, not UNDEFINED or UNKNOWN.
        /// </summary>
        public ProductState ProductState { get; set;}

        public bool Activatable { get; set; }

        public int NumberOfCopies { get; set; }

        public int RemainingCopies { get; set; }

        public bool Permanent { get; set; }

        public bool HasTerm { get; set; }

        public int DurationInDays { get; set; }

        public string DurationUnit { get; set; }

        public int DurationNumber { get; set; }

        public bool IsExpirationDateSet { get; set; }

        /// <summary>
        /// Unassigned DateTime properties hold DateTime.MinValue, so an unset date cannot be told
        /// apart by its value alone.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        public DateTime StartDate { get; set; }

        public bool HasMaintenance { get; set; }

        public DateTime MaintenanceExpirationDate { get; set; }

        // upgrade product info
        public bool HasUpgrade { get; set; }

        public string UpgradeProductActivationId { get; set; }

        public string UpgradeProductName { get; set; }

        public string UpgradeProductPartNumber { get; set; }

        public bool UpgradeProductIsActivatable { get; set; }

        public string Message{ get; set; }
        
        public bool LicenseDataIsSet { get; set; }

        /// <summary>
        /// These three strings match the properties of ActivationServer but are stored separately,
        /// not as an ActivationServer instance.
        /// </summary>
        public string ActivationServerName { get; set; }
        
        public string ActivationServerUrl { get; set; }

        public string FnoLineItemDataServerUrl { get; set; }
    }
}
