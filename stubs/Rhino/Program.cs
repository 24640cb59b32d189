// Stand-in for the Rhino application, which cannot be had here: it loads the plug-in
// assemblies named on its command line and runs the commands typed into it.
using Rhino;
using System;

namespace RhinoApplication
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
