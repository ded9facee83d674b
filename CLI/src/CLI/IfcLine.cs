namespace CLI {
	using System.Runtime.InteropServices;

	public class IfcLine : IfcRootEntity {
#region Methods
	public unsafe IfcLine( Native.IfcRootEntity* dir ) : base(dir) {
	}
#endregion
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both branches pass the disposing flag through unchanged, so the base type alone does
            // the release.
            if (A_0)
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
