// Stand-in for the BelviLix client library (BelviLix.Plugins.MagiCOMClient) through which add-ins
// drive the running BelviLix application. Its parts are entities of the current drawing of the
// AutoCAD stand-in (Part), each keeping its attributes by path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using BelviLix.Plugins.MagiDefines;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelviLix.Plugins.MagiCOMClient
{
    public class AcadHandlesList : List<string>
    {
    }

    public class BelviLixProjectSystem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int SystemTypeID { get; set; }
        public string UserCode { get; set; }
    }

    public interface IBelviLixConnectionStub
    {
        double Diameter { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        int ShapeID { get; set; }
        Point3D Position { get; set; }
        Vector3D Direction { get; set; }
        Vector3D Normal { get; set; }
    }

    public static class MagiDefines
    {
        /// <summary>The BelviLix type of an air terminal product class: extract 2, supply 1, else 0.</summary>
        public static int GetTypeDefineByQPDClassName(string className)
        {
            return className == "dExtractType" ? 2 : className == "dSupplyType" ? 1 : 0;
        }
    }

    /// <summary>A BelviLix part: an entity of the drawing with its attributes by path (any case).</summary>
    public class Part : Entity
    {
        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Places a part in the model space of the current drawing; returns its handle.</summary>
        public static string Place(IDictionary<string, object> attributes)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            var part = new Part();
            foreach (var attribute in attributes)
                part.Attributes[attribute.Key] = attribute.Value;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite)).AppendEntity(part);
                tr.AddNewlyCreatedDBObject(part, true);
                tr.Commit();
            }
            return part.Handle.ToString();
        }

        internal static Part Get(string handle)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
                return tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead) as Part
                    ?? throw new ArgumentException("Object " + handle + " is not a BelviLix part.");
        }
    }

    /// <summary>The connection to the running BelviLix application.</summary>
    public class MagiComUtils
    {
        private static MagiComUtils instance;

        public static MagiComUtils GetMagiComUtilsInstance() => instance ?? (instance = new MagiComUtils());

        /// <summary>The version of the running application.</summary>
        public int Version { get; set; } = 20180100;

        /// <summary>Whether the ventilation (HPV) and electrical (MCE) designers have a project open.</summary>
        public bool HPVProjectOpen { get; set; } = true;
        public bool MCEProjectOpen { get; set; } = true;

        public string MarketArea { get; set; } = "EU";
        public string ExcludeVersion { get; set; } = string.Empty;

        /// <summary>The systems of the open project by kind, such as "ductwork" and "heating".</summary>
        public List<KeyValuePair<string, BelviLixProjectSystem>> Systems { get; } = new List<KeyValuePair<string, BelviLixProjectSystem>>
        {
            new KeyValuePair<string, BelviLixProjectSystem>("ductwork", new BelviLixProjectSystem { ID = "1", Name = "Supply air", SystemTypeID = 1, UserCode = "SA1" }),
            new KeyValuePair<string, BelviLixProjectSystem>("ductwork", new BelviLixProjectSystem { ID = "2", Name = "Extract air", SystemTypeID = 2, UserCode = "EA1" }),
            new KeyValuePair<string, BelviLixProjectSystem>("heating", new BelviLixProjectSystem { ID = "3", Name = "Heating water", SystemTypeID = 5, UserCode = "HW1" })
        };

        /// <summary>The devices of the project, by user code.</summary>
        public Dictionary<string, string> Devices { get; } = new Dictionary<string, string>();

        public bool IsBelviLixLoaded(int version) => Version >= version;

        public bool IsBelviLixforHPVLoaded() => HPVProjectOpen;

        public bool IsBelviLixforMCELoaded() => MCEProjectOpen;

        public string GetMarketAreaForHPV() => MarketArea;

        public string GetMarketAreaFoMCE() => MarketArea;

        public string GetExcludeVersion() => ExcludeVersion;

        public List<BelviLixProjectSystem> GetSystems(string kind)
        {
            return Systems.Where(s => string.Equals(s.Key, kind, StringComparison.OrdinalIgnoreCase)).Select(s => s.Value).ToList();
        }

        /// <summary>A missing attribute throws.</summary>
        public T GetPartAttribute<T>(string handle, string path)
        {
            object value;
            if (!Part.Get(handle).Attributes.TryGetValue(path, out value))
                throw new KeyNotFoundException("Part " + handle + " has no attribute " + path + ".");
            return To<T>(value);
        }

        public T GetPartAttribute<T>(string handle, string path, T defaultValue)
        {
            object value;
            return Part.Get(handle).Attributes.TryGetValue(path, out value) ? To<T>(value) : defaultValue;
        }

        public void SetPartAttribute<T>(string handle, string path, T value)
        {
            Part.Get(handle).Attributes[path] = value;
        }

        public bool IsPartOfType(string handle, string type) => GetPartAttribute(handle, "/Part/Type", string.Empty) == type;

        public void AddDeviceToBelviLixProject(MemoryStream qpdStream, string className, string userCode, string productId, string variantId)
        {
            Devices[userCode] = className + " " + productId + " " + variantId;
        }

        public string CreateAirTerminalDevice(string className, string userCode, string productId, string variantId, int typeDefine,
            string systemId, Point3D position, Vector3D direction, Vector3D normal, double airflow, int angle, int count)
        {
            return Part.Place(new Dictionary<string, object>
            {
                { "/Part/Class/Name", className }, { "/Part/UserCode", userCode }, { "/Part/Product/ID", productId },
                { "/Part/Type/ID", typeDefine }, { "/Part/System/ID", systemId }, { "/Part/qv_SizingFlow/ls", airflow },
                { "/Part/Position/WCS", position }, { "/Part/Direction/WCS", direction }, { "/Part/Normal/WCS", normal }
            });
        }

        public string CreateCustomObject(string systemId, Point3D position, Vector3D direction, Vector3D normal, string name, string productId, string description)
        {
            return Part.Place(new Dictionary<string, object>
            {
                { "/Part/Class/Name", name }, { "/Part/System/ID", systemId }, { "/Part/Product/ID", productId },
                { "/Part/Position/WCS", position }, { "/Part/Direction/WCS", direction }, { "/Part/Normal/WCS", normal }
            });
        }

        /// <summary>Places a group of connection stubs on the main part; returns the group's handle.</summary>
        public string CreateConnectionStub(string className, string mainPartHandle, int systemId, int connection, string name,
            double a, double b, double c, double d, double e, object options, List<double> soundAttenuation, List<IBelviLixConnectionStub> stubs)
        {
            return Part.Place(new Dictionary<string, object>
            {
                { "/Part/Class/Name", className }, { "/Part/Main", mainPartHandle }, { "/Part/System/ID", systemId },
                { "/Part/SoundAttenuation", soundAttenuation }, { "/Part/Connections", stubs }
            });
        }

        /// <summary>Makes the parts children of the main part, so that they move with it.</summary>
        public void CreateProductPackage(string mainPartHandle, AcadHandlesList children, string show, string visibility, string role, string name)
        {
            SetPartAttribute(mainPartHandle, "/Part/Package/Children", string.Join(" ", children));
        }

        /// <summary>Moves the parts by the distance between the two positions and gives them the new direction and normal.</summary>
        public void MovePart(AcadHandlesList parts, Point3D fromPosition, Vector3D fromDirection, Vector3D fromNormal,
            Point3D toPosition, Vector3D toDirection, Vector3D toNormal)
        {
            foreach (string handle in parts)
            {
                SetPartAttribute(handle, "/Part/Position/WCS", GetPartAttribute<Point3D>(handle, "/Part/Position/WCS") + (toPosition - fromPosition));
                SetPartAttribute(handle, "/Part/Direction/WCS", toDirection);
                SetPartAttribute(handle, "/Part/Normal/WCS", toNormal);
            }
        }

        private static T To<T>(object value)
        {
            if (value is T)
                return (T)value;
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), Convert.ToInt32(value, CultureInfo.InvariantCulture));
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// BelviLix's install commands: they ask for the product database file, the product class and
    /// the product (or variant) ID, and place the product as a part with the connection points of
    /// the database. Its duct command draws a duct part of a system with its sizing values.
    /// </summary>
    public static class InstallCommands
    {
        /// <summary>A connector drawn here is an untyped fitting.</summary>
        [CommandMethod("-MAGIDUCT")]
        public static void DrawDuct()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            string kind = ed.GetString("Duct class (segment or connector): ").StringResult;
            string systemId = ed.GetString("System ID: ").StringResult;
            string systemType = ed.GetString("System type (supply or extract): ").StringResult;
            double flow = double.Parse(ed.GetString("Sizing airflow (l/s): ").StringResult, CultureInfo.InvariantCulture);
            double pressureDrop = double.Parse(ed.GetString("Pressure drop (Pa): ").StringResult, CultureInfo.InvariantCulture);
            var attributes = new Dictionary<string, object>
            {
                { "/Part/Class/Name", kind == "segment" ? "MAGIPathwaySegment" : kind == "connector" ? "MAGIPathwayConnector"
                    : throw new InvalidOperationException("A duct is a segment or a connector, not " + kind + ".") },
                { "/Part/System/ID", systemId },
                { "/Part/System/Type/ID", systemType == "supply" ? EWA_SystemType.EWA_SystemTypeSupplyAir : systemType == "extract"
                    ? EWA_SystemType.EWA_SystemTypeExhaustAir : throw new InvalidOperationException("A system type is supply or extract, not " + systemType + ".") },
                { "/Part/qv_SizingFlow/ls", flow }, { "/Part/p_SizingFlow/Pa", pressureDrop }
            };
            if (kind == "connector")
                attributes["/Part/Type"] = "EWAPART_UNTYPEDFITTING";
            ed.WriteMessage("BelviLix: " + attributes["/Part/Class/Name"] + " placed as part " + Part.Place(attributes) + Environment.NewLine);
        }

        [CommandMethod("-MAGIINSTALLNEWPRODUCT")]
        public static void InstallVentilationProduct() => Install();

        [CommandMethod("-MEINSTALLNEWPRODUCT")]
        public static void InstallElectricalProduct() => Install();

        private static void Install()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            string file = ed.GetString("Product database file: ").StringResult;
            string className = ed.GetString("Product class: ").StringResult;
            string id = ed.GetString("Product: ").StringResult;
            string[] record = File.ReadAllLines(file).Select(l => l.Split('\t')).FirstOrDefault(r => r.Length > 2 && (r[1] == id || r[2] == id))
                ?? throw new InvalidOperationException("Product " + id + " is not in " + file + ".");
            string ports = record.FirstOrDefault(a => a.StartsWith("1700="))?.Substring(5) ?? string.Empty;
            string handle = Part.Place(new Dictionary<string, object>
            {
                { "/Part/Class/Name", className }, { "/Part/Product/ID", record[1] }, { "/Part/Product/VariantID", record[2] },
                { "/Part/Geometry/Qmodel/Connectionpoint/IDs", string.Join(" ", ports.Split(';').Select(p => p.Split(' ')[0])) }
            });
            ed.WriteMessage("BelviLix: " + className + " " + id + " placed as part " + handle + Environment.NewLine);
        }
    }
}
