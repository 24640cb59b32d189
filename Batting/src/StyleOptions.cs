/*
 * Holds the batting style choices while a command prompts. AddTo puts them on a getter and records
 * where the Corners and Align lists landed. Handle must then run on that same getter's option
 * result, because it matches by those indexes. Shape, Spacing and Faces update through Rhino's
 * option objects by themselves, while the two lists are stored only by Handle. Style reads all
 * five values into a new BattingStyle.
 */
using Rhino.Input.Custom;
using System;

namespace Batting {
    class StyleOptions {
        OptionDouble m_shape;
        OptionDouble m_spacing;
        OptionToggle m_faces;
        Corners m_corners;
        Alignment m_alignment;
        int m_cornersIndex = -1;
        int m_alignIndex = -1;

        public StyleOptions(BattingStyle style) {
            // Shape is bounded to 0 through 1, and Spacing to 0.5 through 2.
            m_shape = new OptionDouble(style.Shape, 0, 1);
            m_spacing = new OptionDouble(style.Spacing, 0.5, 2);
            m_faces = new OptionToggle(style.Faces, "No", "Yes");
            m_corners = style.Corners;
            m_alignment = style.Alignment;
        }

        public BattingStyle Style => new BattingStyle() {
            Shape = m_shape.CurrentValue,
            Spacing = m_spacing.CurrentValue,
            Corners = m_corners,
            Alignment = m_alignment,
            Faces = m_faces.CurrentValue
        };

        public void AddTo(GetBaseClass get, bool between = false, bool closed = false) {
            get.AddOptionDouble("Shape", ref m_shape, "0 = zig-zag, 1 = curved");
            get.AddOptionDouble("Spacing", ref m_spacing, "1 = standard");
            // In between mode, Corners and Align are left out and their indexes are set to -1, so
            // Handle never matches them.
            m_cornersIndex = between ? -1 : get.AddOptionList("Corners", Enum.GetNames(typeof(Corners)), (int)m_corners);
            m_alignIndex = between ? -1 : get.AddOptionList("Align", BattingStyle.AlignmentNames(closed), (int)m_alignment);
            get.AddOptionToggle("Faces", ref m_faces);
        }

        public bool Handle(GetBaseClass get) {
            int option = get.OptionIndex();
            if(option < 0) {
                return false;
            } else if(option == m_cornersIndex) {
                m_corners = (Corners)get.Option().CurrentListOptionIndex;
            } else if(option == m_alignIndex) {
                m_alignment = (Alignment)get.Option().CurrentListOptionIndex;
            } else {
                return false;
            }
            return true;
        }
    }
}
