// Stand-in for PelsaVik.BelviLix, the automation (COM) object of the running BelviLix HVAC
// application. Parts are named by their id ("0" is the drawing itself); each keeps its attributes
// by path, such as "/dwg/epjfilename" (the project file of the drawing).
using System.Collections.Generic;

namespace PelsaVik
{
    public partial class BelviLix
    {
        /// <summary>The attributes of each part, by part id and attribute path.</summary>
        private readonly Dictionary<string, Dictionary<string, string>> parts =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Reads an attribute of a part: 0 and the value when it is set, else 1 and null.</summary>
        public int getPartAtt(string partId, string path, out string value)
        {
            Dictionary<string, string> attributes;
            value = null;
            if (!parts.TryGetValue(partId, out attributes) || !attributes.TryGetValue(path, out value))
                return 1;
            return 0;
        }
    }
}
