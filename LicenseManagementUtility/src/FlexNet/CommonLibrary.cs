using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace FlexNet
{
    /// <summary>
    /// How the library reaches its server: not at all, the licence server, or the operations
    /// server's activation service.
    /// </summary>
    public enum CommunicationTypes : uint
    {
        none = 0,
        licenseServer = 1,
        operationsServer = 4,
    }

    /// <summary>
    /// Told of each status change while a request waits; true keeps waiting, false cancels.
    /// </summary>
    public delegate bool StatusCallbackDelegate(uint oldStatus, uint newStatus);

    /// <summary>
    /// Owns the native library handle: the server, communication type and status callback set on
    /// it, and its last error.
    /// </summary>
    public class CommonLibrary : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint NativeStatusCallback(IntPtr user, uint oldStatus, uint newStatus);

        /// <summary>Application mode of the handle.</summary>
        private const uint ApplicationMode = 0;

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonHandleOpen(out IntPtr handle, UInt32 mode, out ActivationError error);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonHandleClose(IntPtr handle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void flxActCommonHandleGetError(IntPtr handle, out ActivationError error);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonHandleGetLastOpsErrorString(IntPtr handle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonHandleSetRemoteServer(IntPtr handle, string server);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr flxActCommonHandleGetRemoteServer(IntPtr handle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonHandleSetCommType(IntPtr handle, UInt32 type);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonHandleGetCommType(IntPtr handle);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 flxActCommonHandleSetStatusCallback(IntPtr handle, NativeStatusCallback callback, IntPtr user);

        /// <summary>Kept referenced while the native handle may call it.</summary>
        private NativeStatusCallback statusCallback;

        public CommonLibrary()
        {
            if (flxActCommonHandleOpen(out IntPtr handle, ApplicationMode, out ActivationError error) == 0)
            {
                throw new OpenHandleException(GetDescriptionForEnum(error.majorError));
            }
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public void SetServer(string server)
        {
            if (flxActCommonHandleSetRemoteServer(Handle, server) == 0)
            {
                throw new SetServerException(GetLastErrorDescription());
            }
        }

        public string GetActivationServer()
        {
            return Marshal.PtrToStringAnsi(flxActCommonHandleGetRemoteServer(Handle));
        }

        public void SetCommunicationType(CommunicationTypes type)
        {
            if (flxActCommonHandleSetCommType(Handle, (uint)type) == 0)
            {
                throw new SetCommunicationTypeException(GetLastErrorDescription());
            }
        }

        public CommunicationTypes GetCommunicationType()
        {
            return (CommunicationTypes)flxActCommonHandleGetCommType(Handle);
        }

        /// <summary>
        /// The native side answers 0 to go on waiting and 1 to cancel.
        /// </summary>
        public void SetStatusCallback(StatusCallbackDelegate callback)
        {
            statusCallback = (user, oldStatus, newStatus) => callback(oldStatus, newStatus) ? 0u : 1u;
            if (flxActCommonHandleSetStatusCallback(Handle, statusCallback, IntPtr.Zero) == 0)
            {
                throw new SetCallbackException(GetLastErrorDescription());
            }
        }

        public ActivationError GetLastError()
        {
            flxActCommonHandleGetError(Handle, out ActivationError error);
            return error;
        }

        /// <summary>
        /// The text the server gave with its last operations error; empty when it gave none.
        /// </summary>
        public string GetLastOperationsErrorDescription()
        {
            return Marshal.PtrToStringAnsi(flxActCommonHandleGetLastOpsErrorString(Handle));
        }

        public string GetLastErrorDescription()
        {
            string description = GetDescriptionForEnum(GetLastError().majorError);
            string serverError = GetLastOperationsErrorDescription();
            return string.IsNullOrEmpty(serverError) ? description : description + " " + serverError;
        }

        /// <summary>
        /// The [Description] text of an enum value; a value without one gives its name or number.
        /// </summary>
        public static string GetDescriptionForEnum(Enum value)
        {
            var description = value.GetType().GetField(value.ToString())?
                .GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            return description != null ? description.Description : value.ToString();
        }

        public void Dispose()
        {
            IntPtr handle = Handle;
            Handle = IntPtr.Zero;
            if (handle != IntPtr.Zero && flxActCommonHandleClose(handle) == 0)
            {
                throw new CloseHandleException();
            }
        }
    }
}
