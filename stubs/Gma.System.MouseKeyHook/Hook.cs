// Stand-in for Gma.System.MouseKeyHook (not served here): Hook.GlobalEvents() installs a Windows low-level mouse hook
// (SetWindowsHookEx WH_MOUSE_LL) on the calling thread, which must run a message loop (a WPF or WinForms UI thread).
namespace Gma.System.MouseKeyHook
{
    public static class Hook
    {
        /// <summary>Mouse events of the whole desktop, until the returned object is disposed.</summary>
        public static IKeyboardMouseEvents GlobalEvents()
        {
            return new GlobalMouseHook();
        }
    }
}
