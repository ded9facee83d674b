// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices.Core.Application: the host's
// documents and system variables, kept in memory. Partial: other parts add members in their own files.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static partial class Application
    {
        private static readonly Dictionary<string, object> systemVariables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>Returns the value of a system variable; an unknown name throws.</summary>
        public static object GetSystemVariable(string name)
        {
            object value;
            if (!systemVariables.TryGetValue(name, out value))
                throw new ArgumentException("Unknown system variable " + name + ".");
            return value;
        }

        /// <summary>The host sets MENUNAME (the main menu file without its extension) this way.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            systemVariables[name] = value;
        }
    }
}
