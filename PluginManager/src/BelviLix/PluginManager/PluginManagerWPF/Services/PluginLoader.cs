using BelviLix.PluginManager.PluginManagerWPF.Models;

namespace BelviLix.PluginManager.PluginManagerWPF.Services
{
    /// <summary>Loads add-ons into the platform the manager runs in; each platform has its own loader.</summary>
    public abstract class PluginLoader
    {
        /// <summary>Loads the add-on of that name when its status is Enabled.</summary>
        public abstract bool LoadPlugin(string pluginName, SettingsStorage.PluginStatus pluginStatus);
    }
}
