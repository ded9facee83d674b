using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using MagiCloudController.UIData;
using MagiCloudController.Utils;
using System.Windows;
using System.Windows.Media.Media3D;

namespace MagiCloud.Connect.AutoCAD.Utils
{
    /// <summary>
    /// Result of a selection run (see ACADUtils.SelectObjects): nothing went wrong, cancelled by
    /// the user, or the selection is done.
    /// </summary>
    public enum SelectObjectsRetVal { Nothing, Cancel, Selected };

}
