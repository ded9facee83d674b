using FnoLineItemData;

namespace LicenseManagementUtility.Models
{
    /// <summary>
    /// A licence activated on this machine from an activation server, with the upgrade the line
    /// item offers.
    /// </summary>
    public class StandAloneProduct : Product
    {
        public StandAloneProduct()
        {
        }

        public StandAloneProduct(Product product) : base(product)
        {
        }

        /// <summary>Empty until one is known; an empty URL means the default server.</summary>
        public ActivationServer ActivationServer { get; set; } = new ActivationServer();

        /// <summary>Enabled in trusted storage, whatever the state shown.</summary>
        public bool IsActivated => EnabledInTrustedStorage;

        public bool HasUpgrade { get; set; }

        public string UpgradeProductActivationId { get; set; }

        public bool UpgradeProductIsActivatable { get; set; }

        public string UpgradeProductName { get; set; }
    }
}
