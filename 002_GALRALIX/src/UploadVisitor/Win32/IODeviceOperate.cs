/*
 * Holds Win32 window message codes for mouse buttons, mouse movement, keys, characters and paste.
 * IODeviceOperate has no members.
 */
namespace UploadVisitor.Win32
{
    class IODeviceOperate
    {
    }
    class Win32Msg
    {
       /// <summary>
       /// The two mouse button codes are typed uint while the other codes are int.
       /// </summary>
       public  const uint WM_LBUTTONDOWN =0x0201;
        public const uint WM_LBUTTONUP = 0x0202;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_PASTE = 0x0302;
        public const int WM_CHAR = 0x0102;
        public const int WM_MOUSEMOVE = 0x0200;
    }
}
