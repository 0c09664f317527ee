using System.Drawing;

namespace DrataFen.Drawings
{
    /// <summary>
    /// Annotation that changes the screen image under it instead of painting over it.
    /// </summary>
    public abstract class BaseEffectShape : BaseShape
    {
        public abstract string OverlayText { get; }

        /// <summary>
        /// Changes the whole bitmap it is given, which the caller cuts to the shape's rectangle.
        /// </summary>
        public abstract void ApplyEffect(Bitmap bmp);
    }
}
