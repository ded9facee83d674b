/*
 * Holds an organization's name, display name, description, email address and Guid in backing
 * fields that both constructors set to empty values, alongside auto-properties for delivery email,
 * country and a flexnet.userorg organization detail object.
 */
using System;
using System.Data.SqlTypes;
using System.ComponentModel;

using log4net;

using flexnet.userorg;

namespace FnoConnection
{
    public class Organization
    {
        #region Members

        // Name
        private string _name;
        private string _displayName;
        /// <summary>
        /// Both constructors also assign "", so Description starts as an empty string rather than
        /// null unless a caller later sets it to null.
        /// </summary>
        private string _description = "";
        private string _emailAddress;
        /// <summary>
        /// Stays Guid.Empty until the Guid setter is called, so comparing against Guid.Empty tells
        /// whether an id was ever assigned.
        /// </summary>
        private Guid _guid;

        #endregion

        #region Properties

        // Delivery email
        public string DeliveryEmail { get; set; }
        /// <summary>
        /// No constructor initializes these auto-properties, so the strings and
        /// FnoOrgDetailDataType read as null and HasCADVentProducts as false until set.
        /// </summary>
        public string DeliveryEmailCC { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public organizationDetailDataType FnoOrgDetailDataType { get; set; }

        public bool HasCADVentProducts { get; set; }

        #endregion
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public Organization()
        {
            _name = "";
            _displayName = "";
            _description = "";
            _emailAddress = "";
            _guid = Guid.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Organization name</param>
        /// <param name="displayName">Display name</param>
        public Organization(string name, string displayName)
        {
            // Name and displayName are stored exactly as passed, null included; only the remaining
            // fields are forced to empty values.
            _name = name;
            _displayName = displayName;
            _description = "";
            _emailAddress = "";
            _guid = Guid.Empty;
        }

        #endregion

        #region Getters / Setters

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            // The accessors pass straight through to the field with no validation, so null or
            // empty names are accepted.
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Email address
        /// </summary>
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; }
        }

        /// <summary>
        /// Entity ID of organization unique id that flexnet uses
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        #endregion
    }
}
