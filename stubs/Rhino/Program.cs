// Stand-in for the Rhino application, which cannot be had here: it loads the plug-in assemblies
// named on its command line and runs the commands typed into it, with plain stand-ins for the
// few of Rhino's own commands that batting is made and edited with.
using Grasshopper.Kernel;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RhinoApplication
{
    internal static class Program
    {
        internal static readonly List<Assembly> Loaded = [];

        private static int Main(string[] args)
        {
            Start(args.Select(path => Assembly.LoadFrom(Path.GetFullPath(path))).ToArray());
            RhinoApp.ReadLine = Console.ReadLine;
            for (string line; (line = Console.ReadLine()) != null;) RhinoApp.Execute(line);
            return 0;
        }

        // Rhino's own UI runs on Eto, so posted work runs after each command.
        internal static void Start(params Assembly[] assemblies)
        {
            if (Eto.Forms.Application.Instance == null) new Eto.Forms.Application(Eto.Platforms.Gtk);
            RhinoApp.Idle = () => Eto.Forms.Application.Instance.RunIteration();
            new RhinoDoc();
            foreach (var command in BuiltIns.All()) RhinoApp.Commands[command.EnglishName] = command;
            foreach (var assembly in assemblies.Except(Loaded)) Load(assembly);
        }

        // The plug-in is created and loaded before its commands are registered.
        private static void Load(Assembly assembly)
        {
            Loaded.Add(assembly);
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract).OrderBy(t => !typeof(PlugIn).IsAssignableFrom(t)))
            {
                if (typeof(PlugIn).IsAssignableFrom(type) && ((PlugIn)Activator.CreateInstance(type)).Load(out string error) != LoadReturnCode.Success)
                    RhinoApp.WriteLine($"{type.Name} failed to load: {error}");
                else if (typeof(Command).IsAssignableFrom(type) && Activator.CreateInstance(type) is Command command)
                    RhinoApp.Commands[command.EnglishName] = command;
                else if (typeof(GH_AssemblyInfo).IsAssignableFrom(type) && Activator.CreateInstance(type) is GH_AssemblyInfo info)
                    RhinoApp.WriteLine($"Grasshopper: {info.Name} {info.Version} by {info.AuthorName}: {info.Description} Icon {info.Icon.Width}x{info.Icon.Height}");
                else if (typeof(GH_Component).IsAssignableFrom(type) && Activator.CreateInstance(type) is GH_Component component)
                    RhinoApp.WriteLine($"Component: {component.Name} ({component.NickName}) in {component.Category}, icon {component.IconImage.Width}x{component.IconImage.Height}");
            }
        }
    }
}
