using Autodesk.AutoCAD.EditorInput;
using BelviLix.Plugins.MagiCOMClient;
using System.Windows.Media.Media3D;

namespace MagiCloud.Connect.AutoCAD.Utils
{
    /// <summary>
    /// Lets the user place inserted parts.
    /// </summary>
    public static class JigglerUtils
    {
        /// <summary>
        /// Asks for the insertion point and moves the parts from the base point to it; Esc leaves
        /// them where they are.
        /// </summary>
        public static void Jig(AcadHandlesList handles, Point3D basePoint)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptPointResult result = ed.GetPoint("Insertion point: ");
            if (result.Status != PromptStatus.OK)
                return;

            Vector3D direction = new Vector3D(1, 0, 0);
            Vector3D normal = new Vector3D(0, 0, 1);
            MagiComUtils.GetMagiComUtilsInstance().MovePart(handles, basePoint, direction, normal,
                new Point3D(result.Value.X, result.Value.Y, result.Value.Z), direction, normal);
        }
    }
}
