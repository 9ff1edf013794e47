// Stand-in for the AutoCAD host's .NET API (not AutoCAD): only what the ArmCAD plug-in calls,
// with the command line on standard output and system variables in a table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName;

        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    // The plug-in only names this namespace; a namespace exists through a type in it.
    public struct Point3d
    {
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message)
        {
            Console.Write(message);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Editor Editor = new Editor();

        /// <summary>
        /// Only echoes the string after "Command: " and ignores the three flags, while AutoCAD
        /// queues the string to run as input in the document once the current command ends.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Editor.WriteMessage("Command: " + command + "\n");
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument = new Document();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager = new DocumentCollection();

        static Dictionary<string, object> systemVariables = new Dictionary<string, object>
        {
            { "MENUNAME", "acad" },
            { "WSCURRENT", "Drafting & Annotation" },
            { "FILEDIA", 1 },
            { "CMDECHO", 1 }
        };

        public static object GetSystemVariable(string name)
        {
            return systemVariables[name];
        }

        /// <summary>
        /// Stores any name and any value, with no check that the variable exists or takes that
        /// type, unlike AutoCAD.
        /// </summary>
        public static void SetSystemVariable(string name, object value)
        {
            systemVariables[name] = value;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct TypedValue
    {
        public int TypeCode;
        public object Value;

        public TypedValue(int typeCode, object value)
        {
            TypeCode = typeCode;
            Value = value;
        }
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int CommandCallback();

    // acedCmd (libaccore.so) calls back the pointer that UnmanagedObject gives, which runs the
    // buffer's strings as one command line.
    public class ResultBuffer
    {
        List<TypedValue> values = new List<TypedValue>();
        CommandCallback command;

        public void Add(TypedValue value)
        {
            values.Add(value);
        }

        public IntPtr UnmanagedObject
        {
            get
            {
                command = RunCommand;
                return Marshal.GetFunctionPointerForDelegate(command);
            }
        }

        int RunCommand()
        {
            Console.WriteLine("Command: " + string.Join(" ", values.Select(value => value.Value)));
            return 0;
        }
    }
}
