using BelviLix.Plugins;
using MagiCloud.Connect.Common.Models;
using MagiCloudController.Data;
using System;
using System.Collections.Generic;

namespace MagiCloud.Connect.Common.ViewModels
{
	/// <summary>
	/// The distribution-box dialog: the user picks the system and the top level of the box.
	/// </summary>
	public class DistributionBoxVM
	{
		private readonly SelectionToolProductData productData;

		public DistributionBoxVM(string title, SelectionToolProductData productData, Utils.PluginPlatform platform, List<BelviLixProjectSystem> systems)
		{
			Title = title;
			this.productData = productData;
			Systems = systems;
		}

		public string Title { get; }

		public List<BelviLixProjectSystem> Systems { get; }

		public BelviLixProjectSystem SelectedSystem { get; set; }

		public double TopLevel { get; set; }

		public Action CloseWindow { get; set; }

		public bool DialogResult { get; private set; }

		public DistributionBoxModel CurrentDistBox { get; private set; }

		/// <summary>
		/// OK: the box is accepted when a system is chosen.
		/// </summary>
		public void Accept()
		{
			CurrentDistBox = new DistributionBoxModel { Data = productData, BelviLixSystem = SelectedSystem, TopLevel = TopLevel };
			DialogResult = SelectedSystem != null;
			CloseWindow?.Invoke();
		}

		public void Cancel()
		{
			DialogResult = false;
			CloseWindow?.Invoke();
		}
	}
}
