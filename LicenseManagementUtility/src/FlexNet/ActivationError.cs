using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FlexNet
{
    /// <summary>
    /// The native library's error record: the major code, and the server's minor and system
    /// numbers that come with an operations error.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ActivationError
    {
        public ActivationErrors majorError;
        public uint minorErrorNo;
        public uint systemErrorNo;
    }

    /// <summary>
    /// Major error codes of the native library; Description gives the text shown for each.
    /// </summary>
    public enum ActivationErrors : uint
    {
        [Description("No error")]
        noError = 0,
        [Description("A required value is missing or not valid.")]
        badParameter = 50001,
        [Description("No fulfillment record for this activation ID in trusted storage.")]
        notInTrustedStorage = 50003,
        [Description("No response from the server has been processed.")]
        noResponse = 50004,
        [Description("The response cannot be processed by this client.")]
        responseRefused = 50005,
        [Description("The operation was cancelled.")]
        cancelled = 50006,
        [Description("The server reported an error.")]
        operationsError = 50040,
    }
}
