// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices.Application: main window, modal
// windows and menu loading. The menus are the plain XML files of Customization/CustomizationSection.cs;
// the main menu is the file named by the system variable MENUNAME plus ".cuix". Partial.
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Customization;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static partial class Application
    {
        /// <summary>
        /// The host's input: the host reads command names from it, and editor prompts read their
        /// answers from the next lines. The host sets it to the console's input.
        /// </summary>
        public static TextReader Input { get; set; } = Console.In;

        /// <summary>Where the host prints what it does (the command line of AutoCAD).</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window();

        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition)
        {
            Output.WriteLine("Modal window: " + window.GetType().FullName);
            return window.ShowDialog();
        }

        private static string MainMenuFile => (string)Core.Application.GetSystemVariable("MENUNAME") + ".cuix";

        /// <summary>Loads a menu file as the main menu and prints its ribbon tabs.</summary>
        public static void LoadMainMenu(string file)
        {
            CustomizationSection cs = new CustomizationSection(file, false);
            Core.Application.SetSystemVariable("MENUNAME", Path.ChangeExtension(file, null));
            Output.WriteLine("Main menu loaded: " + file + Describe(cs));
        }

        /// <summary>
        /// Adds a partial menu file to the main menu and loads it; a file that is already loaded is
        /// not loaded again (false), so changes to it show only after it is unloaded.
        /// </summary>
        public static bool LoadPartialMenu(string file)
        {
            if (!File.Exists(file))
            {
                Output.WriteLine("Cannot load partial menu " + file + ": file not found.");
                return false;
            }
            CustomizationSection main = new CustomizationSection(MainMenuFile, false);
            if (main.PartialCuiFiles.Any(f => SamePath(f, file)))
                return false;
            CustomizationSection partial = new CustomizationSection(file, false);
            main.PartialCuiFiles.Add(file);
            main.Save();
            Output.WriteLine("Partial menu loaded: " + file + Describe(partial));
            return true;
        }

        /// <summary>Removes a partial menu file from the main menu; false when it was not loaded.</summary>
        public static bool UnloadPartialMenu(string file)
        {
            CustomizationSection main = new CustomizationSection(MainMenuFile, false);
            if (main.PartialCuiFiles.RemoveAll(f => SamePath(f, file)) == 0)
                return false;
            main.Save();
            Output.WriteLine("Partial menu unloaded: " + file);
            return true;
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals(a.Replace('\\', '/'), b.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        private static string Describe(CustomizationSection cs)
        {
            return " (menu group " + cs.MenuGroup.Name + "; ribbon tabs: " +
                string.Join(", ", cs.MenuGroup.RibbonRoot.RibbonTabSources.Select(
                    t => t.Text + " [" + string.Join(",", t.Aliases.Cast<string>()) + "]")) + ")";
        }
    }
}
