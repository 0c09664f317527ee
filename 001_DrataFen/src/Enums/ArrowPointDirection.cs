namespace DrataFen.Enums
{
    /// <summary>
    /// The side of a text box its arrow points out of.
    /// </summary>
    public enum ArrowPointDirection
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
