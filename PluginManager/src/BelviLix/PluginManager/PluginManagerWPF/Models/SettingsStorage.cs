using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace BelviLix.PluginManager.PluginManagerWPF.Models
{
    /// <summary>
    /// The plug-in manager's settings, kept in the user's registry under BelviLix's key: the
    /// user-interface language of BelviLix, and per platform the add-ons with their status
    /// (sub-key PluginManager\&lt;platform&gt;\Plugins, one value per add-on) and the auto-start flags.
    /// </summary>
    public class SettingsStorage
    {
        public enum Platform { ACAD }

        public enum Issue { HVAC }

        public enum PluginStatus { Enabled, Disabled }

        public const string RegistryPath = "SOFTWARE\\Welvidor Oy\\BelviLix";

        /// <summary>Returns the code of BelviLix's user-interface language (value InterfaceLng), or 0.</summary>
        public int GetUILanguage(string registryPath)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                int codePage;
                return int.TryParse(key?.GetValue("InterfaceLng")?.ToString(), out codePage) ? codePage : 0;
            }
        }

        /// <summary>Maps a BelviLix language code to a culture name; "" for an unknown code.</summary>
        public static string GetLanguageCode(int codePage)
        {
            switch (codePage)
            {
                case 1512: return "en";
                case 1513: return "de";
                case 1515: return "fr";
                case 1528: return "ru";
                case 1539: return "zh-CN";
                default: return string.Empty;
            }
        }

        private static string PlatformKey(Platform platform)
        {
            return RegistryPath + "\\PluginManager\\" + platform;
        }

        /// <summary>The add-ons registered for a platform, with their status.</summary>
        public Dictionary<string, PluginStatus> GetPlugins(Platform platform)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PlatformKey(platform) + "\\Plugins"))
            {
                if (key == null)
                    return new Dictionary<string, PluginStatus>();
                return key.GetValueNames().ToDictionary(n => n,
                    n => key.GetValue(n).ToString() == PluginStatus.Enabled.ToString() ? PluginStatus.Enabled : PluginStatus.Disabled);
            }
        }

        public void SetPluginStatus(Platform platform, string plugin, PluginStatus status)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PlatformKey(platform) + "\\Plugins"))
                key.SetValue(plugin, status.ToString());
        }

        /// <summary>Whether the add-on (or, for "", the manager) starts with a project drawing: value AutoStart&lt;name&gt; set to 1.</summary>
        public bool GetAutoStart(Platform platform, string plugin)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PlatformKey(platform)))
                return key?.GetValue("AutoStart" + plugin)?.ToString() == "1";
        }
    }
}
