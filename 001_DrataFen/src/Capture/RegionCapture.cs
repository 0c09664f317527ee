namespace DrataFen.Capture
{
    public static class RegionCapture
    {
        /// <summary>
        /// Which edges a drag may move: all (None), only the left or right edge (LeftRight), or
        /// only the top or bottom edge (TopBottom).
        /// </summary>
        public enum LimitDrag
        {
            None,
            LeftRight,
            TopBottom
        }
    }
}
