/*
 * Adds the AutoCAD ribbon button list, empty at construction, which CreateRibbon turns into
 * buttons.
 */
using MagiCloud.Connect.Common;
using System.Collections.Generic;

namespace MagiCloud.Connect.AutoCAD
{
	public class AutoCADUISettings : UISettings
    {
        public AutoCADUISettings() : base()
        {
            Buttons = new List<AutoCADButton>();
        }

        public List<AutoCADButton> Buttons { get; set; }
    }
}
