using System;

namespace Batting
{
    public enum Corners { Fan, Butt, Mitre }

    // On a closed curve Left is the inside and Right the outside.
    public enum Alignment { Centre, Left, Right }

    /// <summary>
    /// How batting is drawn: the loops' shape (0 zig-zag, 1 rounded), their spacing (1 standard),
    /// how runs meet at corners, which side of the base the band lies on, and whether its faces
    /// are drawn.
    /// </summary>
    public record BattingStyle
    {
        public double Shape { get; set; } = 1;
        public double Spacing { get; set; } = 1;
        public Corners Corners { get; set; } = Corners.Fan;
        public Alignment Alignment { get; set; } = Alignment.Centre;
        public bool Faces { get; set; }

        // The names of the Alignment values in their order, as a closed curve's prompt shows them.
        public static string[] AlignmentNames(bool closed) =>
            closed ? ["Centre", "Inside", "Outside"] : Enum.GetNames(typeof(Alignment));
    }
}
