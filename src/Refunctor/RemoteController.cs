using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Refunctor.PowerPack
{
    /// <summary>Sends commands to the host's main window.</summary>
    public static class RemoteController
    {
        const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// Sends text, as UTF-16 with its terminating zero, by WM_COPYDATA to this process's main
        /// window; true when the window handled it.
        /// </summary>
        public static bool sendCopyDataMessage(string text)
        {
            var data = new CopyDataStruct { cbData = (text.Length + 1) * 2, lpData = Marshal.StringToHGlobalUni(text) };
            try
            {
                return SendMessage(Process.GetCurrentProcess().MainWindowHandle, WM_COPYDATA, IntPtr.Zero, ref data) != IntPtr.Zero;
            }
            finally
            {
                Marshal.FreeHGlobal(data.lpData);
            }
        }
    }
}
