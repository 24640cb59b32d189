using Rhino;
using Rhino.DocObjects.Custom;
using Rhino.PlugIns;
using System.Collections.Generic;

namespace Batting
{
    /// <summary>
    /// The plug-in the host creates. It keeps the last style, DeleteInput choice and, for each
    /// document, the last width.
    /// </summary>
    public class BattingPlugIn : PlugIn
    {
        private readonly Dictionary<RhinoDoc, double> m_widths = new();

        public BattingPlugIn()
        {
            Instance = this;
        }

        public static BattingPlugIn Instance { get; private set; }

        public BattingStyle Style { get; set; } = new BattingStyle();
        public bool DeleteInput { get; set; }

        public double GetWidth(RhinoDoc doc) => doc != null && m_widths.TryGetValue(doc, out double width) ? width : 1.0;
        public void SetWidth(RhinoDoc doc, double width) => m_widths[doc] = width;

        // Joins the guide, the grips and the tracking of selected batting, which nothing else does.
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            new BattingDisplay { Enabled = true };
            CustomObjectGrips.RegisterGripsEnabler(BattingGrips.TurnOn, typeof(BattingGrips));
            RhinoDoc.SelectObjects += (sender, e) =>
            {
                foreach (var primary in BattingSet.Primaries(e.RhinoObjects)) BattingDisplay.Track(primary);
            };
            return LoadReturnCode.Success;
        }
    }
}
