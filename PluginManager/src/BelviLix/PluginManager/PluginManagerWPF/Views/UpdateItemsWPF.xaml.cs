/*
 * Reads the current platform's add-ons from the user's registry into PluginItem rows bound to
 * PluginList, so the check boxes edit those rows directly. SettingsPluginMgr.Platform must be set
 * before the window is built, because both reading and writing use it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelviLix.PluginManager.PluginManagerWPF.Models;
using BelviLix.PluginManager.PluginManagerWPF.Services;

namespace BelviLix.PluginManager.PluginManagerWPF.Views
{
    /// <summary>
    /// Lists the platform's add-ons with a check box each; Load stores each add-on's status and has
    /// the loader load it (the loader loads only the enabled ones).
    /// </summary>
    public partial class UpdateItemsWPF : Window
    {
        public class PluginItem
        {
            public string Name { get; set; }

            public bool Enabled { get; set; }
        }

        private readonly PluginLoader loader;
        private readonly SettingsStorage storage = new SettingsStorage();
        private readonly List<PluginItem> items;

        public UpdateItemsWPF(PluginLoader loader)
        {
            InitializeComponent();
            this.loader = loader;
            // A platform without a Plugins key gives an empty list, so the window shows no rows.
            items = storage.GetPlugins(SettingsPluginMgr.Platform)
                .Select(p => new PluginItem { Name = p.Key, Enabled = p.Value == SettingsStorage.PluginStatus.Enabled })
                .ToList();
            PluginList.ItemsSource = items;
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            foreach (PluginItem item in items)
            {
                SettingsStorage.PluginStatus status = item.Enabled ? SettingsStorage.PluginStatus.Enabled : SettingsStorage.PluginStatus.Disabled;
                // The status is written before loading, so it is kept even when the load below
                // throws.
                storage.SetPluginStatus(SettingsPluginMgr.Platform, item.Name, status);
                try
                {
                    loader.LoadPlugin(item.Name, status);
                }
                catch (System.Exception ex)
                {
                    // A failing add-on is reported and the loop goes on with the rest; the window
                    // still closes with true.
                    MessageBox.Show(item.Name + ": " + ex.Message);
                }
            }
            // Setting DialogResult closes the window; WPF allows this only when the window was
            // opened with ShowDialog.
            DialogResult = true;
        }
    }
}
