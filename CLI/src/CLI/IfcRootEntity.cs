namespace Native {
	/// <summary>The native IFC entity that a managed wrapper holds; it is only handled through a pointer.</summary>
	public struct IfcRootEntity {
	}
}

namespace CLI {
	using System;
	using System.Runtime.InteropServices;

	public unsafe class IfcRootEntity : IDisposable {
#region Fields
	protected Native.IfcRootEntity* m_native;
#endregion
#region Methods
	protected IfcRootEntity( Native.IfcRootEntity* native ) {
		m_native = native;
	}

	/// <summary>The wrapped native entity; null once released.</summary>
	public IntPtr NativeHandle {
		get { return (IntPtr)m_native; }
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (m_native != null)
		{
			Marshal.FreeHGlobal((IntPtr)m_native);
			m_native = null;
		}
	}

	~IfcRootEntity()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
#endregion
	}
}
