/*
 * Filters the keyboard and mouse messages of the whole desktop while a page reads the device in the
 * background, so the user cannot start another action on the half-built tree. InstallHook sets
 * low-level hooks through Win32API; UnInstallHook removes them. The hook procedures are kept in
 * fields so that they stay alive while the hooks are set.
 */
using System;

namespace ralviTo.Classes.KeyAndMouseHook
{
    public class HocyHook
    {
        /// <summary>
        /// InstallHook's first argument for a filter of the keyboard and the mouse; any other value
        /// filters the keyboard only.
        /// </summary>
        public const string KeyAndMouse = "1";

        private IntPtr _keyboardHandle = IntPtr.Zero;
        private IntPtr _mouseHandle = IntPtr.Zero;
        private HookProc _keyboardProc;
        private HookProc _mouseProc;
        /// <summary>
        /// True lets the messages go on to the windows; false swallows them.
        /// </summary>
        private bool _passMessages;

        /// <summary>
        /// Sets the hooks once; a second call before UnInstallHook changes nothing.
        /// </summary>
        public void InstallHook(string hookType, bool passMessages)
        {
            _passMessages = passMessages;
            IntPtr module = Win32API.GetModuleHandle(IntPtr.Zero);
            if (_keyboardHandle == IntPtr.Zero)
            {
                _keyboardProc = new HookProc(FilterProc);
                _keyboardHandle = Win32API.SetWindowsHookEx(WH_Codes.WH_KEYBOARD_LL, _keyboardProc, module, 0);
            }
            if (hookType == KeyAndMouse && _mouseHandle == IntPtr.Zero)
            {
                _mouseProc = new HookProc(FilterProc);
                _mouseHandle = Win32API.SetWindowsHookEx(WH_Codes.WH_MOUSE_LL, _mouseProc, module, 0);
            }
        }

        public void UnInstallHook()
        {
            if (_keyboardHandle != IntPtr.Zero)
            {
                Win32API.UnhookWindowsHookEx(_keyboardHandle);
                _keyboardHandle = IntPtr.Zero;
            }
            if (_mouseHandle != IntPtr.Zero)
            {
                Win32API.UnhookWindowsHookEx(_mouseHandle);
                _mouseHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// A non-zero return swallows the message; negative codes must always be passed on.
        /// </summary>
        private int FilterProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            if (nCode < 0 || _passMessages)
            {
                return Win32API.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }
            return 1;
        }
    }
}
