using MagiCloudController.Data;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace MagiCloud.Connect.Common.Models
{
	/// <summary>
	/// A kitchen hood: its products (the extract part and any supply device), systems, airflows and
	/// placement. Stored as JSON on its parts, so that it can be inserted again.
	/// </summary>
	public class KitchenHood
	{
		public SelectionToolProductDatas SelectionToolProductDatas { get; set; } = new SelectionToolProductDatas();
		public string UserCode { get; set; }
		public string SupplySystemID { get; set; }
		public string ExtractSystemID { get; set; }
		public double SupplyAirflow { get; set; }
		public double ExtractAirflow { get; set; }
		public double TopLevelOfTheHood { get; set; }
		public bool IncludesSupplyDevice { get; set; }
		public bool AddHoodText { get; set; }
		public Point3D Position { get; set; }
		public Vector3D Direction { get; set; }
		public Vector3D Normal { get; set; }
	}

	public class SelectionToolProductDatas
	{
		public List<SelectionToolProductData> ProductDataList { get; set; } = new List<SelectionToolProductData>();
	}
}
