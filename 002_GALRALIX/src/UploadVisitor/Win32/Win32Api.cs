using System;
using System.Runtime.InteropServices;

namespace UploadVisitor.Win32
{
    /// <summary>
    /// user32 calls for sending WM_COPYDATA to another program's window.
    /// </summary>
    class Win32Api
    {
        public const int WM_COPYDATA = 0x004A;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);
    }

    /// <summary>
    /// Field order and types follow the native COPYDATASTRUCT layout that SendMessage passes by
    /// reference; cbData is the byte count at lpData.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }
}
