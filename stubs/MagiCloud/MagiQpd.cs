// Stand-in for the MagiCloud product-database libraries MagiQpdSrv, MagiQpd and Qbase: part classes
// and their disciplines, the attribute structs, and a reader of the product-database streams that
// the selection tool stand-in writes (MagiCloudController.Utils.QPD.QpdWriter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MagiQpd;

namespace MagiQpdSrv
{
    public enum disciplineId
    {
        MagiQpd_discipline_duct,
        MagiQpd_discipline_duct_fitting,
        MagiQpd_discipline_flexible_hose,
        MagiQpd_discipline_air_terminal,
        MagiQpd_discipline_electric_cable,
        MagiQpd_discipline_conduit,
        MagiQpd_discipline_cable_ladder,
        MagiQpd_discipline_sleeves_conduits_wires
    }

    /// <summary>The part classes of products.txt.</summary>
    public enum partClassId : uint
    {
        MagiQpd_partclass_silencer = 111,
        MagiQpd_partclass_damper = 112,
        MagiQpd_partclass_air_distribution_box = 130,
        MagiQpd_partclass_kitchen_hood = 140,
        MagiQpd_partclass_air_handling_unit = 150,
        MagiQpd_partclass_cable_ladder = 210
    }

    public enum unitId { u_Pa, u_lps, u_mps }

    public static class CProductSearch
    {
        public static disciplineId disciplineOfPartClass(partClassId partClass)
        {
            switch (partClass)
            {
                case partClassId.MagiQpd_partclass_kitchen_hood:
                    return disciplineId.MagiQpd_discipline_air_terminal;
                case partClassId.MagiQpd_partclass_cable_ladder:
                    return disciplineId.MagiQpd_discipline_cable_ladder;
                default:
                    // Silencers, dampers, air distribution boxes and air handling units.
                    return disciplineId.MagiQpd_discipline_duct_fitting;
            }
        }
    }
}

namespace MagiQpd
{
    /// <summary>Attribute 1700: one connection port and its size.</summary>
    public struct CConnectionPortSizes
    {
        public int connectionpointID;
        public double b;
    }

    /// <summary>Attribute 1654: sound power levels of the octave bands 63 to 8000 Hz.</summary>
    public struct CdLw
    {
        public double dLw63, dLw125, dLw250, dLw500, dLw1000, dLw2000, dLw4000, dLw8000;
    }

    /// <summary>The types of the attributes that are not plain numbers.</summary>
    public static class eaid
    {
        private static readonly Dictionary<int, Type> types = new Dictionary<int, Type>
        {
            { 1654, typeof(CdLw) },
            { 1700, typeof(CConnectionPortSizes[]) },
            { 1800, typeof(string) }
        };

        public static Type TryGetComplexTypeForAttribute(int attributeId, bool throwIfUnknown)
        {
            Type type;
            if (!types.TryGetValue(attributeId, out type) && throwIfUnknown)
                throw new ArgumentException("Unknown attribute " + attributeId + ".");
            return type;
        }
    }
}

namespace Qbase
{
    /// <summary>
    /// Reads a product-database stream: one record a line, "class ID, product ID, variant
    /// ID, attribute ID=value..." separated by tabs. A struct attribute holds its field values in field order,
    /// separated by spaces; an array holds its elements separated by ";".
    /// </summary>
    public class CQbaseFile
    {
        private List<string[]> records;
        private string[] current;

        public bool readStreamBuffer(MemoryStream stream)
        {
            if (stream == null)
                return false;
            records = Encoding.UTF8.GetString(stream.ToArray())
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.TrimEnd('\r').Split('\t')).ToList();
            return true;
        }

        public bool fetchEqualRec(uint classId, string productId)
        {
            current = records?.FirstOrDefault(r => r[0] == classId.ToString() && r[1] == productId);
            return current != null;
        }

        public object getStruct(int attributeId, Type type)
        {
            string prefix = attributeId + "=";
            string value = current.Skip(3).FirstOrDefault(a => a.StartsWith(prefix))?.Substring(prefix.Length);
            if (value == null || type == typeof(string))
                return value;
            if (!type.IsArray)
                return Fill(type, value);
            string[] items = value.Split(';');
            Array array = Array.CreateInstance(type.GetElementType(), items.Length);
            for (int i = 0; i < items.Length; i++)
                array.SetValue(Fill(type.GetElementType(), items[i]), i);
            return array;
        }

        public void closeDatabase()
        {
            records = null;
            current = null;
        }

        private static object Fill(Type type, string value)
        {
            object result = Activator.CreateInstance(type);
            FieldInfo[] fields = type.GetFields().OrderBy(f => f.MetadataToken).ToArray();
            string[] values = value.Split(' ');
            for (int i = 0; i < fields.Length && i < values.Length; i++)
                fields[i].SetValue(result, Convert.ChangeType(double.Parse(values[i], CultureInfo.InvariantCulture), fields[i].FieldType));
            return result;
        }
    }
}
