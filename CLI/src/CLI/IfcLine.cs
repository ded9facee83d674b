/*
 * Managed wrapper around a native root entity pointer that adds no state of its own, so
 * construction and disposal both defer to the base class.
 */
namespace CLI {
	using System.Runtime.InteropServices;

	public class IfcLine : IfcRootEntity {
#region Methods
	public unsafe IfcLine( Native.IfcRootEntity* native ) : base(native) {
	}
#endregion
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches pass the flag on unchanged, so cleanup matches a direct base call.
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }

	}
}
