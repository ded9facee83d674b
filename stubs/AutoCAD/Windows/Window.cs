// Stand-in for AutoCAD's Autodesk.AutoCAD.Windows.Window (the main window handle).
using System;

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        public IntPtr Handle { get; } = IntPtr.Zero;
    }
}
