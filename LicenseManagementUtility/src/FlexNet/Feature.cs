/*
 * Static wrappers over FNP_ functions in lmgract.dll for checking features out and in, and for
 * setting up and tearing down a native handle and job. The class keeps no state of its own; any
 * handle or job lives inside the native library between calls. InitializeHandle, CreateJob,
 * SetAttribute and CheckIn turn a non-success code into an APIError, while CheckOut hands the code
 * back and FreeJob and CleanupHandle discard it.
 */
using System;
using System.Runtime.InteropServices;

namespace FlexNet
{
    public class Feature
    {
        /// <summary>
        /// Thrown by the checking wrappers with the text CommonLibrary.GetDescriptionForEnum gives
        /// for the failing code.
        /// </summary>
        public class APIError : Exception
        {
            public APIError()
            {

            }
            public APIError(string message) : base(message) { }
        }
        
        /// <summary>
        /// Codes returned by the native FNP functions; the wrappers that check them treat every
        /// value except success as failure, including a native value outside these four.
        /// </summary>
        public enum ReturnValues
        {
            [System.ComponentModel.Description("Success")]
            success = 0,			// Routine succeeded 
            [System.ComponentModel.Description("Routine failed")]
            failed =	1,			// Routine failed 
            [System.ComponentModel.Description("Invalid handler")]
            jobhandleNull =	2,		// Null or bad job handle 
            [System.ComponentModel.Description("Null pointer")]
            pointerNull =	3,		// Other null pointer (_LP) 
        }

        /// <summary>
        /// Defaults for the shorter CheckOut overloads: CheckOut("X") calls FNP_checkout("X",
        /// "1.0", 1), and CheckOut("X", 3) calls it with "1.0" and 3.
        /// </summary>
        public const string DefaultVersion = "1.0";
        public const int DefaultQuantity = 1;           


        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_checkout(string FeatureName, string FeatureVersion, int NumberOfLicenses);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_checkin(string FeatureName);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_heartbeat();

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FNP_errstring();

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_perror(string szErrStr);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_InitHandle();

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_CreateJob();

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_SetAttr(string LicPath);

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_CleanupHandle();

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern ReturnValues FNP_FreeJob();

        [DllImport("lmgract.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FNP_GetVersion();

        public static ReturnValues CheckOut(string feature)
        {
            return CheckOut(feature, DefaultVersion, DefaultQuantity);
        }

        public static ReturnValues CheckOut(string feature, int quantity)
        {
            return CheckOut(feature, DefaultVersion, quantity);
        }

        /// <summary>
        /// Returns the native code unchanged instead of throwing, so the caller must compare it
        /// with ReturnValues.success.
        /// </summary>
        public static ReturnValues CheckOut(string feature, string version, int quantity)
        {
            return (FNP_checkout(feature, version, quantity));
        }


        public static void CheckIn(string feature)
        {
            ReturnValues ret = FNP_checkin(feature);
            // Comparing with 0 tests for success; any other code throws APIError.
            if (ret != 0)
            {
                throw new APIError(CommonLibrary.GetDescriptionForEnum(ret));
            }            
        }

        /// <summary>
        /// A null pointer from the native side is reported as the fixed text "Invalid Handle"
        /// rather than null; otherwise the native text is copied into a managed string.
        /// </summary>
        public static string GetErrorString()
        {
            IntPtr message = FNP_errstring();
            if (message == IntPtr.Zero)
                return "Invalid Handle";

            return Marshal.PtrToStringAnsi(message);
        }
        
        public static void InitializeHandle()
        {
            ReturnValues ret = Feature.FNP_InitHandle();
            if (ret != 0)
            {
                throw new APIError(CommonLibrary.GetDescriptionForEnum(ret));
            }
        }

        public static void CreateJob()
        {
            ReturnValues ret = FNP_CreateJob();

            if (ret != 0)
            {
                throw new APIError(CommonLibrary.GetDescriptionForEnum(ret));
            }
        }

        /// <summary>
        /// Always passes "." as the LicPath argument; there is no overload taking another path.
        /// </summary>
        public static void SetAttribute()
        { 
            ReturnValues ret = FNP_SetAttr(".");

            if (ret != 0)
            {
                throw new APIError(CommonLibrary.GetDescriptionForEnum(ret));
            }
        }

        /// <summary>
        /// PtrToStringAnsi is called directly, so a null native pointer yields null here.
        /// </summary>
        public static string GetVersion()
        {
           return Marshal.PtrToStringAnsi( FNP_GetVersion());
        }

        /// <summary>
        /// The native return code is dropped, so this never throws even when the native call fails.
        /// </summary>
        public static void FreeJob()
        {
            FNP_FreeJob();
        }
        /// <summary>
        /// As with FreeJob, the return code is ignored and failures stay silent.
        /// </summary>
        public static void CleanupHandle()
        {
           FNP_CleanupHandle();
         }
    }
}
