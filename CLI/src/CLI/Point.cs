/*
 * A three-coordinate point carrying a curve flag, which is false unless the four-argument
 * constructor sets it. Disposal follows the standard pattern around an empty virtual overload.
 */
namespace CLI {
	using System;
	using System.Runtime.InteropServices;

	public class Point : IDisposable {
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }
#region Fields
        /// <summary>
        /// Only constructors assign it, so isCurve() reports the value fixed at construction.
        /// </summary>
        bool m_isCurve;
#endregion
#region Methods
	public Point( double x, double y, double z ) {
		this.x = x;
		this.y = y;
		this.z = z;
		m_isCurve = false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool isCurve() {
		return m_isCurve;
	}
#endregion
#region Fields
	public double x;
	public double y;
	public double z;
#endregion
public Point(double x, double y, double z, [MarshalAs(UnmanagedType.U1)] bool isCurve)
{
    this.x = x;
    this.y = y;
    this.z = z;
    this.m_isCurve = isCurve;
}

~Point()
{
    Dispose(false);
}

public void Dispose()
{
    Dispose(true);
    // Dispose has already run, so the finalizer would repeat the same empty call.
    GC.SuppressFinalize(this);
}

	}
}
