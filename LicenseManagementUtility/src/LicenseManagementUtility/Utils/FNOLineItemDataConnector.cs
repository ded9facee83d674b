using System;
using System.Net;
using System.Xml.Serialization;
using FnoLineItemInfoService;
using LicenseManagementUtility.LMULog;
using LicenseManagementUtility.Models;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Asks the line-item information service of a product's activation server for what it knows
    /// of the product's activation ID; the answer is an FnoLineItem in XML.
    /// </summary>
    public class FNOLineItemDataConnector
    {
        private const int TimeoutMilliseconds = 10000;

        /// <summary>
        /// The line item, or null when the service cannot be asked; the product's Message then
        /// says why.
        /// </summary>
        public FnoLineItem GetProductData(ref StandAloneProduct product)
        {
            string url = product.ActivationServer?.FnoLineItemDataServerUrl;
            if (string.IsNullOrEmpty(url))
            {
                url = Settings.Instance.GetActivationServer(product.ActivationID).FnoLineItemDataServerUrl;
            }
            try
            {
                var request = WebRequest.Create(url + "?activationId=" + Uri.EscapeDataString(product.ActivationID ?? string.Empty));
                request.Timeout = TimeoutMilliseconds;
                using (WebResponse response = request.GetResponse())
                {
                    return (FnoLineItem)new XmlSerializer(typeof(FnoLineItem)).Deserialize(response.GetResponseStream());
                }
            }
            catch (Exception e)
            {
                product.Message = url + ": " + (e.InnerException ?? e).Message;
                LMULogger.Error("Line item data of " + product.ActivationID + " failed: " + product.Message);
                return null;
            }
        }
    }
}
