using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FnoLineItemData
{
    /// <summary>Represents an activation server.</summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "ActivationServer")]
    public class ActivationServer : ISerializable
    {
        /// <summary>C# constructor.</summary>
        public ActivationServer()
        {
        }

        /// <summary>C# constructor.</summary>
        /// <param name="serverName">Activation server name.</param>
        /// <param name="url">Activation server URL.</param>
        /// <param name="fnoLineItemDataServerUrl">Line item data service URL.</param>
        public ActivationServer(string serverName, string url, string fnoLineItemDataServerUrl)
        {
            ActivationServerName = serverName;
            ActivationServerUrl = url;
            FnoLineItemDataServerUrl = fnoLineItemDataServerUrl;
        }

        /// <summary>Deserialization constructor.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized data.</param>
        /// <param name="context">The source (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) of this deserialization.</param>
        protected ActivationServer(SerializationInfo info, StreamingContext context)
        {
            ActivationServerName = info.GetString("ActivationServerName");
            ActivationServerUrl = info.GetString("ActivationServerUrl");
            FnoLineItemDataServerUrl = info.GetString("FnoLineItemDataServerUrl");
        }

        /// <summary>Activation server name.</summary>
        public string ActivationServerName
        {
            get;
            set;
        }

        /// <summary>Activation server URL.</summary>
        public string ActivationServerUrl
        {
            get;
            set;
        }

        /// <summary>Line item data server URL.</summary>
        public string FnoLineItemDataServerUrl
        {
            get;
            set;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Each part is trimmed and a null or empty part becomes an empty string, so the result
            // always has exactly two commas; for example a name of " A " with a null URL and a
            // data URL of "B" gives "A,,B".
            return (!string.IsNullOrEmpty(ActivationServerName) ? ActivationServerName.Trim() : string.Empty) + ","
                + (!string.IsNullOrEmpty(ActivationServerUrl) ? ActivationServerUrl.Trim() : string.Empty) + ","
                + (!string.IsNullOrEmpty(FnoLineItemDataServerUrl) ? FnoLineItemDataServerUrl.Trim() : string.Empty);
        }

        /// <summary>Fully populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names must match those that the deserialization constructor reads back.
            info.AddValue("ActivationServerName", ActivationServerName);
            info.AddValue("ActivationServerUrl", ActivationServerUrl);
            info.AddValue("FnoLineItemDataServerUrl", FnoLineItemDataServerUrl);
        }

        /// <summary>Indicates that the server is empty.</summary>
        /// <returns><c>True</c> if the server name is empty, otherwise - <c>False</c>.</returns>
        public bool IsEmpty()
        {
            // Only the name is checked, so a server with URLs but no name counts as empty, and one
            // with a name but no URLs does not.
            return String.IsNullOrEmpty(ActivationServerName);
        }

        /// <summary>Determines whether the current ActivationServer equals to the specified one.</summary>
        /// <param name="server">ActivationServer to compare with.</param>
        /// <returns><c>True</c> if server instances are equals, otherwise - <c>False</c>.</returns>
        public bool Equals(ActivationServer server)
        {
            // If any field on this instance is null the result is false, even when the other
            // server has the same nulls, so two identical partly filled servers never compare
            // equal.
            if (server == null || ActivationServerUrl == null || ActivationServerName == null || FnoLineItemDataServerUrl == null)
            {
                return false;
            }
            // The comparison is ordinal and case-sensitive with no trimming, unlike ToString, so
            // values differing only in surrounding spaces are unequal.
            return ActivationServerUrl.Equals(server.ActivationServerUrl) &&
                ActivationServerName.Equals(server.ActivationServerName) &&
                FnoLineItemDataServerUrl.Equals(server.FnoLineItemDataServerUrl);
        }
    }
}
