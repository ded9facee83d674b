// Stand-in for the data classes of MagiCloudController: the product chosen in the selection tool,
// the connection settings, and the readers and writers of its product database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using MagiCloudController.Interfaces;
using MagiQpd;
using MagiQpdSrv;

namespace MagiCloudController.Interfaces
{
    public interface IProductData
    {
        string ClassName { get; }
        string ProductID { get; }
        string VariantID { get; }
    }
}

namespace MagiCloudController.Data
{
    public class SelectionToolProductData : IProductData
    {
        public uint PartClassID { get; set; }
        public string PartClassName { get; set; }
        public uint ClassID { get; set; }
        public string ClassName { get; set; }
        public string ProductID { get; set; }
        public string VariantID { get; set; }
        /// <summary>The product database of the product (see MagiCloudController.Utils.QPD.QpdWriter).</summary>
        [IgnoreDataMember]
        public MemoryStream QpdStream { get; set; }

        /// <summary>The product database as bytes, the form in which the product data is serialized.</summary>
        public byte[] Qpd
        {
            get { return QpdStream?.ToArray(); }
            set { QpdStream = value == null ? null : new MemoryStream(value); }
        }
        public List<ProductModification> Modifications { get; set; } = new List<ProductModification>();
    }

    /// <summary>The attributes the user gave a product, by the ID of the product they apply to.</summary>
    public class ProductModification
    {
        public string OriginalID { get; set; }
        public List<ProductAttribute> ProductAttributes { get; set; } = new List<ProductAttribute>();
    }

    public class ProductAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class PresentationUnits
    {
        public unitId DpUnit { get; set; }
        public unitId qvUnit { get; set; }
        public unitId VeUnit { get; set; }
    }

    /// <summary>What the calling application tells the selection tool and the product-data handler.</summary>
    public class MagiCloudConnectionInfo
    {
        public string Application { get; set; }
        public string AppVersion { get; set; }
        public string PluginVersion { get; set; }
        public string Language { get; set; }
        public string MarketArea { get; set; }
        public bool CreateFamilyDatabase { get; set; }
        public bool CreateSizeDatabase { get; set; }
        public PresentationUnits VentilationUnits { get; set; }
        public PresentationUnits PipingUnits { get; set; }
        public PresentationUnits RadiatorUnits { get; set; }
        public List<string> ManufacturerFilter { get; set; }
    }

    /// <summary>Reads attributes of one product from a product-database stream.</summary>
    public static class QbaseHandler
    {
        public static List<CConnectionPortSizes> GetConnectionPortSizes(MemoryStream qpdStream, uint classId, string productId)
        {
            var ports = (CConnectionPortSizes[])Read(qpdStream, classId, productId, 1700);
            return ports == null ? new List<CConnectionPortSizes>() : ports.ToList();
        }

        /// <summary>Writes the product's quantity model to a temporary file; null when it has none.</summary>
        public static string GetQmodel(MemoryStream qpdStream, uint classId, string productId)
        {
            string model = (string)Read(qpdStream, classId, productId, 1800);
            if (model == null)
                return null;
            string file = Path.Combine(Path.GetTempPath(), productId + ".qmodel");
            File.WriteAllText(file, model);
            return file;
        }

        private static object Read(MemoryStream qpdStream, uint classId, string productId, int attributeId)
        {
            var file = new Qbase.CQbaseFile();
            object value = null;
            if (file.readStreamBuffer(qpdStream) && file.fetchEqualRec(classId, productId))
                value = file.getStruct(attributeId, eaid.TryGetComplexTypeForAttribute(attributeId, true));
            file.closeDatabase();
            return value;
        }
    }
}

namespace MagiCloudController.Utils
{
    public static class TypeConversion
    {
        public static List<TOut> ConvertCollectionToCollectionOf<TIn, TOut>(List<TIn> collection) where TIn : TOut
        {
            return collection.Select(item => (TOut)item).ToList();
        }
    }
}

namespace MagiCloudController.Utils.QPD
{
    /// <summary>
    /// Writes products as a product-database stream that Qbase.CQbaseFile reads: one line each,
    /// class ID, product ID, variant ID and the numbered attributes, separated by tabs.
    /// </summary>
    public static class QpdWriter
    {
        /// <param name="products">Lines of products.txt, split at tabs.</param>
        public static MemoryStream Write(IEnumerable<string[]> products)
        {
            var text = new StringBuilder();
            foreach (string[] p in products)
                text.Append(p[2]).Append('\t').Append(p[4]).Append('\t').Append(p[5])
                    .Append(string.Concat(p.Skip(6).Where(a => char.IsDigit(a[0])).Select(a => "\t" + a))).Append('\n');
            return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
        }
    }
}
