// FnoConnection: validates activation IDs against FlexNet Operations, queries their activatable items,
// checks them in the FNO database, looks up a customer's organization and prints the platform of
// product names. Settings come from App.config; FNO here is a stand-in that refuses every query.
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using FnoConnection;
using LicenseCheckUtils;

static class Program
{
    static int Main(string[] args)
    {
        // Activation IDs and a customer number are required; product names after them are
        // optional.
        if (args.Length < 2)
        {
            Console.WriteLine("usage: FnoConnectionExample.exe activationId[,activationId...] customerNumber [productName...]");
            return 1;
        }
        // Sets up log4net with a console appender, so log output goes to the console.
        log4net.Config.BasicConfigurator.Configure();
        var settings = ConfigurationManager.AppSettings;
        // The web service user, password and endpoint come from appSettings; a missing key gives
        // null rather than an error here.
        var manager = new FlexnetManager(typeof(Program), settings["fnoWSUsername"], settings["fnoWSPassword"],
                                         settings["fnoEntitlementOrderService_ServiceEndPoint"]);
        var connection = new FlexnetConnection(typeof(Program));

        // The first argument is split on commas and each piece trimmed: "A, B" gives A and B, and
        // "A,,B" also processes an empty ID.
        foreach (var id in args[0].Split(',').Select(a => a.Trim()))
        {
            var item = manager.ValidateActivationId(id, false);
            Console.WriteLine("validate {0}: exists {1}, state {2}, error: {3}", item.ActivationID, item.LineItemExists, item.State, item.ErrorMessage);

            var activatable = new FlexnetItemData(id);
            // Passed by ref, so the query may fill or replace activatable; the printout reads it
            // only afterwards.
            var ok = connection.GetActivatableItemsQuery(ref activatable);
            Console.WriteLine("activatable {0}: {1}, products [{2}], error: {3}", activatable.ActivationID, ok,
                              string.Join(", ", activatable.ProductNames), activatable.ErrorMessage);

            try
            {
                // A missing FnoDatabase connection string makes ConnectionStrings return null and
                // throws, which the catch reports like any other database failure before moving on
                // to the next ID.
                using (var db = new SqlConnection(ConfigurationManager.ConnectionStrings["FnoDatabase"].ConnectionString))
                {
                    db.Open();
                    Console.WriteLine("database {0}: found {1}", id, FlexnetManager.CheckLicense(id, db));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("database {0}: check failed: {1}", id, ex.Message);
            }
        }

        // Null stands for an unknown customer and is printed as "not found".
        var organization = connection.GetOrganisationByCustomerNumber(args[1]);
        Console.WriteLine("organization {0}: {1}", args[1],
                          organization == null ? "not found" : organization.DisplayName + " (" + organization.CountryCode + ")");

        // The product names are the arguments after the customer number; with none, the list is
        // empty.
        var platform = FlexnetManager.GetPlatformFromProductName(args.Skip(2).ToList());
        Console.WriteLine("platform: {0} ({1})", platform, platform.GetDescription());
        return 0;
    }
}
