// Stand-in for Gma.System.MouseKeyHook's IKeyboardMouseEvents (not served here): the global mouse events used.
using System;
using System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    public interface IKeyboardMouseEvents : IDisposable
    {
        /// <summary>A mouse button went down anywhere on the desktop; X/Y are screen coordinates.</summary>
        event MouseEventHandler MouseDown;
    }
}
