using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using BelviLix.Plugins.MagiCOMClient;
using System;
using System.Windows.Media.Media3D;

namespace MagiCloud.Connect.AutoCAD.Utils
{
    /// <summary>
    /// Helpers for selecting drawing objects, for vectors and points, and for multiline text.
    /// </summary>
    public static class ACADUtils
    {
        /// <summary>
        /// Asks the user to select drawing objects and returns their handles. Picked objects give
        /// Nothing (nothing went wrong), Esc gives Cancel, and Enter without objects gives Selected
        /// (the selection is done) when emptyEndsSelection is true, else Nothing.
        /// </summary>
        public static AcadHandlesList SelectObjects(string prompt, ref SelectObjectsRetVal retVal, bool emptyEndsSelection)
        {
            AcadHandlesList handles = new AcadHandlesList();
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult result = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = prompt });

            if (result.Status == PromptStatus.Cancel)
            {
                retVal = SelectObjectsRetVal.Cancel;
            }
            else if (result.Status == PromptStatus.OK)
            {
                retVal = SelectObjectsRetVal.Nothing;
                foreach (ObjectId id in result.Value.GetObjectIds())
                    handles.Add(id.Handle.ToString());
            }
            else
            {
                retVal = emptyEndsSelection ? SelectObjectsRetVal.Selected : SelectObjectsRetVal.Nothing;
            }

            return handles;
        }

        /// <summary>
        /// Rotates the vector about the Z axis by the angle in degrees.
        /// </summary>
        public static Vector3D RotateVector(Vector3D vector, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Vector3D(vector.X * Math.Cos(radians) - vector.Y * Math.Sin(radians),
                vector.X * Math.Sin(radians) + vector.Y * Math.Cos(radians), vector.Z);
        }

        public static Vector3D AcadVectorToDotNetVector(Autodesk.AutoCAD.Geometry.Vector3d vector)
        {
            return new Vector3D(vector.X, vector.Y, vector.Z);
        }

        public static Point3D MovePointByVector(Point3D point, Vector3D vector)
        {
            return point + vector;
        }

        /// <summary>
        /// Adds a multiline text to the model space, in the text style when the drawing has it.
        /// </summary>
        public static void CreateMultilineText(string text, Point3D position, Vector3D direction, double width, string style, double lineSpacing)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (DocumentLock doclock = doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                MText mText = new MText
                {
                    Contents = text,
                    Location = new Autodesk.AutoCAD.Geometry.Point3d(position.X, position.Y, position.Z),
                    Direction = new Autodesk.AutoCAD.Geometry.Vector3d(direction.X, direction.Y, direction.Z),
                    Width = width,
                    LineSpacingDistance = lineSpacing
                };
                TextStyleTable styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (styles.Has(style))
                    mText.TextStyleId = styles[style];

                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                modelSpace.AppendEntity(mText);
                tr.AddNewlyCreatedDBObject(mText, true);
                tr.Commit();
            }
        }
    }
}
