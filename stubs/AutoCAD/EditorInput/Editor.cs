// Stand-in for AutoCAD's editor (Autodesk.AutoCAD.EditorInput) and the document's drawing database,
// lock and command queue. Prompts print their message and read the answer from the next line of
// the host's input (Application.Input); the end of the input, or a line "ESC", cancels. Commands
// are the [CommandMethod]s of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public partial class Document
    {
        private Database database;
        private Editor editor;

        public Database Database => database ?? (database = new Database());

        public Editor Editor => editor ?? (editor = new Editor(this));

        public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>
        /// Queues the text in front of the host's input, as if typed: each space or line break
        /// ends a command name or an answer. The host runs it after the current command.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // The activate, wrapUpInactiveDoc and echoCommand arguments are ignored in this stub;
            // in AutoCAD, echoCommand decides whether the sent text is echoed on the command line.
            Editor.Queue(command.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        /// <summary>
        /// Disposing releases nothing in this stub, since LockDocument takes no lock; in AutoCAD,
        /// LockDocument locks the document and disposing the lock unlocks it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// This stub has only four statuses; AutoCAD's PromptStatus also has others, such as Keyword.
    /// </summary>
    public enum PromptStatus { None = 5000, OK = 5100, Cancel = -5002, Error = -5001 }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text)
        {
            Status = status;
            StringResult = text;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids)
        {
            this.ids = ids;
        }

        public ObjectId[] GetObjectIds() => ids;
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        private readonly ApplicationServices.Document document;

        internal Editor(ApplicationServices.Document document)
        {
            this.document = document;
        }

        public void WriteMessage(string message)
        {
            ApplicationServices.Application.Output.Write(message);
        }

        /// <summary>A line of text; an empty line gives None.</summary>
        public PromptResult GetString(string message)
        {
            string line = Read(message);
            return line == null ? new PromptResult(PromptStatus.Cancel, null)
                : new PromptResult(line.Length == 0 ? PromptStatus.None : PromptStatus.OK, line);
        }

        /// <summary>A point written as "x,y,z".</summary>
        public PromptPointResult GetPoint(string message)
        {
            string line = Read(message);
            if (line == null)
                return new PromptPointResult(PromptStatus.Cancel, new Point3d());
            double[] xyz = line.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new PromptPointResult(PromptStatus.OK, new Point3d(xyz[0], xyz[1], xyz[2]));
        }

        /// <summary>Handles of drawing objects separated by spaces; an empty line selects nothing (Error).</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            string line = Read(options.MessageForAdding);
            if (line == null)
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            if (line.Length == 0)
                return new PromptSelectionResult(PromptStatus.Error, null);
            Database db = document.Database;
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => db.GetObjectId(false, new Handle(Convert.ToInt64(h, 16)), 0)).ToArray()));
        }

        /// <summary>Runs a command at once; the arguments answer its prompts in order.</summary>
        public void Command(params object[] parameter)
        {
            string name = Convert.ToString(parameter[0]);
            // Only the [CommandMethod]s of the loaded assemblies are found here, while AutoCAD's
            // Editor.Command also runs its built-in commands, such as LINE.
            MethodInfo method = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(CommandMethods)
                .FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(c => string.Equals(c.GlobalName, name, StringComparison.OrdinalIgnoreCase)));
            if (method == null)
                throw new InvalidOperationException("Unknown command \"" + name + "\".");
            ApplicationServices.Application.Output.WriteLine("Command: " + name);
            Queue(parameter.Skip(1).Select(p => Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture)));
            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>None for a type whose methods need an assembly missing here (WPF under Mono).</summary>
        private static IEnumerable<MethodInfo> CommandMethods(Type type)
        {
            try
            {
                return type.GetMethods().Where(m => m.IsDefined(typeof(CommandMethodAttribute), false)).ToList();
            }
            catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
            {
                return new MethodInfo[0];
            }
        }

        internal void Queue(IEnumerable<string> lines)
        {
            QueuedInput input = ApplicationServices.Application.Input as QueuedInput
                ?? new QueuedInput(ApplicationServices.Application.Input);
            input.Lines.InsertRange(0, lines);
            ApplicationServices.Application.Input = input;
        }

        private static string Read(string message)
        {
            ApplicationServices.Application.Output.Write(message.TrimEnd() + " ");
            string line = ApplicationServices.Application.Input.ReadLine();
            ApplicationServices.Application.Output.WriteLine(line ?? "");
            return line == null || line.Trim() == "ESC" ? null : line.Trim();
        }

        /// <summary>The host's input with queued lines in front of it.</summary>
        private class QueuedInput : TextReader
        {
            private readonly TextReader rest;

            public QueuedInput(TextReader rest)
            {
                this.rest = rest;
            }

            public List<string> Lines { get; } = new List<string>();

            public override string ReadLine()
            {
                if (Lines.Count == 0)
                    return rest.ReadLine();
                string line = Lines[0];
                Lines.RemoveAt(0);
                return line;
            }
        }
    }
}
