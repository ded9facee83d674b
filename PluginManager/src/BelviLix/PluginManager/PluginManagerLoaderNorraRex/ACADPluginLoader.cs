/*
 * Loads plugin files into AutoCAD and refreshes the ribbon menu that shows them. The constructor
 * stores the ACAD platform and HVAC issue in the static SettingsPluginMgr settings and switches
 * the thread culture to the configured UI language. The fields remember the earlier culture so
 * Restore can switch back. LoadPlugin looks up file paths in the registry, first in the user hive
 * and then in the machine hive. It loads each path with a .dll or .arx extension, then reloads
 * every partial menu that holds the ID_MAGIPLUGINS tab, using the host culture while it does so.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using BelviLix.PluginManager.PluginManagerWPF;
using System.Windows;
using Microsoft.Win32;
using BelviLix.PluginManager.PluginManagerWPF.Services;
using System.Reflection;
using System.IO;
using BelviLix.PluginManager.PluginManagerLib;
using BelviLix.PluginManager.PluginManagerWPF.Models;

namespace BelviLix.PluginManager.PluginManagerLoaderNorraRex
{
    public class ACADPluginLoader : PluginLoader
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the culture that was
        /// active before the constructor changes it.
        /// </summary>
        private CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        private CultureInfo prevUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

        public ACADPluginLoader()
		{
			// These are static assignments, so every later reader of SettingsPluginMgr sees the
			// ACAD platform and HVAC issue.
			SettingsPluginMgr.Platform = SettingsStorage.Platform.ACAD;
            SettingsPluginMgr.Issue = BelviLix.PluginManager.PluginManagerWPF.Models.SettingsStorage.Issue.HVAC;
            SettingsStorage storage = new SettingsStorage();
            int codePage = storage.GetUILanguage("SOFTWARE\\Welvidor Oy\\BelviLix");
            // An empty culture code means no language is configured, and the thread culture stays
            // unchanged.
            string culCode = SettingsStorage.GetLanguageCode(codePage);
            if (string.Empty != culCode)
            {
                // An unknown culture name makes the CultureInfo constructor throw; the exception
                // is ignored so the host culture stays in effect.
                try
                {
                    CultureInfo culture = new CultureInfo(culCode);
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Puts back the culture captured when the loader was created and ignores any failure; it
        /// returns 0 in every case.
        /// </summary>
        public int Restore()
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = prevUiCulture;
            }
            catch (System.Exception){}
            return 0;
        }

		/// <summary>
		/// Returns true whenever no exception occurs, including when no files are found or the
		/// status is not Enabled; failures reach the caller as exceptions.
		/// </summary>
		public override bool LoadPlugin(string pluginName, SettingsStorage.PluginStatus pluginStatus)
		{
            bool isPluginLoaded = true;
            try
            {
                List<string> plugins = GetPlugins(pluginName);
                if (plugins != null && plugins.Count > 0)
                {
                    // The status check sits inside the loop, so a plugin that is not Enabled loads
                    // nothing, but its menu is still reloaded when paths were found.
                    foreach (string plugin in plugins)
                    {
						//only import plugins if the plugin is enabled
						if (pluginStatus == SettingsStorage.PluginStatus.Enabled)
						{
							// The extension is lowercased first, so ".DLL" also matches; files
							// with any other extension are skipped.
							if (System.IO.Path.GetExtension(plugin).ToLower() == ".dll")
							{
								Assembly.LoadFrom(plugin);
							}
							else if (System.IO.Path.GetExtension(plugin).ToLower() == ".arx")
							{
								Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.LoadModule(plugin, true, false);
							}
						}
                    }

                    //Reload magiplugins ribbon panel
                    ReloadPartialMenu();
                }
            }

            catch (Exception ex)
            {
                isPluginLoaded = false;
                throw ex;
            }
            return isPluginLoaded;
        }
        private void ReloadPartialMenu()
        {
            // The loader culture is saved and Restore switches to the host culture for the menu
            // work; the finally block brings the loader culture back even on failure.
            CultureInfo loaderCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            CultureInfo loaderUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            Restore();

            try
            {
                //Get current loaded cui file
                string MenuFile = (string)Autodesk.AutoCAD.ApplicationServices.
                                Core.Application.GetSystemVariable("MENUNAME") + ".cuix";
                //Get the partial loaded Cui file from current root cui
                CustomizationSection cs = new CustomizationSection(MenuFile, false);
                Autodesk.AutoCAD.Customization.PartialCuiFileCollection partialCuiFileCollection = cs.PartialCuiFiles;
                string partialMenuFile = string.Empty;
                // Each entry's ToString is used as a file path, and entries whose file does not
                // exist are skipped.
                for (int index = 0; index < partialCuiFileCollection.Count; index++)
                {
                    partialMenuFile = partialCuiFileCollection[index].ToString();
                    if (File.Exists(partialMenuFile))
                    {
                        //Search for the belvilix plugin manager cui file included in the menu
                        CustomizationSection partialSection = new CustomizationSection(partialMenuFile, false);
                        //Enter the TabSource
                        RibbonRoot partialRibbonRoot = partialSection.MenuGroup.RibbonRoot;
                        //Search for the MAGIPLUGINS tab
                        RibbonTabSource ribbonTabSource = partialRibbonRoot.FindTabWithAlias("ID_MAGIPLUGINS");

                        // Only partial menus that define the ID_MAGIPLUGINS tab are unloaded and
                        // loaded again; all others stay as they are.
                        if (ribbonTabSource != null)
                        {
                            Autodesk.AutoCAD.ApplicationServices.Application.UnloadPartialMenu(partialMenuFile);
                            Autodesk.AutoCAD.ApplicationServices.Application.LoadPartialMenu(partialMenuFile);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = loaderCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = loaderUiCulture;
            }
        }

        /// <summary>
        /// Only the text before the first space or underscore is used as the search key, e.g.
        /// "Foo_Bar 2" becomes "Foo".
        /// </summary>
        private List<string> GetPlugins(string pluginName)
        {
            string plugin = pluginName.Split(new char[]{' ', '_'}).FirstOrDefault();
            string tempRoot = HostApplicationServices.Current.UserRegistryProductRootKey.ToString() + "\\Applications\\";
            List<string> magiPlugins = SearchPlugins(Registry.CurrentUser, tempRoot, plugin);

            if (magiPlugins == null || magiPlugins.Count() == 0)
            {
                // The machine hive is searched only when the user hive gives no paths.
                tempRoot = HostApplicationServices.Current.MachineRegistryProductRootKey.ToString() + "\\Applications\\";
                magiPlugins = SearchPlugins(Registry.LocalMachine, tempRoot, plugin);
            }

            return magiPlugins;
        }

        /// <summary>
        /// Reads every value of every subkey under rootKey. A subkey matches when any value whose
        /// name contains "loader" or "description" holds data that contains the plugin key,
        /// ignoring case. For each match the subkey's "loader" value is returned. Distinct removes
        /// repeats, because one subkey matching through both its loader and description values
        /// yields the same path twice.
        /// </summary>
        private List<string> SearchPlugins(RegistryKey key, string rootKey, string plugin)
        {
            using (RegistryKey rootPlugins = key.OpenSubKey(rootKey, false))
            return (from fileLinks in
                        (from pair in
                             (from k in rootPlugins.GetSubKeys()
                              from v in k.GetValueNames()
                              select new { k, v })
                         select new
                         {
                             pair = pair,
                             val = pair.k.GetValue(pair.v).ToString()
                         }
                         into entry
                         where
                                 (entry.pair.v.ToLower().Contains("loader") || entry.pair.v.ToLower().Contains("description")) &&
                                  entry.val.ToLower().Contains(plugin.ToLower())
                         select new { loader = entry.pair.k.GetValue("loader").ToString() }).Distinct()
                    select fileLinks.loader).ToList();
        }
    }
}
