namespace DrataFen.Enums
{
    /// <summary>
    /// What an annotation shape is: a drawing on top of the image or an effect applied to it.
    /// </summary>
    public enum ShapeType
    {
        DrawingRectangle,
        DrawingFilledRectangle,
        DrawingFreehand,
        DrawingArrow,
        DrawingStep,
        DrawingTextBackground,
        DrawingTextOutline,
        EffectBlur,
        EffectHighlight,
        EffectPixelate
    }
}
