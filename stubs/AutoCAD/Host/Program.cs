// Stand-in for the AutoCAD program (a CAD system is not rebuilt): a console host that opens a
// drawing, loads one add-in assembly, creates its IExtensionApplication and calls Initialize, then
// runs each command name read from its input through the editor (the matching [CommandMethod]). Editor
// prompts read the next input lines through Application.Input. A line "RIBBON <text>" presses the
// ribbon button with that text, as a click does; what the button sends is read next, as if typed.
// It prints what it does.
//   mono AcadHost.exe <add-in.dll> < commands.txt
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace AcadHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: AcadHost <add-in assembly> < commands");
                return 2;
            }
            TextWriter output = Application.Output;
            string hostDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("MENUNAME", Path.Combine(hostDir, "acad"));
            var document = Application.DocumentManager.Add("Drawing1.dwg");
            output.WriteLine("Drawing opened: " + document.Name);

            Assembly addIn = Assembly.LoadFrom(args[0]);
            output.WriteLine("Add-in loaded: " + addIn.GetName().Name);
            // Types that cannot be loaded here (WPF windows under Mono) are left out.
            Type[] types;
            try
            {
                types = addIn.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types.Where(IsExtensionApplication))
            {
                output.WriteLine("Initialize: " + type.FullName);
                Run(() => ((IExtensionApplication)Activator.CreateInstance(type)).Initialize());
            }
            // The drawing window becomes active once the add-ins are started.
            Run(() => Application.DocumentManager.MdiActiveDocument = document);
            output.WriteLine("Document became current: " + document.Name);

            string line;
            while ((line = Application.Input.ReadLine()) != null)
            {
                string name = line.Trim();
                if (name.StartsWith("RIBBON "))
                    Run(() => Press(name.Substring("RIBBON ".Length).Trim()));
                else if (name.Length > 0)
                    Run(() => document.Editor.Command(name));
            }
            return 0;
        }

        private static void Press(string text)
        {
            RibbonButton button = ComponentManager.Ribbon.Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Source.Items)
                .OfType<RibbonButton>().FirstOrDefault(b => b.Text == text);
            if (button == null)
                Application.Output.WriteLine("Ribbon: no button " + text);
            else if (button.CommandHandler.CanExecute(button))
                button.CommandHandler.Execute(button);
        }

        private static bool IsExtensionApplication(Type type)
        {
            try
            {
                return typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                Application.Output.WriteLine("Error: " + e.GetType().FullName + ": " + e.Message);
            }
        }
    }
}
