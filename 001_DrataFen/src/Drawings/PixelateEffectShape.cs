using DrataFen.Enums;
using DrataFen.Helpers;
using System.Drawing;

namespace DrataFen.Drawings
{
    public class PixelateEffectShape : BaseEffectShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.EffectPixelate;

        public override string OverlayText => "Pixelate";

        public override void ApplyEffect(Bitmap bmp)
        {
            ImageHelpers.Pixelate(bmp, 10);
        }
    }
}
