using System;
using System.Collections.Generic;
using FlexNet;

namespace LicenseManagementUtility.Models
{
    /// <summary>
    /// A licence of a network licence server that can be borrowed to this machine.
    /// </summary>
    public class NetworkProduct : Product
    {
        public NetworkProduct(Product product) : base(product)
        {
        }

        /// <summary>
        /// Reads one entry of a licence server's trusted-storage dump: "Name: value" lines as
        /// ProductLicenseSpecification.ToString() writes them. An enabled, fully trusted entry is
        /// Borrowable, any other NotBorrowable.
        /// </summary>
        public NetworkProduct(string tsDumpEntry)
        {
            var values = new Dictionary<string, string>();
            foreach (string line in tsDumpEntry.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    values[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string Value(string name) => values.TryGetValue(name, out string value) ? value : null;

            ActivationID = Value("EntitlementId");
            FulfillmentID = Value("FulfillmentId");
            ParseProductID(Value("ProductId"));
            IsPermanent = ProductLicenseSpecification.IsPermanent(Value("Expiration"));
            ExpirationDate = IsPermanent ? null : ProductLicenseSpecification.ParseDate(Value("Expiration"));
            Expiration = IsPermanent ? Properties.Resources.Permanent : ExpirationDate?.ToShortDateString();
            IsBroken = Value("TrustFlags") != TrustFlags.fullyTrusted.ToString();
            EnabledInTrustedStorage = !bool.TryParse(Value("Disabled"), out bool disabled) || !disabled;
            State = EnabledInTrustedStorage && !IsBroken ? LicenseState.Borrowable : LicenseState.NotBorrowable;
        }

        /// <summary>When a borrowed licence goes back to its server; MinValue when not borrowed.</summary>
        public DateTime ReturnDate { get; set; }

        public string ServerName { get; set; }
    }
}
