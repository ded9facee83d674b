/*
 * Checks two CLI wrappers. A Point keeps the curve flag given to its constructor, false when it is
 * left out, and keeps its coordinates. An IfcLine built over natively allocated memory has a
 * non-zero handle until Dispose, which zeroes it.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
    public class CliTests
    {
        [Fact]
        public void PointKeepsItsCurveFlag()
        {
            using (var plain = new CLI.Point(1, 2, 3))
            using (var curve = new CLI.Point(1, 2, 3, true))
            {
                Assert.False(plain.isCurve());
                Assert.True(curve.isCurve());
                Assert.Equal(2, curve.y);
            }
        }

        [Fact]
        public unsafe void IfcLineReleasesItsNativeEntityOnce()
        {
            var line = new CLI.IfcLine((Native.IfcRootEntity*)Marshal.AllocHGlobal(sizeof(Native.IfcRootEntity)));
            Assert.NotEqual(IntPtr.Zero, line.NativeHandle);
            line.Dispose();
            Assert.Equal(IntPtr.Zero, line.NativeHandle);
            // A second Dispose must not throw, since xUnit fails the test on any exception.
            line.Dispose();
        }
    }
}
