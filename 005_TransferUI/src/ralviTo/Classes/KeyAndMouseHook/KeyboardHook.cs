/*
 * Declares the message layout, keyboard message codes and callback signature for a Windows
 * keyboard hook, with fields in KBDLLHOOKSTRUCT order.
 */
using System;
namespace ralviTo.Classes.KeyAndMouseHook
{
    public struct KeyboardHookStruct//键盘钩子方法消息传递结构
    {
        public uint VKCode;
        public uint ScanCode;
        public uint Flags;
        public uint Time;
        public uint ExtraInfo;
    }
    public enum WM_KEYBOARD//键盘消息枚举
    {
        WM_KEYDOWN = 0x100,//普通键按下
        WM_KEYUP = 0x101,//普通键抬起
        WM_SYSKEYDOWN=0x0104,//系统键按下
        WM_SYSKEYUP=0x0105//系统键抬起
    }
    public delegate int HookProc(int nCode, Int32 wParam, IntPtr lParam);//钩子程序委托
}
