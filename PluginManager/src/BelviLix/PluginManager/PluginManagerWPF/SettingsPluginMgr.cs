using BelviLix.PluginManager.PluginManagerWPF.Models;

namespace BelviLix.PluginManager.PluginManagerWPF
{
    /// <summary>The platform and product the manager runs for, set by the platform's loader.</summary>
    public static class SettingsPluginMgr
    {
        public static SettingsStorage.Platform Platform { get; set; }

        public static SettingsStorage.Issue Issue { get; set; }
    }
}
