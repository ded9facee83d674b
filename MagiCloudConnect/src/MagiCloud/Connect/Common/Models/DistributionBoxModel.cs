using BelviLix.Plugins;
using MagiCloudController.Data;

namespace MagiCloud.Connect.Common.Models
{
	/// <summary>
	/// A distribution box to insert: the product, the system it joins and its top level.
	/// </summary>
	public class DistributionBoxModel
	{
		public SelectionToolProductData Data { get; set; }
		public BelviLixProjectSystem BelviLixSystem { get; set; }
		public double TopLevel { get; set; }
	}
}
