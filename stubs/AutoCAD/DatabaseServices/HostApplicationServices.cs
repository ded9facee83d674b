// Stand-in for AutoCAD's HostApplicationServices: the registry roots of the product, under which
// add-ins register in "Applications". The host may point them elsewhere.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        public string UserRegistryProductRootKey { get; set; } = @"Software\Autodesk\AutoCAD\StandIn";

        public string MachineRegistryProductRootKey { get; set; } = @"Software\Autodesk\AutoCAD\StandIn";
    }
}
