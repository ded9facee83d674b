/*
 * Builds the plugin's ribbon panel from AutoCADUISettings. CreateRibbon first collects one tab per
 * configured tab name, reusing a ribbon tab with the same title or adding a new one. It then finds
 * or adds a panel titled RibbonName on each collected tab and fills that panel with buttons. The
 * ribbonTabs and activeTab fields carry state from tab creation to panel creation, so
 * CreateRibbonTab must run before CreateRibbonPanel.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using MagiCloud.Connect.AutoCAD.Utils;
using MagiCloud.Connect.Common;
using System;
using System.Collections.Generic;
using Autodesk.Windows;

namespace MagiCloud.Connect.AutoCAD
{
	public class AutoCADUI
    {
        private AutoCADUISettings settings;
        private List<RibbonTab> ribbonTabs;
        /// <summary>
        /// Tab that was active before CreateRibbon ran; it is made active again after each
        /// collected tab has been activated to add the panel.
        /// </summary>
        private RibbonTab activeTab;

        public AutoCADUI(AutoCADUISettings settings)
        {
            this.settings = settings;
            ribbonTabs = new List<RibbonTab>();
        }

        /// <summary>
        /// Adds the panel to the tabs, with one button per button setting; a button sends its
        /// command with its product class.
        /// </summary>
        public void CreateRibbon()
        {
            CreateRibbonTab();
            RibbonPanel panel = CreateRibbonPanel();
            foreach (AutoCADButton button in settings.Buttons)
            {
                // The handler appends a space and sends the parameter, so Command "CMD" with
                // ClassName "X" is sent as "CMD X ". CanExecute needs a non-empty Name, so a
                // button with an empty ClassName cannot run.
                panel.Source.Items.Add(new RibbonButton
                {
                    Name = button.ClassName,
                    Text = button.Text,
                    CommandParameter = button.Command + " " + button.ClassName,
                    CommandHandler = new AutoCADCommandHandler()
                });
            }
        }

        private void CreateRibbonTab()
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            activeTab = ribbon.ActiveTab;

            // Titles are compared exactly and case-sensitively. A new tab gets the tab name as its
            // Name, Title and Id, so a later run finds it by title.
            foreach (string tabName in settings.TabNames)
            {
                bool found = false;
                foreach (RibbonTab otherTab in ribbon.Tabs)
                {
                    if (string.Equals(otherTab.Title, tabName))
                    {
                        ribbonTabs.Add(otherTab);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    RibbonTab rtab = new RibbonTab();
                    rtab = new RibbonTab();
                    rtab.Name = tabName;
                    rtab.Title = tabName;
                    rtab.Id = tabName;
                    ribbonTabs.Add(rtab);
                    ribbon.Tabs.Add(rtab);
                    found = true;
                }
            }
        }

        private RibbonPanel CreateRibbonPanel()
        {
            RibbonPanel ribbonPanel = new RibbonPanel();
            // Any exception while setting up panels is swallowed, and the panel is returned in
            // whatever state it reached.
            try
            {
                RibbonPanelSource panelSource = new RibbonPanelSource();

                panelSource.Title = settings.RibbonName;
                ribbonPanel.Source = panelSource;

                bool found = false;
                // ribbonPanel is replaced by the latest matching panel found. That same object is
                // added to later tabs that have no match, and it is the panel the caller fills
                // with buttons.
                foreach (RibbonTab ribbonTab in ribbonTabs)
                {
                    found = false;
                    if (ribbonTab != null)
                    {
                        ribbonTab.IsActive = true;
                        foreach (RibbonPanel otherPanel in ribbonTab.Panels)
                        {
                            if (string.Equals(otherPanel.Source.Title, settings.RibbonName))
                            {
                                ribbonPanel = otherPanel;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            ribbonTab.Panels.Add(ribbonPanel);
                            found = true;
                        }

                        ribbonPanel.IsVisible = true;
                    }
                }

                if (activeTab != null)
                {
                    ComponentManager.Ribbon.ActiveTab = activeTab;
                }
            }
            catch (Exception)
            {
            }

            return ribbonPanel;
        }
    }
}
