/*
 * Declares the Windows constants and layouts that a mouse hook and window placement use. These are
 * the point and mouse-hook message structures, SetWindowPos flags, hook type codes, the mouse-move
 * message and its key-state bits, plus delegates for reporting cursor position and calling UI
 * code.
 */
using System;

namespace ralviTo.Classes.KeyAndMouseHook
{
    public struct POINT
    {
        public int X;
        public int Y;
    }
    public struct MouseHookStruct//鼠标钩子方法消息结构
    {
        public POINT Point;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public uint ExtraInfo;
    }
    public enum SetWindowPosFlags//窗口位置标志
    {
        SWP_NOSIZE = 0x0001,//保持大小
        SWP_NOMOVE = 0x0002,//保持位置
        SWP_NOZORDER = 0x0004,//保持Z序
        SWP_NOREDRAW = 0x0008,//不需要重画
        SWP_NOACTIVATE = 0x0010,//不需要激活
        SWP_FRAMECHANGED = 0x0020,//大小改变，仅仅在同SetWindowPos一起才发送WM_NCALCSIZE消息
        SWP_SHOWWINDOW = 0x0040,//显示窗口
        SWP_HIDEWINDOW = 0x0080,//隐藏窗口
        SWP_NOCOPYBITS = 0x0100,//窗口消除客户区
        SWP_NOOWNERZORDER = 0x0200,//保持所有者Z序位置
        SWP_NOSENDCHANGING = 0x0400,//不向窗口发送WM_WINDOWPOSCHANGING消息
        /// <summary>
        /// SWP_DRAWFRAME equals SWP_FRAMECHANGED, and SWP_NOREPOSITION equals SWP_NOOWNERZORDER, so
        /// each pair is one flag under two names.
        /// </summary>
        SWP_DRAWFRAME = 0x0020,//画窗口框( 定义为SWP_FRAMECHANGED
        SWP_NOREPOSITION = 0x0200,//保持所有者Z序位置
        SWP_DEFERERASE = 0x2000,//延时擦出
        SWP_ASYNCWINDOWPOS = 0x4000//异步调用
    }
    public enum WH_Codes//整型常量，表示钩子类型
    {
        /// <summary>
        /// These are SetWindowsHookEx hook type codes; 13 and 14 are the low-level hooks that see
        /// input for the whole desktop.
        /// </summary>
        WH_CALLWNDPROC = 4,
        WH_MOUSE = 7,
        WH_KEYBOARD_LL = 13,
        WH_MOUSE_LL = 14//属于全局钩子，可用来获取鼠标坐标
    }
    public enum WM_MOUSE//鼠标消息常量，指明方法何时被调用
    {
        WM_MOUSEMOVE = 0x0200//MOUSEMOVE消息
    }
    /// <summary>
    /// Each value is a single bit, so they combine; for example, the left button held with Shift
    /// gives 0x0005.
    /// </summary>
    public enum MK//鼠标键，表示当MOUSEMOVE消息发生时哪个鼠标键被按下
    {
        MK_CONTROL = 0x0008,//ctrl键
        MK_LBUTTON = 0x0001,//左键
        MK_MBUTTON = 0x0010,//中键
        MK_RBUTTON = 0x0002,//右键
        MK_SHIFT = 0x0004,//shift键
        MK_XBUTTON1 = 0x0020,//第一个x键
        MK_XBUTTON2 = 0x0040//第二个x键
    }
    public delegate void MouseUpdateEventHandler(int x, int y);//鼠标坐标更新事件，参数分别为鼠标当前坐标的X和Y
    public delegate void VoidCallback();//从.NET线程调用UI元素方法的委托
}
