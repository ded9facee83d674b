using MagiCloud.Connect.Common.Models;
using MagiCloudController;
using MagiCloudController.Data;
using MagiQpdSrv;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace MagiCloud.Connect.Common.Product
{
	/// <summary>
	/// The product-selection flow every plug-in shares; the plug-in inserts the products.
	/// </summary>
	public abstract class ProductSelectionBase
	{
		protected CommonSettings settings;

		/// <summary>
		/// Data handed to the selection tool, such as the airflows of the selected ducts.
		/// </summary>
		protected string jsonData;

		protected ProductSelectionBase(CommonSettings settings)
		{
			this.settings = settings;
		}

		public CommonSettings Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// Runs one selection: the user chooses a product of the current button's class in the
		/// MagiCloud selection tool, and it is inserted. A kitchen hood is made from the product's
		/// attributes. False when the user chooses none.
		/// </summary>
		public virtual bool Initialize()
		{
			UpdateConnectionInfo();
			SelectionToolProductData productData = SelectionTool.SelectProduct(settings.CurrentButton.ClassName, jsonData);
			if (productData == null)
				return false;

			FinalizeProductDataDataStream(productData);
			if ((partClassId)productData.PartClassID == partClassId.MagiQpd_partclass_kitchen_hood)
				InsertHoodOf(productData);
			else
				InsertProduct(productData);
			return true;
		}

		private void InsertHoodOf(SelectionToolProductData productData)
		{
			KitchenHood hood = new JObject(productData.Modifications.SelectMany(m => m.ProductAttributes)
				.Select(a => new JProperty(a.Name, a.Value))).ToObject<KitchenHood>();
			hood.SelectionToolProductDatas.ProductDataList.Add(productData);
			InsertHood(hood);
		}

		/// <summary>
		/// Inserts again the kitchen hoods that the user picks among the placed ones, where they are.
		/// </summary>
		public void InsertSelectedHoods()
		{
			List<KitchenHood> hoods = GetSelectedProductsData<KitchenHood>("Select kitchen hoods");
			if (hoods == null)
				return;
			foreach (KitchenHood hood in hoods)
				InsertHood(hood, true);
		}

		protected abstract void InsertProduct(SelectionToolProductData productData);

		protected abstract void InsertHood(KitchenHood hood, bool isImport = false);

		protected abstract List<T> GetSelectedProductsData<T>(string prompt);

		protected abstract void FinalizeProductDataDataStream(SelectionToolProductData productData);

		protected abstract void UpdateConnectionInfo();
	}
}
