/*
 * Applies a highlight to a bitmap by passing it to ImageHelpers.HighlightImage with
 * HighlightColor, which starts as yellow, and Strength, which is zero until set.
 */
using DrataFen.Enums;
using DrataFen.Helpers;
using System.Drawing;

namespace DrataFen.Drawings
{
    public class HighlightEffectShape : BaseEffectShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.EffectHighlight;

        public Color HighlightColor { get; set; } = Color.Yellow;

        public int Strength { get; set; }

        public override string OverlayText => "Highlight";

        public override void ApplyEffect(Bitmap bmp)
        {
            ImageHelpers.HighlightImage(bmp, HighlightColor, Strength);
        }
    }
}
