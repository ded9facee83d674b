using BelviLix.PluginManager.PluginManagerWPF.Models;

namespace BelviLix.PluginManager.PluginManagerWPF.Utils
{
    public static class Behaviour
    {
        /// <summary>Whether the manager ("") or an add-on starts by itself when a project drawing opens.</summary>
        public static bool AutoStart(SettingsStorage.Platform platform, string plugin)
        {
            return new SettingsStorage().GetAutoStart(platform, plugin);
        }
    }
}
