/*
 * Turns a license into label and value rows for a DetailsView. It adds five common rows, then rows
 * chosen by the product's runtime type, then Messages last.
 */
using System.Collections.Generic;
using System.Windows;
using FlexNet;
using LicenseManagementUtility.Models;

namespace LicenseManagementUtility.Views
{
    public static class ViewUtils
    {
        /// <summary>
        /// Builds the details window of a stand-alone or network license, owned by the given
        /// window. The caller shows and closes it.
        /// </summary>
        public static Window PopulateDetailsView(Product product, Window owner)
        {
            // List order is display order, because the list is bound as is.
            var rows = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Product", product.Name),
                new KeyValuePair<string, string>("Activation ID", product.ActivationID),
                new KeyValuePair<string, string>("Fulfillment ID", product.FulfillmentID),
                new KeyValuePair<string, string>("State", CommonLibrary.GetDescriptionForEnum(product.State)),
                new KeyValuePair<string, string>("Expires", product.Expiration),
            };
            // A stand-alone license gives eight rows and a network license gives eight. Any other
            // Product gives six: the common five plus Messages.
            if (product is StandAloneProduct standAlone)
            {
                // A license with no activation server gets a row with a null value instead of
                // being skipped.
                rows.Add(new KeyValuePair<string, string>("Activation server", standAlone.ActivationServer?.ActivationServerUrl));
                rows.Add(new KeyValuePair<string, string>("Upgrade", standAlone.UpgradeProductName));
            }
            else if (product is NetworkProduct network)
            {
                rows.Add(new KeyValuePair<string, string>("License server", network.ServerName));
                // The date is written in the current culture's short date format.
                rows.Add(new KeyValuePair<string, string>("Return date", network.ReturnDate.ToShortDateString()));
            }

            rows.Add(new KeyValuePair<string, string>("Messages", product.Messages));
            // The window only has its owner and title set here. It is not shown.
            var view = new DetailsView { Owner = owner, Title = product.Name };
            view.details.ItemsSource = rows;
            return view;
        }
    }
}
