using System;
using System.Linq;
using FlexNet;
using LicenseManagementUtility.Utils;

namespace LicenseManagementUtility.Models
{
    /// <summary>
    /// A licence as the utility lists it: what trusted storage or a server tells of one
    /// activation ID, and the messages of the last operation on it.
    /// </summary>
    public class Product
    {
        public Product()
        {
        }

        /// <summary>Copies every value of another product.</summary>
        public Product(Product product)
        {
            ActivationID = product.ActivationID;
            FulfillmentID = product.FulfillmentID;
            Name = product.Name;
            State = product.State;
            IsPermanent = product.IsPermanent;
            Expiration = product.Expiration;
            ExpirationDate = product.ExpirationDate;
            IsBroken = product.IsBroken;
            EnabledInTrustedStorage = product.EnabledInTrustedStorage;
            Message = product.Message;
            DetailedMessage = product.DetailedMessage;
        }

        public string ActivationID { get; set; }

        public string FulfillmentID { get; set; }

        public string Name { get; set; }

        public LicenseState State { get; set; }

        public bool IsPermanent { get; set; }

        /// <summary>Expiry as shown: a date, or the text for a permanent licence.</summary>
        public string Expiration { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public bool IsBroken { get; set; }

        public bool EnabledInTrustedStorage { get; set; }

        public string Message { get; set; }

        public string DetailedMessage { get; set; }

        /// <summary>The message and the detailed message, one a line.</summary>
        public string Messages => string.Join(Environment.NewLine, new[] { Message, DetailedMessage }.Where(m => !string.IsNullOrEmpty(m)));

        /// <summary>
        /// Names the product from its product ID: the parts between underscores, with a
        /// licensing-method key (SLM, NLM) written as its description, e.g. BelviLix_SLM gives
        /// "BelviLix Stand Alone".
        /// </summary>
        public void ParseProductID(string productId)
        {
            Name = string.Join(" ", (productId ?? string.Empty).Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => Enum.GetNames(typeof(LicensingMethod)).Contains(part)
                    ? CommonLibrary.GetDescriptionForEnum((LicensingMethod)Enum.Parse(typeof(LicensingMethod), part))
                    : part));
        }
    }
}
