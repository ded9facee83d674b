// Stand-in for AutoCAD's add-in entry point: the host calls Initialize after it loads the add-in's assembly.
namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}
