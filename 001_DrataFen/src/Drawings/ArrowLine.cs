namespace DrataFen.Drawings
{
    /// <summary>
    /// The line of a text-with-arrow annotation, in window units; the head is at (X2, Y2).
    /// </summary>
    public class ArrowLine
    {
        public double X1 { get; set; }

        public double Y1 { get; set; }

        public double X2 { get; set; }

        public double Y2 { get; set; }

        public double StrokeThickness { get; set; } = 3;
    }
}
