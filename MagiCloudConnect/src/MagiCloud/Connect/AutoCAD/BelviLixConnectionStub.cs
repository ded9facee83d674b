/*
 * Holds one connection stub's data in the form IBelviLixConnectionStub requires: diameter, width,
 * height, a shape ID, and a placement given as a position with direction and normal vectors. The
 * constructor copies each argument into its property, and every property stays settable
 * afterwards.
 */
using BelviLix.Plugins.MagiCOMClient;
using System.Windows.Media.Media3D;

namespace MagiCloud.Connect.AutoCAD
{
	public class BelviLixConnectionStub : IBelviLixConnectionStub
    {
        public BelviLixConnectionStub(double diameter, double width, double height, int shapeID,
            Point3D position, Vector3D direction, Vector3D normal)
        {
            this.Diameter = diameter;
            this.Width = width;
            this.Height = height;
            this.ShapeID = shapeID;
            this.Position = position;
            this.Direction = direction;
            this.Normal = normal;
        }

        public double Diameter { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int ShapeID { get; set; }
        public Point3D Position { get; set; }
        public Vector3D Direction { get; set; }
        public Vector3D Normal { get; set; }
    }
}
