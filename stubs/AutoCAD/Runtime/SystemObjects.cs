// Stand-in for AutoCAD's SystemObjects and its dynamic linker. Native modules (.arx) cannot be
// loaded here: the stand-in checks the file and prints it.
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public class DynamicLinker
    {
        public bool LoadModule(string fileName, bool printIt, bool asCmd)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Cannot load module " + fileName + ".", fileName);
            if (printIt)
                Application.Output.WriteLine("Module loaded: " + fileName);
            return true;
        }
    }
}
