using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.Internal.Common.InputSimulator
{
    /// <summary>
    /// The type of an INPUT given to SendInput.
    /// </summary>
    public enum InputType : uint
    {
        MOUSE = 0,
        KEYBOARD = 1,
        HARDWARE = 2
    }

    /// <summary>
    /// Flags of a keyboard INPUT.
    /// </summary>
    [Flags]
    public enum KeyboardFlag : uint
    {
        EXTENDEDKEY = 0x0001,
        KEYUP = 0x0002,
        UNICODE = 0x0004,
        SCANCODE = 0x0008
    }

    /// <summary>
    /// Virtual key codes.
    /// </summary>
    public enum VirtualKeyCode : ushort
    {
    }

    /// <summary>
    /// The KEYBDINPUT structure.
    /// </summary>
    public struct KEYBDINPUT
    {
        public VirtualKeyCode Vk;
        public short Scan;
        public KeyboardFlag Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    /// <summary>
    /// The union of the mouse, keyboard and hardware input of an INPUT; the keyboard part.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct MOUSEKEYBDHARDWAREINPUT
    {
        [FieldOffset(0)]
        public KEYBDINPUT Keyboard;
    }
}
