using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace MagiCloud.Connect.Common
{
	/// <summary>
	/// Asks the update service for the newest version of a plug-in and tells the user when it is newer
	/// than the running one.
	/// </summary>
	public class UpdateChecker
	{
		/// <summary>
		/// The update service; it answers GET {ServiceUrl}{plug-in ID}?key={version key} with the
		/// newest version number. It points at this machine.
		/// </summary>
		public static string ServiceUrl { get; set; } = "http://localhost:8735/updates/";

		private readonly string pluginId;
		private readonly string productName;
		private readonly string title;
		private readonly string versionKey;

		public UpdateChecker(string pluginId, string productName, string title, string versionKey)
		{
			this.pluginId = pluginId;
			this.productName = productName;
			this.title = title;
			this.versionKey = versionKey;
		}

		/// <summary>
		/// True when a newer version is found; false also when the service does not answer.
		/// </summary>
		public bool CheckUpdate()
		{
			string newest;
			try
			{
				WebRequest request = WebRequest.Create(ServiceUrl + pluginId + "?key=" + Uri.EscapeDataString(versionKey));
				request.Timeout = 5000;
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					newest = reader.ReadToEnd().Trim();
			}
			catch (WebException)
			{
				return false;
			}

			Version version;
			if (!Version.TryParse(newest, out version) || version <= Assembly.GetExecutingAssembly().GetName().Version)
				return false;
			Utils.ShowInfoMessage(title, string.Format("{0} {1} is available.", productName, version));
			return true;
		}
	}
}
