using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FnoLineItemData;

namespace LicenseManagementUtility.Models
{
    /// <summary>
    /// The utility's settings, one instance kept in Settings.xml in the user's application-data
    /// folder. The defaults point every server at this machine.
    /// </summary>
    public class Settings
    {
        /// <summary>A licence's activation ID with the activation server or licence server it belongs to.</summary>
        public class LicenseServerEntry
        {
            public string ActivationId { get; set; }

            public string ServerName { get; set; }

            public ActivationServer ActivationServer { get; set; }
        }

        private static Settings instance;

        public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LicenseManagementUtility");

        public static string FilePath => Path.Combine(Folder, "Settings.xml");

        public static Settings Instance => instance ?? (instance = Load());

        /// <summary>Not kept in the file: found out again each run.</summary>
        [XmlIgnore]
        public bool ConnectionToActivationServerWorks { get; set; }

        public bool UseActivationServer { get; set; } = true;

        public bool UseNetworkLicenses { get; set; }

        /// <summary>The network licence servers, port@host, separated by semicolons.</summary>
        public string NetworkLicenseServerAddress { get; set; } = "27000@localhost";

        /// <summary>The licence servers' product-data port.</summary>
        public int NetworkLicenseBorrowPort { get; set; } = 27010;

        /// <summary>Used for activation IDs that have no activation server of their own.</summary>
        public ActivationServer DefaultActivationServer { get; set; } =
            new ActivationServer("localhost", "http://localhost:8080", "http://localhost:8081/FnoLineItemInfoService");

        public List<LicenseServerEntry> StandAloneServers { get; set; } = new List<LicenseServerEntry>();

        public List<LicenseServerEntry> BorrowPairs { get; set; } = new List<LicenseServerEntry>();

        /// <summary>Read from NetworkLicenseServerAddress by Utils.ReadFNOServers.</summary>
        [XmlIgnore]
        public List<NetworkServer> NetworkServers { get; } = new List<NetworkServer>();

        private static Settings Load()
        {
            try
            {
                using (var file = File.OpenRead(FilePath))
                {
                    return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(file);
                }
            }
            catch (Exception)
            {
                return new Settings();
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            using (var file = File.Create(FilePath))
            {
                new XmlSerializer(typeof(Settings)).Serialize(file, this);
            }
        }

        /// <summary>The activation server stored for the activation ID, else the default one.</summary>
        public ActivationServer GetActivationServer(string activationId)
        {
            ActivationServer server = StandAloneServers.FirstOrDefault(e => e.ActivationId == activationId)?.ActivationServer;
            return server == null || server.IsEmpty() ? DefaultActivationServer : server;
        }

        /// <summary>
        /// The licence server the activation ID was borrowed from, or null; with reload set the
        /// file is read first.
        /// </summary>
        public string GetBorrowServer(bool reload, string activationId)
        {
            return (reload ? Load() : this).BorrowPairs.FirstOrDefault(e => e.ActivationId == activationId)?.ServerName;
        }

        public void SaveBorrowPair(string activationId, string serverName)
        {
            BorrowPairs.RemoveAll(e => e.ActivationId == activationId);
            BorrowPairs.Add(new LicenseServerEntry { ActivationId = activationId, ServerName = serverName });
            Save();
        }

        /// <summary>Forgets where the activation ID was borrowed from; with reload set the file is read first.</summary>
        public void RemoveBorrowPair(bool reload, string activationId)
        {
            if (reload)
            {
                BorrowPairs = Load().BorrowPairs;
            }
            BorrowPairs.RemoveAll(e => e.ActivationId == activationId);
            Save();
        }
    }
}
