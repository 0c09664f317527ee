/*
 * Kinds of warning a WarningModel can carry; there is one.
 */
namespace DrataFen.Warnings
{
    public enum WarningType
    {
        NoHotKeysConfigured
    }
}
