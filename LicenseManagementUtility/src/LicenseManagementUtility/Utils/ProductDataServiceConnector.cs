using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using FnoLineItemData;
using LicenseManagementUtility.LMULog;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Asks a network licence server's product-data service, over TCP, for its trusted-storage
    /// dump and its longest borrow time: one command line sent, the answer read until the server
    /// closes the connection.
    /// </summary>
    public class ProductDataServiceConnector
    {
        private const int TimeoutMilliseconds = 5000;
        private const string ConnectionFailed = "connection failed";

        private readonly string serverName;
        private readonly int port;

        public ProductDataServiceConnector(string serverName, int port)
        {
            this.serverName = serverName;
            this.port = port;
        }

        /// <summary>The dump, or "connection failed" when the server cannot be reached.</summary>
        public string GetLicenseDataTSDump()
        {
            return Query(LicenseManagementCommons.GetProductDataQueryCommand) ?? ConnectionFailed;
        }

        /// <summary>The longest borrow time in days.</summary>
        public int GetMaxBorrowTime()
        {
            string answer = Query(LicenseManagementCommons.MaxBorrowTimeQueryCommand);
            if (!int.TryParse(answer?.Trim(), out int days))
            {
                throw new NetworkServerConnectionException(answer ?? ConnectionFailed, serverName, port);
            }
            return days;
        }

        /// <summary>The server's answer, or null when it cannot be reached.</summary>
        private string Query(string command)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(serverName, port).Wait(TimeoutMilliseconds))
                    {
                        throw new TimeoutException("No answer from " + serverName + ":" + port);
                    }
                    client.ReceiveTimeout = TimeoutMilliseconds;
                    NetworkStream stream = client.GetStream();
                    byte[] request = Encoding.UTF8.GetBytes(command + "\n");
                    stream.Write(request, 0, request.Length);
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                LMULogger.Error("Product data query " + command + " to " + serverName + ":" + port + " failed: " + (e.InnerException ?? e).Message);
                return null;
            }
        }
    }
}
