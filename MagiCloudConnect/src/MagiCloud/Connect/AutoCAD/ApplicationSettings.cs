/*
 * Holds the AutoCAD plugin's settings. Construction starts an update check and names the cache
 * folder after the executing assembly's version. The active ribbon button is also exposed as the
 * base class's current button.
 */
using MagiCloud.Connect.Common;
using System.Reflection;

namespace MagiCloud.Connect.AutoCAD
{
	public class ApplicationSettings : CommonSettings
	{
		public ApplicationSettings() : base()
		{
			PluginUpdater = new UpdateChecker("mcaca", "MagiCloud Connect", "MagiCloud Connect", "CurrentGuidForMcAca");
			PluginUpdater.CheckUpdate();
			CacheFolder = $"MagiCloud Connect AutoCAD {Common.Utils.GetVersionNumber(Assembly.GetExecutingAssembly())}";
		}

		public AutoCADUISettings AutoCADSettings { get; set; }

		/// <summary>
		/// Current selected ribbon button.
		/// </summary>
		public AutoCADButton ActiveButton { get; set; }

		/// <summary>
		/// Returns the same object as ActiveButton, so assigning ActiveButton also changes
		/// CurrentButton.
		/// </summary>
		public override Button CurrentButton => ActiveButton;

		/// <summary>
		/// XRecord key for MagiCloudController Settings.
		/// </summary>
		public string XRecordKey { get; set; }
	}
}
