// Stand-in for AutoCAD's drawing document. Partial: the drawing database and editor are added in other files.
namespace Autodesk.AutoCAD.ApplicationServices
{
    public partial class Document
    {
        internal Document(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
