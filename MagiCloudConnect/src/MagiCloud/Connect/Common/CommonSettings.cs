using MagiQpdSrv;
using System.Collections.Generic;

namespace MagiCloud.Connect.Common
{
	/// <summary>
	/// Settings every MagiCloud Connect plug-in has; the plug-in's own settings derive from it.
	/// </summary>
	public class CommonSettings
	{
		public string AppName { get; set; }

		public string CacheFolder { get; set; }

		public UpdateChecker PluginUpdater { get; set; }

		/// <summary>
		/// The button the current product selection runs for; the plug-in's settings name it.
		/// </summary>
		public virtual Button CurrentButton => null;
	}

	/// <summary>
	/// Ribbon settings: the tabs that get the plug-in's panel, and the panel's title.
	/// </summary>
	public class UISettings
	{
		public List<string> TabNames { get; set; } = new List<string>();

		public string RibbonName { get; set; }
	}

	/// <summary>
	/// A ribbon button: the product class it selects, and the command it sends.
	/// </summary>
	public class Button
	{
		public string Text { get; set; }

		public string ClassName { get; set; }

		public string Command { get; set; }

		/// <summary>
		/// Whether products are inserted through the BelviLix install commands.
		/// </summary>
		public bool UseBelviLix { get; set; }

		/// <summary>
		/// The part classes whose products use this button's settings.
		/// </summary>
		public List<PartProperty> PartProperties { get; set; } = new List<PartProperty>();
	}

	public class PartProperty
	{
		public partClassId PartClass { get; set; }
	}
}
