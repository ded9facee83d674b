// Stand-in for the MagiCloud product selection tool (a window in which the user picks a product):
// it lists the products of products.txt of the asked class and reads the chosen product ID from
// its input; an empty line or the end of the input cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagiCloudController.Data;
using MagiCloudController.UIData;
using MagiCloudController.Utils.QPD;
using MagiCloudController;

namespace MagiCloudController
{
    public static class SelectionTool
    {
        /// <summary>Where the user's choice is read from.</summary>
        public static TextReader Input { get; set; } = Console.In;

        /// <summary>Returns the chosen product of the class, or null when the user cancels.</summary>
        /// <param name="jsonData">Data the calling application hands to the tool, such as duct airflows.</param>
        public static SelectionToolProductData SelectProduct(string className, string jsonData)
        {
            string[] p = SelectionToolWindow.Show(Products().Where(r => r[3] == className).ToList(), className, jsonData, Input);
            if (p == null)
                return null;
            var data = new SelectionToolProductData
            {
                PartClassID = uint.Parse(p[0]),
                PartClassName = p[1],
                ClassID = uint.Parse(p[2]),
                ClassName = p[3],
                ProductID = p[4],
                VariantID = p[5],
                QpdStream = QpdWriter.Write(new[] { p })
            };
            var modification = new ProductModification { OriginalID = p[4] };
            foreach (string attribute in p.Skip(6).Where(a => !char.IsDigit(a[0])))
            {
                int eq = attribute.IndexOf('=');
                modification.ProductAttributes.Add(new ProductAttribute { Name = attribute.Substring(0, eq), Value = attribute.Substring(eq + 1) });
            }
            data.Modifications.Add(modification);
            return data;
        }

        /// <summary>The lines of products.txt (beside this assembly), split at tabs.</summary>
        internal static List<string[]> Products()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(SelectionTool).Assembly.Location), "products.txt");
            return File.ReadAllLines(file).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t')).ToList();
        }
    }
}

namespace MagiCloudController.ProductRequirement
{
    /// <summary>Completes a product's data for the calling application.</summary>
    public static class ProductDataHandler
    {
        /// <summary>A size database holds every size of the product's class, not only the chosen one.</summary>
        public static void FinalizeData(MagiCloudConnectionInfo connection, SelectionToolProductData data)
        {
            if (connection.CreateSizeDatabase)
                data.QpdStream = QpdWriter.Write(SelectionTool.Products().Where(p => p[2] == data.ClassID.ToString()));
        }
    }
}

namespace MagiCloudController.UIData
{
    /// <summary>The tool's window, as text: the products to choose from and the answer.</summary>
    public static class SelectionToolWindow
    {
        public static string[] Show(List<string[]> products, string className, string jsonData, TextReader input)
        {
            Console.WriteLine("MagiCloud: products of class " + className + (string.IsNullOrEmpty(jsonData) ? "" : " for " + jsonData));
            foreach (string[] p in products)
                Console.WriteLine("  " + p[4] + " (" + p[5] + ")");
            Console.WriteLine("MagiCloud: product ID (empty cancels):");
            string id = input.ReadLine()?.Trim();
            string[] chosen = products.FirstOrDefault(p => p[4] == id);
            Console.WriteLine(chosen == null ? "MagiCloud: no product chosen." : "MagiCloud: chosen " + id);
            return chosen;
        }
    }
}
