using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using FnoLineItemData;
using FnoLineItemInfoService;
using LicenseManagementUtility.Models;
using LicenseManagementUtility.Properties;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Helpers of the licence lists: the virtual-machine check, the network servers from the
    /// settings, and the line-item data of stand-alone licences.
    /// </summary>
    public class Utils
    {
        /// <summary>Words in a machine's maker or model that tell of a virtual machine.</summary>
        private static readonly string[] VirtualMachineMarks =
            { "vmware", "virtualbox", "kvm", "qemu", "xen", "hyper-v", "virtual machine", "parallels", "bochs" };

        /// <summary>The hypervisor's name, or null on a physical machine.</summary>
        private static string Hypervisor()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Linux: the processor flags name a hypervisor; the firmware names its maker.
                if (File.ReadAllText("/proc/cpuinfo").Contains(" hypervisor"))
                {
                    const string vendor = "/sys/class/dmi/id/sys_vendor";
                    return File.Exists(vendor) ? File.ReadAllText(vendor).Trim() : "hypervisor";
                }
                return null;
            }
            using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
            {
                string machine = string.Join(" ", searcher.Get().Cast<ManagementBaseObject>()
                    .Select(o => o["Manufacturer"] + " " + o["Model"]));
                return VirtualMachineMarks.Any(machine.ToLowerInvariant().Contains) ? machine.Trim() : null;
            }
        }

        public static string VirtualMachineStatus()
        {
            string hypervisor = Hypervisor();
            return hypervisor == null ? "physical machine" : "virtual machine (" + hypervisor + ")";
        }

        public static bool RunningOnVirtualMachine()
        {
            return Hypervisor() != null;
        }

        /// <summary>
        /// Reads the network licence servers (port@host, separated by semicolons) from the
        /// settings; false when none is given or one is not of that form.
        /// </summary>
        public static bool ReadFNOServers()
        {
            List<NetworkServer> servers = Settings.Instance.NetworkServers;
            servers.Clear();
            foreach (string address in (Settings.Instance.NetworkLicenseServerAddress ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = address.Trim().Split('@');
                if (parts.Length != 2 || !int.TryParse(parts[0], out int port) || parts[1].Length == 0)
                {
                    return false;
                }
                servers.Add(new NetworkServer { ServerName = parts[1], Port = port });
            }
            return servers.Any();
        }

        public static NetworkServer GetServerWithServerName(string serverName)
        {
            return Settings.Instance.NetworkServers.FirstOrDefault(s => string.Equals(s.ServerName, serverName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Leaves out disabled copies of licences that also have an enabled copy.</summary>
        public static IEnumerable<StandAloneProduct> RemoveDisabledDuplicates(List<StandAloneProduct> products)
        {
            return products.Where(p => p.EnabledInTrustedStorage
                || !products.Any(o => o.ActivationID == p.ActivationID && o.EnabledInTrustedStorage));
        }

        /// <summary>Keeps the listed activation IDs with their activation servers in the settings.</summary>
        public static void StoreStandAloneServers(IEnumerable<StandAloneProduct> products)
        {
            Settings.Instance.StandAloneServers = products.Select(p => new Settings.LicenseServerEntry
            {
                ActivationId = p.ActivationID,
                ActivationServer = p.ActivationServer,
            }).ToList();
            Settings.Instance.Save();
        }

        /// <summary>
        /// Fills the product from its line item; false, with the reason in Message, when the
        /// service does not know the activation ID.
        /// </summary>
        public static bool AppendFNODataToProduct(FnoLineItem data, ref StandAloneProduct product, List<Product> allLocalProducts)
        {
            if (!data.LineItemExists)
            {
                product.Message = string.IsNullOrEmpty(data.Message) ? Resources.ErrorInvalidActivationID : data.Message;
                return false;
            }
            string activationId = product.ActivationID;
            bool activatedHere = allLocalProducts != null
                && allLocalProducts.Any(p => p.ActivationID == activationId && p.EnabledInTrustedStorage);
            product.Name = data.ProductName;
            product.Message = data.Message;
            product.IsPermanent = data.Permanent;
            product.ExpirationDate = data.Permanent || !data.IsExpirationDateSet ? (DateTime?)null : data.ExpirationDate;
            product.Expiration = data.Permanent ? Resources.Permanent : product.ExpirationDate?.ToShortDateString();
            product.HasUpgrade = data.HasUpgrade;
            product.UpgradeProductActivationId = data.UpgradeProductActivationId;
            product.UpgradeProductIsActivatable = data.UpgradeProductIsActivatable;
            product.UpgradeProductName = data.UpgradeProductName;
            if (!string.IsNullOrEmpty(data.ActivationServerName))
            {
                product.ActivationServer = new ActivationServer(data.ActivationServerName, data.ActivationServerUrl, data.FnoLineItemDataServerUrl);
            }
            product.State = StateOf(data, product.ExpirationDate < DateTime.Now, activatedHere);
            return true;
        }

        /// <summary>
        /// The state the line item gives; a licence activated here whose copies are all free in
        /// the server reads DeployedActivatable.
        /// </summary>
        private static LicenseState StateOf(FnoLineItem data, bool expired, bool activatedHere)
        {
            switch (data.ProductState)
            {
                case ProductState.OBSOLETE:
                    return data.HasUpgrade ? LicenseState.ObsoleteUpgradeable : LicenseState.Obsolete;
                case ProductState.DEPLOYED:
                case ProductState.ACTIVE:
                case ProductState.ENABLED:
                    if (expired)
                        return activatedHere ? LicenseState.Expired : LicenseState.ActivatedElsewhereExpired;
                    if (activatedHere)
                        return data.RemainingCopies < data.NumberOfCopies ? LicenseState.Activated : LicenseState.DeployedActivatable;
                    return data.Activatable ? LicenseState.DeployedActivatable : LicenseState.ActivatedElsewhere;
                case ProductState.INACTIVE:
                case ProductState.ON_HOLD:
                case ProductState.DISABLED:
                    return LicenseState.Disabled;
                default:
                    return LicenseState.Unidentified;
            }
        }

        /// <summary>
        /// The product as its line-item service describes it, or null when that cannot be had.
        /// </summary>
        public StandAloneProduct UpdateDataFromServer(StandAloneProduct product, List<Product> allLocalProducts)
        {
            var update = new StandAloneProduct { ActivationID = product.ActivationID, ActivationServer = product.ActivationServer };
            FnoLineItem data = new FNOLineItemDataConnector().GetProductData(ref update);
            return data != null && AppendFNODataToProduct(data, ref update, allLocalProducts) ? update : null;
        }

        /// <summary>
        /// Adds the activation IDs kept in the settings that the list lacks, with their line-item
        /// data when the activation server is used.
        /// </summary>
        public void AppendAddedLicenses(ICollection<StandAloneProduct> products, bool useActivationServer, List<Product> allLocalProducts)
        {
            foreach (Settings.LicenseServerEntry entry in Settings.Instance.StandAloneServers.ToList())
            {
                if (products.Any(p => p.ActivationID == entry.ActivationId))
                {
                    continue;
                }
                var product = new StandAloneProduct { ActivationID = entry.ActivationId, ActivationServer = entry.ActivationServer ?? new ActivationServer() };
                products.Add(useActivationServer ? UpdateDataFromServer(product, allLocalProducts) ?? product : product);
            }
        }
    }
}
