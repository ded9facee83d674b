// Stand-in for AutoCAD's ribbon customization: the ribbon tabs of a menu file and the workspaces
// that show them.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Autodesk.AutoCAD.Customization
{
    public class RibbonRoot
    {
        public List<RibbonTabSource> RibbonTabSources { get; } = new List<RibbonTabSource>();

        public RibbonTabSource FindTabWithAlias(string alias)
        {
            return RibbonTabSources.FirstOrDefault(t => t.Aliases.Contains(alias));
        }
    }

    public class RibbonTabSource
    {
        public RibbonTabSource(RibbonRoot root)
        {
        }

        public string Name { get; set; }

        public string Id { get; set; }

        public string Text { get; set; }

        public StringCollection Aliases { get; } = new StringCollection();
    }

    public class Workspace
    {
        public string Name { get; set; }

        public WSRibbonRoot WorkspaceRibbonRoot { get; } = new WSRibbonRoot();
    }

    public class WSRibbonRoot
    {
        public List<WSRibbonTabSourceReference> WorkspaceTabs { get; } = new List<WSRibbonTabSourceReference>();
    }

    /// <summary>A workspace's reference to a ribbon tab, by the tab's Id.</summary>
    public class WSRibbonTabSourceReference
    {
        public string TabId { get; set; }

        public WSRibbonRoot Parent { get; private set; }

        public static WSRibbonTabSourceReference Create(RibbonTabSource tab)
        {
            return new WSRibbonTabSourceReference { TabId = tab.Id };
        }

        public void SetParent(WSRibbonRoot parent)
        {
            Parent = parent;
        }
    }
}
