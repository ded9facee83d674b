using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace BelviLix.PluginManager.PluginManagerLib
{
    public static class RegistryKeyExtensions
    {
        /// <summary>Opens every sub-key of the key for reading; a null key throws.</summary>
        public static IEnumerable<RegistryKey> GetSubKeys(this RegistryKey key)
        {
            return key.GetSubKeyNames().Select(name => key.OpenSubKey(name)).ToList();
        }
    }
}
