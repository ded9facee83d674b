// Stand-in for AutoCAD's menu files (.cuix). A real .cuix is a zip package; here a menu file is one
// plain XML file, read and written by this class:
//   <CustomizationSection>
//     <MenuGroup Name="..."><RibbonRoot>
//       <RibbonTabSource Id="..." Name="..." Text="..."><Alias>...</Alias></RibbonTabSource>
//     </RibbonRoot></MenuGroup>
//     <Workspaces><Workspace Name="..."><WorkspaceRibbonRoot><WorkspaceTab TabId="..." /></WorkspaceRibbonRoot></Workspace></Workspaces>
//     <PartialCuiFiles><PartialCuiFile>path</PartialCuiFile></PartialCuiFiles>
//   </CustomizationSection>
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        private readonly string file;

        /// <summary>Reads a menu file; a missing file throws.</summary>
        public CustomizationSection(string menuFile, bool create)
        {
            file = menuFile;
            MenuGroup = new MenuGroup { Name = Path.GetFileNameWithoutExtension(menuFile.Replace('\\', '/')) };
            XElement root = XDocument.Load(menuFile).Root;
            XElement group = root.Element("MenuGroup");
            if (group != null)
            {
                MenuGroup.Name = (string)group.Attribute("Name") ?? MenuGroup.Name;
                foreach (XElement t in group.Elements("RibbonRoot").Elements("RibbonTabSource"))
                {
                    RibbonTabSource tab = new RibbonTabSource(MenuGroup.RibbonRoot)
                    {
                        Id = (string)t.Attribute("Id"),
                        Name = (string)t.Attribute("Name"),
                        Text = (string)t.Attribute("Text")
                    };
                    tab.Aliases.AddRange(t.Elements("Alias").Select(a => a.Value).ToArray());
                    MenuGroup.RibbonRoot.RibbonTabSources.Add(tab);
                }
            }
            foreach (XElement w in root.Elements("Workspaces").Elements("Workspace"))
            {
                Workspace workspace = new Workspace { Name = (string)w.Attribute("Name") };
                foreach (XElement r in w.Elements("WorkspaceRibbonRoot").Elements("WorkspaceTab"))
                    workspace.WorkspaceRibbonRoot.WorkspaceTabs.Add(new WSRibbonTabSourceReference { TabId = (string)r.Attribute("TabId") });
                Workspaces.Add(workspace);
            }
            PartialCuiFiles.AddRange(root.Elements("PartialCuiFiles").Elements("PartialCuiFile").Select(p => p.Value));
        }

        public MenuGroup MenuGroup { get; }

        public List<Workspace> Workspaces { get; } = new List<Workspace>();

        public PartialCuiFileCollection PartialCuiFiles { get; } = new PartialCuiFileCollection();

        public Workspace getWorkspace(string name)
        {
            return Workspaces.FirstOrDefault(w => w.Name == name);
        }

        /// <summary>Writes the menu back to its file.</summary>
        public bool Save()
        {
            new XElement("CustomizationSection",
                new XElement("MenuGroup", new XAttribute("Name", MenuGroup.Name),
                    new XElement("RibbonRoot", MenuGroup.RibbonRoot.RibbonTabSources.Select(t =>
                        new XElement("RibbonTabSource",
                            new XAttribute("Id", t.Id ?? ""), new XAttribute("Name", t.Name ?? ""), new XAttribute("Text", t.Text ?? ""),
                            t.Aliases.Cast<string>().Select(a => new XElement("Alias", a)))))),
                new XElement("Workspaces", Workspaces.Select(w =>
                    new XElement("Workspace", new XAttribute("Name", w.Name ?? ""),
                        new XElement("WorkspaceRibbonRoot", w.WorkspaceRibbonRoot.WorkspaceTabs.Select(r =>
                            new XElement("WorkspaceTab", new XAttribute("TabId", r.TabId ?? ""))))))),
                new XElement("PartialCuiFiles", PartialCuiFiles.Select(p => new XElement("PartialCuiFile", p))))
                .Save(file);
            return true;
        }
    }

    /// <summary>The paths of the partial menu files that a main menu loads.</summary>
    public class PartialCuiFileCollection : List<string>
    {
    }

    public class MenuGroup
    {
        public string Name { get; set; }

        public RibbonRoot RibbonRoot { get; } = new RibbonRoot();
    }
}
