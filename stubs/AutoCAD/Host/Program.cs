// Stand-in for the AutoCAD program (a CAD system is not rebuilt): a console host that opens a
// drawing, loads one add-in assembly, creates its IExtensionApplication and calls Initialize, then
// runs each command name read from its input through the matching [CommandMethod]. Editor prompts
// read the next input lines through Application.Input. It prints what it does.
//   mono AcadHost.exe <add-in.dll> < commands.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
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
            types = types.Where(Loads).ToArray();
            var instances = new Dictionary<Type, object>();
            foreach (Type type in types.Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
            {
                output.WriteLine("Initialize: " + type.FullName);
                Run(() =>
                {
                    var app = (IExtensionApplication)Activator.CreateInstance(type);
                    instances[type] = app;
                    app.Initialize();
                });
            }
            // The drawing window becomes active once the add-ins are started.
            Run(() => Application.DocumentManager.MdiActiveDocument = document);
            output.WriteLine("Document became current: " + document.Name);

            var commands = types.SelectMany(t => t.GetMethods())
                .SelectMany(m => CommandsOf(m).Select(a => new { a.GlobalName, Method = m }))
                .ToList();
            string line;
            while ((line = Application.Input.ReadLine()) != null)
            {
                string name = line.Trim();
                if (name.Length == 0)
                    continue;
                output.WriteLine("Command: " + name);
                var command = commands.FirstOrDefault(c => string.Equals(c.GlobalName, name, StringComparison.OrdinalIgnoreCase));
                if (command == null)
                {
                    output.WriteLine("Unknown command \"" + name + "\".");
                    continue;
                }
                MethodInfo method = command.Method;
                Run(() =>
                {
                    object target = null;
                    if (!method.IsStatic && !instances.TryGetValue(method.DeclaringType, out target))
                        instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                    method.Invoke(target, null);
                });
            }
            return 0;
        }

        private static bool Loads(Type type)
        {
            try
            {
                typeof(IExtensionApplication).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        /// <summary>None for a method whose parameters need an assembly missing here (WPF under Mono).</summary>
        private static IEnumerable<CommandMethodAttribute> CommandsOf(MethodInfo method)
        {
            try
            {
                return method.GetCustomAttributes<CommandMethodAttribute>().ToList();
            }
            catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
            {
                return new CommandMethodAttribute[0];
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
