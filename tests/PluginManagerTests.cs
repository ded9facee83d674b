/*
 * Exercises the AutoCAD plugin manager: adding its ribbon tab to the main menu, loading add-ons
 * registered in the registry, and setting the thread culture from the stored language. The
 * constructor writes a minimal main menu file with a Drafting workspace, points MENUNAME and the
 * user and machine registry roots at test locations, and captures Application.Output; Dispose
 * undoes each of these steps. Add-ons are registered with AddOn and count as loaded when the
 * captured output has a "Module loaded:" line for their file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using BelviLix.PluginManager.PluginManagerLoaderNorraRex;
using BelviLix.PluginManager.PluginManagerWPF.Models;
using Microsoft.Win32;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests
{
    // Each test has its own main menu, files and registry keys (Software\PluginManagerTests), removed afterwards.
    [Collection("AutoCAD stand-in")]
    public class PluginManagerTests : IDisposable
    {
        /// <summary>
        /// The registry roots for both hives sit under this key, so Dispose can remove them with
        /// one call per hive.
        /// </summary>
        private const string Root = "Software\\PluginManagerTests";
        private const SettingsStorage.PluginStatus Enabled = SettingsStorage.PluginStatus.Enabled;
        /// <summary>
        /// A fresh folder for each test instance keeps the files of different tests apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "PluginManagerTests" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter previousOutput = Application.Output;

        public PluginManagerTests()
        {
            Directory.CreateDirectory(dir);
            // The main menu has a single workspace, Drafting, whose ribbon tabs the Initialize
            // test checks.
            File.WriteAllText(Path.Combine(dir, "acad.cuix"), "<CustomizationSection><Workspaces><Workspace Name=\"Drafting\" /></Workspaces></CustomizationSection>");
            // MENUNAME holds the path without an extension; the Initialize test later reads
            // acad.cuix from this folder.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("MENUNAME", Path.Combine(dir, "acad"));
            HostApplicationServices.Current.UserRegistryProductRootKey = Root + "\\User";
            HostApplicationServices.Current.MachineRegistryProductRootKey = Root + "\\Machine";
            // An empty machine Applications key exists from the start, so the machine side has a
            // key to search even when no add-on is registered there.
            Registry.LocalMachine.CreateSubKey(Root + "\\Machine\\Applications").Close();
            Application.Output = output;
        }

        public void Dispose()
        {
            Application.Output = previousOutput;
            Registry.CurrentUser.DeleteSubKeyTree(Root, false);
            Registry.LocalMachine.DeleteSubKeyTree(Root, false);
            Directory.Delete(dir, true);
        }

        // Registers an add-on as an installer does; Mono's registry is case-sensitive in value names,
        // so the loader value is written as the code reads it.
        private string AddOn(RegistryKey hive, string side, string app, string description, string fileName)
        {
            string file = Path.Combine(dir, fileName);
            // An empty file is enough to give the loader an existing path; a file that already
            // exists, such as the saved assembly, is kept.
            if (!File.Exists(file))
                File.WriteAllText(file, "");
            using (RegistryKey key = hive.CreateSubKey(Root + "\\" + side + "\\Applications\\" + app))
            {
                key.SetValue("DESCRIPTION", description);
                key.SetValue("loader", file);
            }
            return file;
        }

        /// <summary>
        /// The trailing newline makes the match exact, so one path is not counted as loaded because
        /// of another path that starts with it.
        /// </summary>
        private bool Loaded(string module) => output.ToString().Contains("Module loaded: " + module + Environment.NewLine);

        [Fact]
        public void InitializeAddsTheRibbonTabToTheMainMenuOnce()
        {
            // Under Mono, LoadCui (after the tab is added) cannot load its WPF message box and throws.
            Record.Exception(() => new AutoCADPluginManager().Initialize());
            // The second call must not add the tab again: the checks below expect exactly one tab
            // source and one workspace tab.
            Record.Exception(() => new AutoCADPluginManager().Initialize());

            // The menu is read back from the file, so the tab must have been saved to disk.
            var main = new CustomizationSection(Path.Combine(dir, "acad.cuix"), false);
            RibbonTabSource tab = Assert.Single(main.MenuGroup.RibbonRoot.RibbonTabSources, t => t.Aliases.Contains("ID_MAGIPLUGINS"));
            Assert.Equal("BelviLix Plugins", tab.Text);
            Assert.Single(main.getWorkspace("Drafting").WorkspaceRibbonRoot.WorkspaceTabs, r => r.TabId == "BELVILIXPLUGINS");
        }

        [Fact]
        public void LoadPluginLoadsTheAddOnFoundByTheFirstWordAndReloadsThePluginsMenu()
        {
            string menu = Path.Combine(dir, "PluginManager.cuix"), other = Path.Combine(dir, "other.cuix");
            // The manager's own partial menu is copied from the folder of its assembly, and an
            // unrelated second menu is loaded beside it.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(AutoCADPluginManager).Assembly.Location), "PluginManager.cuix"), menu);
            File.WriteAllText(other, "<CustomizationSection />");
            Application.LoadPartialMenu(menu);
            Application.LoadPartialMenu(other);
            // Output from the setup loads is cleared, so only what LoadPlugin prints is checked.
            output.GetStringBuilder().Clear();
            string name = "DuctTools" + Guid.NewGuid().ToString("N");
            // An empty assembly is saved to disk under a unique name, so it is loaded from a real
            // .dll and can be found afterwards as a non-dynamic assembly.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
            builder.DefineDynamicModule(name, name + ".dll");
            builder.Save(name + ".dll");
            AddOn(Registry.CurrentUser, "User", "DuctTools", "Duct tools", name + ".dll");

            // "Duct_Tools 2" is cut at the underscore to "Duct", which finds the DuctTools add-on,
            // and LoadPlugin reports true.
            Assert.True(new ACADPluginLoader().LoadPlugin("Duct_Tools 2", Enabled));

            Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic && a.GetName().Name == name);
            // Only the plugin manager's partial menu is unloaded and loaded again; the other
            // menu's path never appears in the output.
            Assert.Contains("Partial menu unloaded: " + menu, output.ToString());
            Assert.Contains("Partial menu loaded: " + menu, output.ToString());
            Assert.DoesNotContain(other, output.ToString());
        }

        [Fact]
        public void LoadPluginDoesNotLoadAnAddOnThatIsNotEnabled()
        {
            string arx = AddOn(Registry.CurrentUser, "User", "DuctTools", "Duct tools", "DuctTools.arx");

            // With status Disabled, the matching add-on is not loaded.
            new ACADPluginLoader().LoadPlugin("Duct", SettingsStorage.PluginStatus.Disabled);

            Assert.False(Loaded(arx));
        }

        [Theory]
        [InlineData("Duct Tools_2", true)]
        [InlineData("DuctTools", false)]
        public void TheAddOnNameIsCutAtSpaceOrUnderscore(string pluginName, bool loaded)
        {
            string arx = AddOn(Registry.CurrentUser, "User", "DuctUnit", "Duct unit", "DuctUnit.arx");

            // "Duct Tools_2" is cut at the space to "Duct" and finds DuctUnit; "DuctTools" has no
            // space or underscore, stays whole and finds nothing.
            new ACADPluginLoader().LoadPlugin(pluginName, Enabled);

            Assert.Equal(loaded, Loaded(arx));
        }

        [Fact]
        public void TheMachineKeyIsSearchedOnlyWhenTheUserKeyHasNoMatch()
        {
            string user = AddOn(Registry.CurrentUser, "User", "DuctUser", "Duct tools", "DuctUser.arx");
            string machine = AddOn(Registry.LocalMachine, "Machine", "DuctMachine", "Duct tools", "DuctMachine.arx");
            string fan = AddOn(Registry.LocalMachine, "Machine", "FanMachine", "Fan tools", "FanMachine.arx");
            var loader = new ACADPluginLoader();

            // Duct is found in the user key, so the machine key's Duct add-on is never loaded; Fan
            // is registered only under the machine key and is found there.
            loader.LoadPlugin("Duct", Enabled);
            loader.LoadPlugin("Fan", Enabled);

            Assert.True(Loaded(user));
            Assert.False(Loaded(machine));
            Assert.True(Loaded(fan));
        }

        [Fact]
        public void TheCultureIsSetFromTheStoredLanguageAndRestored()
        {
            // Records whether the settings key existed and which key to delete afterwards: the
            // whole parent if it had to be created, otherwise only the settings key.
            bool existed = Registry.CurrentUser.OpenSubKey(SettingsStorage.RegistryPath) != null;
            string created = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Welvidor Oy") == null ? "SOFTWARE\\Welvidor Oy" : SettingsStorage.RegistryPath;
            object previous;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsStorage.RegistryPath))
            {
                previous = key.GetValue("InterfaceLng");
                // The loader maps the stored code 1513 to de.
                key.SetValue("InterfaceLng", 1513);
            }
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Creating the loader is enough to set both the UI culture and the culture from
                // the stored code.
                var loader = new ACADPluginLoader();
                Assert.Equal("de", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("de", Thread.CurrentThread.CurrentCulture.Name);

                // Restore puts back the UI culture that was current before the loader was created.
                loader.Restore();
                Assert.Equal(before, Thread.CurrentThread.CurrentUICulture);
            }
            finally
            {
                // The registry value is put back exactly as it was: deleted if there was none,
                // otherwise rewritten with its earlier value.
                Thread.CurrentThread.CurrentUICulture = before;
                if (!existed)
                    Registry.CurrentUser.DeleteSubKeyTree(created, false);
                else using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsStorage.RegistryPath))
                    if (previous == null) key.DeleteValue("InterfaceLng"); else key.SetValue("InterfaceLng", previous);
            }
        }
    }
}
