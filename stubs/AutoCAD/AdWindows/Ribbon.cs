// Stand-in for AutoCAD's ribbon (Autodesk.Windows, AdWindows.dll): tabs, panels and buttons in
// memory. The host shows the ribbon as text: each tab, panel and item is printed as it is added.
// A button is pressed through its CommandHandler, as a click does.
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    /// <summary>A ribbon collection that prints what is added to it.</summary>
    public class RibbonCollection<T> : Collection<T>
    {
        private readonly string kind;

        internal RibbonCollection(string kind)
        {
            this.kind = kind;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Autodesk.AutoCAD.ApplicationServices.Application.Output.WriteLine("Ribbon: " + kind + " " + item);
        }
    }

    public class RibbonControl
    {
        public RibbonTab ActiveTab { get; set; }

        public RibbonCollection<RibbonTab> Tabs { get; } = new RibbonCollection<RibbonTab>("tab");
    }

    public class RibbonTab
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }

        public RibbonCollection<RibbonPanel> Panels { get; } = new RibbonCollection<RibbonPanel>("panel");

        public override string ToString() => Title;
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool IsVisible { get; set; }

        public override string ToString() => Source?.Title;
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }

        public RibbonCollection<RibbonItem> Items { get; } = new RibbonCollection<RibbonItem>("button");
    }

    public class RibbonItem
    {
        public string Name { get; set; }
        public string Text { get; set; }

        public override string ToString() => Text;
    }

    public class RibbonCommandItem : RibbonItem
    {
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }

        public override string ToString() => Text + " (" + CommandParameter + ")";
    }

    public class RibbonButton : RibbonCommandItem
    {
    }
}
