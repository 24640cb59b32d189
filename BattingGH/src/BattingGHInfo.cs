/*
 * Registers the plug-in assembly with Grasshopper and supplies its description, id and icon. The
 * icons are loaded from PNG files embedded as resources.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace BattingGH
{
    public class BattingGHInfo : GH_AssemblyInfo
    {
        public override string Name => "Batting";
        public override string Description => "Batting (insulation) symbol along a curve or between two curves.";
        public override Guid Id => new Guid("6E2B1F4C-8A3D-4C7E-B95A-0D4F7C21E8B6");
        public override string AuthorName => "velterex";
        public override string AuthorContact => "https://github.com/velterex/Batting";
#pragma warning disable CA1416
        public override string Version => "1.2.0";
        public override Bitmap Icon => Icons.Get("batting");
#pragma warning restore CA1416
    }

    internal static class Icons
    {
        /// <summary>
        /// Loads the resource named BattingGH.Icons.{name}.png, so "between" gives
        /// BattingGH.Icons.between.png.
        /// </summary>
        public static Bitmap Get(string name)
        {
            return new Bitmap(typeof(Icons).Assembly
                .GetManifestResourceStream($"BattingGH.Icons.{name}.png"));
        }
    }
}
