using System;
using System.Runtime.Serialization;


namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Base for failures to reach a server. It carries the server name and port so callers can
    /// report which endpoint failed.
    /// </summary>
    [Serializable] // To allow exceptions of this type to be serialized, for example for use with remoting.
    public class ConnectionException : Exception
    {
        // These are relevant to connection exceptions:
        public string ServerName { get; set; }
        /// <summary>
        /// These stay at their defaults, null name and port 0, when a constructor without address
        /// and port is used.
        /// </summary>
        public int ServerPort { get; set; }

        // These are the standard constructors that every Exception class should have:
        public ConnectionException() { }

        public ConnectionException(string message) : base(message) { }

        /// <summary>
        /// The address argument is stored as ServerName.
        /// </summary>
        public ConnectionException(string message, string address, int port) : base(message)
        {
            this.ServerName = address;
            this.ServerPort = port;
        }

        public ConnectionException(string message, Exception inner) : base(message, inner) { }

        public ConnectionException(string message, Exception inner, string address,
            int port) : base(message, inner)
        {
            this.ServerName = address;
            this.ServerPort = port;
        }
        /// <summary>
        /// Constructor needed for serialization
        /// when exception propagates from a remoting server to the client.
        /// </summary>
        protected ConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.ServerName = info.GetString("ServerName");
            this.ServerPort = info.GetInt32("ServerPort");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ServerName", this.ServerName);
            info.AddValue("ServerPort", this.ServerPort);
        }
    }

    /// <summary>
    /// Raised for network license server failures. It adds no members, so a catch of
    /// ConnectionException also receives it.
    /// </summary>
    [Serializable] // To allow exceptions of this type to be serialized, for example for use with remoting.
    public class NetworkServerConnectionException : ConnectionException
    {
        public NetworkServerConnectionException() { }

        public NetworkServerConnectionException(string message) : base(message) { }

        public NetworkServerConnectionException(string message, string address, int port)
            : base(message, address, port) { }

        public NetworkServerConnectionException(string message, Exception inner) : base(message, inner) { }

        public NetworkServerConnectionException(string message, Exception inner, string address, int port)
            : base(message, inner, address, port) { }

        /// <summary>
        /// Constructor needed for serialization
        /// when exception propagates from a remoting server to the client.
        /// </summary>
        protected NetworkServerConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Raised for license information service failures. It adds no members, so a catch of
    /// ConnectionException also receives it.
    /// </summary>
    [Serializable] // To allow exceptions of this type to be serialized, for example for use with remoting.
    public class LicenseInformationServiceConnectionException : ConnectionException
    {
        public LicenseInformationServiceConnectionException() { }

        public LicenseInformationServiceConnectionException(string message) : base(message) { }

        public LicenseInformationServiceConnectionException(string message, string address, int port)
            : base(message, address, port) { }

        public LicenseInformationServiceConnectionException(string message, Exception inner) : base(message, inner) { }

        public LicenseInformationServiceConnectionException(string message, Exception inner, string address,
            int port) : base(message, inner, address, port) { }


        /// <summary>
        /// Constructor needed for serialization
        /// when exception propagates from a remoting server to the client.
        /// </summary>
        protected LicenseInformationServiceConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
