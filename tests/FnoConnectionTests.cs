/*
 * Runs FlexnetManager and FlexnetConnection against an entitlement URL where nothing answers.
 * Lookups must end in an error message on the item or in a null organization. The static rules are
 * also tested: a platform from product names, a licence version from a version string, and days
 * from a licence term.
 */
using System;
using System.Collections.Generic;
using System.IO;
using flexnet.entitlement;
using FnoConnection;
using FnoLineItemData;
using LicenseCheckUtils;
using Xunit;

namespace Tests
{
    public class FnoConnectionTests
    {
        // FlexNet Operations does not run here: its stand-in refuses, and nothing listens on this port.
        private const string ServiceUrl = "http://127.0.0.1:8090/fno/EntitlementOrderService";

        [Fact]
        public void ValidateActivationIdEndsInTheRefusal()
        {
            var manager = new FlexnetManager(typeof(FnoConnectionTests), "user", "password", ServiceUrl);
            // The activation ID is trimmed before use. Through the manager the message stops after
            // "failed. ", while the direct query in the next test adds "Authentication error.".
            var item = manager.ValidateActivationId("  ACT-1 ", false);
            Assert.Equal("ACT-1", item.ActivationID);
            Assert.False(item.LineItemExists);
            Assert.Equal("Search for activatable items failed. ", item.ErrorMessage);
            Assert.Empty(item.ProductNames);
        }

        [Fact]
        public void ActivatableItemsQueryEndsInTheRefusal()
        {
            var item = new FlexnetItemData("ACT-1");
            var connection = new FlexnetConnection(typeof(FnoConnectionTests), "user", "password", ServiceUrl);
            // The item is passed by ref: the query returns false and writes the failure and its
            // cause into ErrorMessage.
            Assert.False(connection.GetActivatableItemsQuery(ref item));
            Assert.Equal("Search for activatable items failed. Authentication error.", item.ErrorMessage);
        }

        [Fact]
        public void CustomerPlatformComesFromProductNames()
        {
            var item = new FlexnetItemData("ACT-1");
            // A name carrying the REVIT platform phrase gives REVIT and leaves ErrorMessage null.
            // A name with no platform phrase gives UNDEFINED and appends "Product platform is not
            // specified." to the earlier message.
            item.AddProductName("Ducts for Revit");
            Assert.Equal(Platform.REVIT, FlexnetManager.SetCustomerPlatformByProductName(item));
            Assert.Null(item.ErrorMessage);

            var none = new FlexnetItemData("ACT-2") { ErrorMessage = "Earlier. " };
            none.AddProductName("Viewer");
            Assert.Equal(Platform.UNDEFINED, FlexnetManager.SetCustomerPlatformByProductName(none));
            Assert.Equal("Earlier. Product platform is not specified.", none.ErrorMessage);
        }

        [Fact]
        public void OrganizationLookupGivesNullOnRefusal()
        {
            // FlexnetConnection(Type) reads the program's config file; the runner (-noappdomain) has
            // its own, so the lookup runs in a domain configured with Tests.dll.config.
            var location = typeof(FnoConnectionTests).Assembly.Location;
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(location), ConfigurationFile = location + ".config" };
            var domain = AppDomain.CreateDomain("FnoConnection", null, setup);
            try
            {
                // DoCallBack is given a static method, so no test-class instance has to cross into
                // the other domain. The result comes back as a string through SetData and GetData,
                // with "null" standing for no organization.
                domain.DoCallBack(LookUpOrganization);
                Assert.Equal("null", domain.GetData("organization"));
            }
            finally
            {
                // Unloading in finally removes the domain even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }

        private static void LookUpOrganization()
        {
            // The one-argument constructor takes its service settings from config rather than from
            // arguments.
            var organization = new FlexnetConnection(typeof(FnoConnectionTests)).GetOrganisationByCustomerNumber("C-42");
            AppDomain.CurrentDomain.SetData("organization", organization == null ? "null" : organization.DisplayName);
        }

        [Fact]
        public void PlatformRules()
        {
            // Two names of different platforms, one in upper case with a null between them, give
            // SUITE, and so does a suite name. Names matching no platform phrase, one of them
            // empty, give ACAD, whereas SetCustomerPlatformByProductName gave UNDEFINED for such a
            // name.
            Assert.Equal(Platform.SUITE, FlexnetManager.GetPlatformFromProductName(new List<string> { "A for Revit", null, "B FOR AUTOCAD" }));
            Assert.Equal(Platform.SUITE, FlexnetManager.GetPlatformFromProductName(new List<string> { "Design Suite" }));
            Assert.Equal(Platform.ACAD, FlexnetManager.GetPlatformFromProductName(new List<string> { "Riuska Energy", "" }));
        }

        [Fact]
        public void LicenseVersionFromSevenCharacterVersions()
        {
            // Only the seven-character "v." form reads: "v.12.34" gives 1234. A shorter string, a
            // non-digit, or null gives int.MaxValue.
            Assert.Equal(1234, FlexnetConnection.GetLicenseNumberAsInteger("v.12.34"));
            Assert.Equal(int.MaxValue, FlexnetConnection.GetLicenseNumberAsInteger("12.34"));
            Assert.Equal(int.MaxValue, FlexnetConnection.GetLicenseNumberAsInteger("v.1x.34"));
            Assert.Equal(int.MaxValue, FlexnetConnection.GetLicenseNumberAsInteger(null));
        }

        [Fact]
        public void TermToDaysForEachUnit()
        {
            var connection = new FlexnetConnection(typeof(FnoConnectionTests), "user", "password", ServiceUrl);
            // A month counts as 30 days and a year as 365: 2 weeks give 14, 2 months give 60, and
            // 1 year gives 365. A numDuration that is not a number throws FormatException.
            Assert.Equal(3, connection.ConvertTermToDays(new DurationType { numDuration = "3", durationUnit = DurationUnit.DAYS }));
            Assert.Equal(14, connection.ConvertTermToDays(new DurationType { numDuration = "2", durationUnit = DurationUnit.WEEKS }));
            Assert.Equal(60, connection.ConvertTermToDays(new DurationType { numDuration = "2", durationUnit = DurationUnit.MONTHS }));
            Assert.Equal(365, connection.ConvertTermToDays(new DurationType { numDuration = "1", durationUnit = DurationUnit.YEARS }));
            Assert.Throws<FormatException>(() => connection.ConvertTermToDays(new DurationType { numDuration = "one", durationUnit = DurationUnit.DAYS }));
        }
    }
}
