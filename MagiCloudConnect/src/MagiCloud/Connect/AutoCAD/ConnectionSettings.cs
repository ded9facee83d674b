/*
 * Gives the connection defaults that AutoCADButton creates for each button: a fixed application,
 * version and en-GB language, an empty plugin version and market area, and a family database but
 * no size database.
 */
using MagiQpdSrv;
using MagiCloudController.Data;

namespace MagiCloud.Connect.AutoCAD
{
	public class ConnectionSettings : MagiCloudConnectionInfo
    {
        public ConnectionSettings() : base()
        {
            Application = "belvilix";
            AppVersion = "MC181";
            PluginVersion = string.Empty;
            Language = "en-GB";
            MarketArea = string.Empty;
            CreateFamilyDatabase = true;
            CreateSizeDatabase = false;
            VentilationUnits = new PresentationUnits()
            {
                DpUnit = unitId.u_Pa,
                qvUnit = unitId.u_lps,
                VeUnit = unitId.u_mps
            };
            // Piping gets its own PresentationUnits instance with the same units as ventilation,
            // so changing one leaves the other unchanged.
            PipingUnits = new PresentationUnits()
            {
                DpUnit = unitId.u_Pa,
                qvUnit = unitId.u_lps,
                VeUnit = unitId.u_mps
            };
            RadiatorUnits = null;
            ManufacturerFilter = null;
        }
    }
}
