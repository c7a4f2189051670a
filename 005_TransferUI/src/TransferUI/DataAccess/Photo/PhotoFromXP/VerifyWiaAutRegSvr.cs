/*
 * Registers the WIA automation COM library, wiaaut.dll, in-process and reports whether it worked.
 * It calls the DLL's exported DllRegisterServer through P/Invoke. Callers get the shared instance
 * from CreateInstence and call VerifyRegistryKey. VerifyRegistryKey runs RegSvrWiaAUT and treats
 * any negative HRESULT as failure; exceptions are logged and also give false.
 */
using System;
using System.Runtime.InteropServices;
using ToolsHelper.SysLog;

namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    public class VerifyWiaAUTRegSvr
    {
        /// <summary>
        /// Shared instance, built on the first CreateInstence call and returned unchanged on every
        /// later call.
        /// </summary>
        private static VerifyWiaAUTRegSvr _instence;

        /// <summary>
        /// This is the standard COM self-registration export. The int it returns is an HRESULT,
        /// which is negative on failure.
        /// </summary>
        [DllImport("wiaaut.dll", EntryPoint = "DllRegisterServer")]
        public static extern int DllRegisterServer();

        [DllImport("wiaaut.dll", EntryPoint = "DllUnregisterServer")]
        public static extern int DllUnregisterServer();

        public static VerifyWiaAUTRegSvr CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new VerifyWiaAUTRegSvr();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        private int RegSvrWiaAUT()
        {
            int registerRes = 0;
            try
            {
                // If this call throws, for example because the DLL cannot be loaded, registerRes
                // is still 0 when it is logged, and the exception is passed on to the caller.
                registerRes = DllRegisterServer();
            }
            catch
            {
                LogMessager.WriteInfo("DllRegister Server:" + registerRes); 
                throw;
            }
            return registerRes;
        }

        private void UnRegSvrWiaAUT()
        {
            int unRegisterRes = 0;
            try
            {
                unRegisterRes = DllUnregisterServer();
            }
            catch
            {
                LogMessager.WriteInfo("UnDllRegister Server:" + unRegisterRes); 
            }
        }

        /// <summary>
        /// 注册每一个WIA，判断wia是否成功注册
        /// </summary>
        /// <returns></returns>
        public bool VerifyRegistryKey()
        {
            bool res = true;
            try
            {
                int registerResult = RegSvrWiaAUT();
                // By HRESULT convention, S_OK is 0 and failure codes have the high bit set. So
                // only negative values count as failure, and positive success codes count as
                // registered.
                if (registerResult < 0)
                {
                    res = false;
                }
            }
            catch (Exception ex)
            {
                res = false;
                //记录日志
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message), LogMessager.LogMessageType.Error);
            }
            return res;
        }
    }
}
