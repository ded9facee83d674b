/*
 * Acts as the AutoCAD extension entry point for the plugin manager. Initialize first makes sure
 * the main customization file has a tab with alias ID_MAGIPLUGINS, then loads PluginManager.cuix
 * from the assembly folder, then subscribes to DocumentBecameCurrent. The MAGIPLUGINS command
 * opens a modal window driven by an ACADPluginLoader, whose constructor changes the thread
 * culture, and calls Restore once the window closes. The event handler runs that command
 * automatically for a drawing that reports a project file name, then unsubscribes so this happens
 * at most once per session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Runtime;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using System.Threading;
using BelviLix.PluginManager.PluginManagerWPF.Views;
using BelviLix.PluginManager.PluginManagerWPF.Utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace BelviLix.PluginManager.PluginManagerLoaderNorraRex
{
    public class AutoCADPluginManager : IExtensionApplication
    {
        /// <summary>
        /// The tab is created before the partial menu is loaded, so the partial menu can find the
        /// ID_MAGIPLUGINS alias.
        /// </summary>
        public void Initialize()
        {
            //Add a new Tab "BelviLix Plugins"
            //CreateMainRibbonTab(tabName, tabTitle, tabId, alias, workspaces if null apply to all workspaces)
            CreateMainRibbonTab("BelviLix Plugins", "BelviLix Plugins", "BELVILIXPLUGINS", "ID_MAGIPLUGINS", null);
            //Load the Cui
            LoadCui("PluginManager.cuix");
            //Add DocMan_DocumentanBecameCurrent
            Application.DocumentManager.DocumentBecameCurrent += new DocumentCollectionEventHandler(DocMan_DocumentBecameCurrent);
        }

        public void Terminate()
        {
        }

        [CommandMethod("MAGIPLUGINS")]
        public void InstallBelviLixPlugins()
        {
            // Restore is called only after ShowModalWindow returns, so the loader culture stays in
            // effect for the whole time the window is open.
            ACADPluginLoader loader = new ACADPluginLoader();
            UpdateItemsWPF window = new UpdateItemsWPF(loader);
            Application.ShowModalWindow(Application.MainWindow.Handle, window, false);
            loader.Restore();
        }

        /// <summary>
        /// Returns true when the tab already exists or was created, and false only when creation
        /// throws. The alias is upper-cased both for the lookup and when stored, so a caller's
        /// lowercase alias still finds an existing tab.
        /// </summary>
        private bool CreateMainRibbonTab(string tabName, string tabTitle, string tabId, string alias, IList<string> workspaces)
        {
            //Get loaded cui
            string cuiFile = (string)Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.GetSystemVariable("MENUNAME") + ".cuix";
            //Get the tabs available for this cui
            Autodesk.AutoCAD.Customization.CustomizationSection cs = new Autodesk.AutoCAD.Customization.CustomizationSection(cuiFile, false);
            Autodesk.AutoCAD.Customization.RibbonRoot rRoot = cs.MenuGroup.RibbonRoot;
            //Try to retreive the tab called BelviLix if it exist
            RibbonTabSource rSource = rRoot.FindTabWithAlias(alias.ToUpper());
            if (rSource == null)
            {
                try
                {
                    //If the tab does not yet exist create new RibbonTabSource Element
                    Autodesk.AutoCAD.Customization.RibbonTabSource newTabSource = new Autodesk.AutoCAD.Customization.RibbonTabSource(rRoot);
                    newTabSource.Name = tabName;
                    newTabSource.Id = tabId;
                    newTabSource.Aliases.Add(alias.ToUpper());
                    newTabSource.Text = tabTitle;
                    //Add the RibbonTabSource to the RibbonRoot Element
                    rRoot.RibbonTabSources.Add(newTabSource);

                    Autodesk.AutoCAD.Customization.WSRibbonTabSourceReference wsTabReference;
                    Autodesk.AutoCAD.Customization.Workspace workSpace;
                    // A null list adds the tab to every workspace; named workspaces that
                    // getWorkspace cannot find are skipped.
                    if (workspaces == null)
                    {
                        foreach (Autodesk.AutoCAD.Customization.Workspace w in cs.Workspaces)
                        {
                            wsTabReference = Autodesk.AutoCAD.Customization.WSRibbonTabSourceReference.Create(newTabSource);
                            wsTabReference.SetParent(w.WorkspaceRibbonRoot);
                            w.WorkspaceRibbonRoot.WorkspaceTabs.Add(wsTabReference);
                        }
                    }
                    else
                    {
                        foreach (string wsName in workspaces)
                        {
                            workSpace = cs.getWorkspace(wsName);
                            if (workSpace != null)
                            {
                                wsTabReference = Autodesk.AutoCAD.Customization.WSRibbonTabSourceReference.Create(newTabSource);
                                wsTabReference.SetParent(workSpace.WorkspaceRibbonRoot);
                                workSpace.WorkspaceRibbonRoot.WorkspaceTabs.Add(wsTabReference);
                            }
                        }
                    }

                    // The file is saved and the main menu reloaded so the new tab becomes part of
                    // the running menu.
                    cs.Save();
                    Application.LoadMainMenu(cuiFile);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private void LoadCui(string cuiFile)
        {
            try
            {
                try
                {
                    // The CodeBase URI is turned into a local path, and its directory is where the
                    // .cuix file is expected.
                    DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath));
                    string cuiPath = string.Format("{0}{1}{2}", directory.FullName, "\\", cuiFile);
                    // A missing file only shows a message; loading is still tried, and any
                    // exception falls through to the bare-name load below.
                    if (!File.Exists(cuiPath))
                    {
                        MessageBox.Show("Cannot find the file " + cuiFile + ".");
                    }
                    Application.UnloadPartialMenu(cuiPath);
                    Application.LoadPartialMenu(cuiPath);
                }
                catch
                {
                    Application.UnloadPartialMenu(cuiFile);
                    Application.LoadPartialMenu(cuiFile);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void DocMan_DocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            try
            {
                PelsaVik.BelviLix belvilixobj = System.Runtime.InteropServices.Marshal.
                    GetActiveObject("PelsaVik.BelviLix") as PelsaVik.BelviLix;
                string epjFileName = string.Empty;
                // Only drawings that report a project file name through the running BelviLix
                // object count; if no such object is running, the exception is swallowed and the
                // handler stays attached for the next document.
                int err = belvilixobj.getPartAtt("0", "/dwg/epjfilename", out epjFileName);
                // The auto-start only happens when the call reports 0 and returns a non-empty
                // project file name.
                if (err == 0 && !string.IsNullOrEmpty(epjFileName))
                {
                   // The handler is removed whether or not AutoStart returns true, so the check
                   // happens only for the first matching drawing.
                   if(Behaviour.AutoStart(BelviLix.PluginManager.PluginManagerWPF.Models.SettingsStorage.Platform.ACAD, ""))
                   {
                       //If this is a MC3 Project Autostart Plugins
                       Thread.Sleep(5000);
                       InstallBelviLixPlugins();
                   }

                   //Once this DocumentBecameCurrent event fired once and not after this can be removed so that PluginCheck isnot relaunced
                   Application.DocumentManager.DocumentBecameCurrent -= new DocumentCollectionEventHandler(DocMan_DocumentBecameCurrent);
                }
            }
            catch (System.Exception) {}
        }
    }
}
