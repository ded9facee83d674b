using MagiCloud.Connect.Common;
using MagiCloudController.Data;

namespace MagiCloud.Connect.AutoCAD
{
	/// <summary>
	/// Ribbon items setting.
	/// </summary>
	public class AutoCADButton : Button
    {
        public AutoCADButton() : base()
        {
            // Each button starts with default connection settings, so ConnSettings is not null
            // before it is configured.
            ConnSettings = new ConnectionSettings();
        }

        /// <summary>
        /// Gets or sets connection settings that corresponds to current ribbon item.
        /// </summary>
        public ConnectionSettings ConnSettings { get; set; }     
    }
}
