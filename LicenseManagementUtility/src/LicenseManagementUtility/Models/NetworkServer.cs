namespace LicenseManagementUtility.Models
{
    /// <summary>
    /// A network licence server: host name, licence port and the longest borrow it allows.
    /// </summary>
    public class NetworkServer
    {
        public string ServerName { get; set; }

        public int Port { get; set; }

        /// <summary>In days.</summary>
        public int MaxBorrowTime { get; set; }

        /// <summary>The server as the licensing library names it: port@host.</summary>
        public string GetFlexnetServerAddress() => Port + "@" + ServerName;
    }
}
