using DrataFen.Enums;
using DrataFen.Helpers;
using System.Drawing;

namespace DrataFen.Drawings
{
    public class BlurEffectShape : BaseEffectShape
    {
        public override ShapeType ShapeType { get; } = ShapeType.EffectBlur;

        public override string OverlayText => "Blur";

        public override void ApplyEffect(Bitmap bmp)
        {
            ImageHelpers.Blur(bmp, 15);
        }
    }
}
