// The host's part, as AutoCAD plays it: NETLOAD the plug-in from the path given, then run the
// commands named after it, e.g.  mono Host.exe MyPlugin.dll ARMCUI
using System;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Assembly plugin = Assembly.LoadFrom(args[0]);
            // Every type implementing IExtensionApplication is created and initialized before any
            // command runs.
            IExtensionApplication[] apps = plugin.GetTypes()
                .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t))
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t)).ToArray();
            foreach (IExtensionApplication app in apps)
                app.Initialize();
            foreach (string name in args.Skip(1))
            {
                // Names match case-insensitively. An unknown name throws, so Terminate never runs.
                // Commands must be static and parameterless, since Invoke gets no target and no
                // arguments.
                MethodInfo command = plugin.GetTypes().SelectMany(t => t.GetMethods())
                    .First(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(a => string.Equals(a.GlobalName, name, StringComparison.OrdinalIgnoreCase)));
                command.Invoke(null, null);
            }
            foreach (IExtensionApplication app in apps)
                app.Terminate();
        }
    }
}
