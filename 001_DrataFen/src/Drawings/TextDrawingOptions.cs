using System.Drawing;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Font and colours of a text annotation, with its optional frame.
    /// </summary>
    public class TextDrawingOptions
    {
        public string Font { get; set; } = "Arial";

        public int Size { get; set; } = 12;

        public FontStyle Style { get; set; } = FontStyle.Regular;

        public Color Color { get; set; } = Color.Black;

        public StringAlignment AlignmentHorizontal { get; set; } = StringAlignment.Near;

        public StringAlignment AlignmentVertical { get; set; } = StringAlignment.Center;

        public bool ShowBorder { get; set; }

        public bool ShowBackground { get; set; }

        public Color BorderColor { get; set; } = Color.Red;

        public Color BackgroundColor { get; set; } = Color.White;
    }
}
