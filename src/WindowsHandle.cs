/*
 * Wraps a raw window handle as an IWin32Window and tells whether a window object is usable,
 * meaning not null and with a non-zero handle.
 */
using System;
using System.Windows.Forms;

namespace Seagull.Security
{
    class WindowsHandle : IWin32Window
    {
        private IntPtr _hwnd;
        public WindowsHandle(IntPtr handle)
        {
            _hwnd = handle;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
        public static bool IsValidWindow(IWin32Window window)
        {
            if (window == null)
                return false;
            else if (window.Handle == IntPtr.Zero)
                return false;

            return true;
        }
    }
}
