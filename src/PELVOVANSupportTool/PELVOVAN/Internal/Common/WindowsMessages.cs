namespace PELVOVAN.Internal.Common
{
    // See:
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms632603.aspx#system_defined
    public enum WindowsMessages
    {
        WM_NULL = 0,  // 0x0000
        WM_DESTROY = 2,  // 0x0002.
        WM_QUIT = 18,  // 0x0012 
        WM_INPUT = 255,  // 0x00FF 
        /// <summary>
        /// WM_KEYFIRST and WM_KEYDOWN share 256, so converting the value back to a name may yield
        /// either.
        /// </summary>
        WM_KEYFIRST = 256,  // 0x0100
        WM_KEYDOWN = 256,  // 0x0100 
        WM_KEYUP = 257,  // 0x0101
        WM_SYSKEYDOWN = 260,  // 0x104
        WM_SYSKEYUP = 261,  // 0x105
        WM_KEYLAST_PRE501 = 264,  // 0x0108
        WM_KEYLAST = 265,  // 0x0109,
        WM_MOUSEFIRST = 512,  // 0x0200
        WM_MOUSELAST_3_BTN = 521,  // 0x0209
        WM_MOUSELAST_WHEEL = 522,  // 0x020A
        WM_MOUSELAST = 525,  // 0x020D
        /// <summary>
        /// Members are not in numeric order, so do not rely on declaration order.
        /// </summary>
        WM_NCHITTEST = 132,  // 0x0084
        WM_TIMER = 275,  // 0x0113
        WM_USER = 1024,  // 0x0400
        WM_APP = 32768,  // 0x8000

        // Undefined user message that we use for PreLogon signaling.
        PELVOVAN_USER_LOGOFF = 0x0445,
    }
}
