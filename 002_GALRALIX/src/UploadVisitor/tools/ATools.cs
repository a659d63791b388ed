/*
 * Base for tool handlers: subclasses implement handleRequest, and SendString passes text to
 * another top-level window, found by its title, through WM_COPYDATA. The text is encoded with the
 * system default code page into unmanaged memory, sent synchronously, then freed.
 */
using Newtonsoft.Json.Linq;
using UploadVisitor.Win32;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UploadVisitor.tools
{
    public abstract class ATools
    {
        public abstract void handleRequest();

        public bool SendString(string destWindow, UInt32 flag, string str)
        {
            // Flags above 0x8000 are refused before any window lookup; the flag travels to the
            // receiver in dwData.
            if (flag > 0x00008000)
            {
                return false;
            }
            try
            {
                int window = Win32Api.FindWindow(null, destWindow);
                if (window == 0)
                {
                    return false;
                }

                byte[] bytes = Encoding.Default.GetBytes(str);
                COPYDATASTRUCT d;

                d.dwData = (IntPtr)flag;
                d.cbData = bytes.Length;
                d.lpData = Marshal.AllocHGlobal(bytes.Length);
                try
                {
                    Marshal.Copy(bytes, 0, d.lpData, bytes.Length);
                    // SendMessage blocks until the receiving window has handled the message, so
                    // the buffer is freed only after the receiver is done with it.
                    Win32Api.SendMessage(window, Win32Api.WM_COPYDATA, 0, ref d);
                }
                finally
                {
                    // Freed in finally, so the unmanaged buffer is released even if copying or
                    // sending throws.
                    Marshal.FreeHGlobal(d.lpData);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
