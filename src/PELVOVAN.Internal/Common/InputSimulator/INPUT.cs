/*
 * Keyboard input record for native interop: a 32-bit type tag plus a data block whose Keyboard
 * part is filled from either a virtual-key code or a raw scan code.
 */
using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.Internal.Common.InputSimulator
{
    public struct INPUT
    {
        [MarshalAs(UnmanagedType.U4)]
        public InputType Type; // 32 bit unsigned integer

        public MOUSEKEYBDHARDWAREINPUT Data;

        /// <summary>
        /// Creates a keyboard input using the given key code.
        /// </summary>
        /// <param name="keyCode"></param>
        public INPUT(VirtualKeyCode keyCode, KeyboardFlag flags)
        {
            // Map type 0 asks MapVirtualKey for the scan code of the virtual key; the result is
            // narrowed to short.
            uint msg = NativeMethods.MapVirtualKey((UInt16)keyCode, 0);
            this.Type = InputType.KEYBOARD;
            this.Data = new MOUSEKEYBDHARDWAREINPUT();
            this.Data.Keyboard.Vk = keyCode;
            this.Data.Keyboard.Flags = flags;
            this.Data.Keyboard.Scan = (short)msg;
        }


        public INPUT(short scanCode, KeyboardFlag flags)
        {
            this.Type = InputType.KEYBOARD;
            this.Data = new MOUSEKEYBDHARDWAREINPUT();
            this.Data.Keyboard.Scan = scanCode;
            // A high byte of 0xE0 marks an extended key. A scan code such as 0xE01D masked with
            // 0xFF00 gives 0xE000, so EXTENDEDKEY is added, while 0x001D keeps only the caller's
            // flags.
            if ((scanCode & 0xFF00) == 0xE000)
            {
                this.Data.Keyboard.Flags = flags | KeyboardFlag.EXTENDEDKEY;
            }
            else
            {
                this.Data.Keyboard.Flags = flags;
            }
        }
    }
}
