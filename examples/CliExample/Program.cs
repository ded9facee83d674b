// CLI: builds a point from "x y z [curve]" and wraps a native IFC line, then releases it.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

static class Program
{
    static unsafe int Main(string[] args)
    {
        // Fewer than three arguments prints usage and exits with 1; a fourth argument is parsed as
        // the curve flag.
        if (args.Length < 3)
        {
            Console.WriteLine("usage: CliExample.exe x y z [curve]");
            return 1;
        }
        // Invariant culture makes "1.5" parse the same under any locale; a malformed number throws
        // and ends the program.
        double x = double.Parse(args[0], CultureInfo.InvariantCulture);
        double y = double.Parse(args[1], CultureInfo.InvariantCulture);
        double z = double.Parse(args[2], CultureInfo.InvariantCulture);
        using (var point = args.Length > 3 ? new CLI.Point(x, y, z, bool.Parse(args[3])) : new CLI.Point(x, y, z))
        {
            Console.WriteLine("point ({0}, {1}, {2}) curve: {3}", point.x, point.y, point.z, point.isCurve());
        }
        // The wrapper gets unmanaged memory of one Native.IfcRootEntity's size; it is disposed by
        // hand rather than with using, so its handle can still be printed afterwards.
        var line = new CLI.IfcLine((Native.IfcRootEntity*)Marshal.AllocHGlobal(sizeof(Native.IfcRootEntity)));
        Console.WriteLine("line holds a native entity: {0}", line.NativeHandle != IntPtr.Zero);
        line.Dispose();
        Console.WriteLine("line released: {0}", line.NativeHandle == IntPtr.Zero);
        return 0;
    }
}
