/*
 * Loads a native library from a path, returns delegates for its exports by name, and frees the
 * library when finalized. The library's folder is on the DLL search path only during LoadLibrary,
 * so dependencies beside it resolve.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DALMELIO.Extension.MidaDor.Util
{
    //声明DLL加载类来取得某方法的地址
    public class DllInvoke
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);
        [DllImport("Kernel32.dll")]
        public static extern int FormatMessage(int flag, ref IntPtr source, int msgid, int langid, ref string buf, int size, ref IntPtr args);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(string path);

        public static string GetSysErrMsg(int errCode)
        {
            IntPtr tempptr = IntPtr.Zero;
            string msg = null;
            // The flags ask for the system message text for errCode in the default language, with
            // inserts ignored.
            FormatMessage(0x1300, ref tempptr, errCode, 0, ref msg, 255, ref tempptr);
            return msg;
        }
        //构造函数，传入DLL路径，加载DLL
        public DllInvoke(String DLLPath)
        {
            SetDllDirectory(Path.GetDirectoryName(DLLPath));
            hLib = LoadLibrary(DLLPath);
            // Read before SetDllDirectory(null), which also sets the last-error value and would
            // replace the loader's code.
            int errCode = Marshal.GetLastWin32Error();
            SetDllDirectory(null);
            // A failed load throws with the loader's error text.
            if (hLib.Equals(IntPtr.Zero))
            {
                throw new DllNotFoundException(GetSysErrMsg(errCode));
            }
        }

        //析构函数，释放掉DLL
        ~DllInvoke()
        {
            // Delegates from Invoke point into this library, so the DllInvoke must stay reachable
            // while they are used.
            FreeLibrary(hLib);
            hLib = IntPtr.Zero;
        }

        //取得DLL中的函数指针
        public Delegate Invoke(String APIName, Type t)
        {
            // An unknown name yields a zero address, which GetDelegateForFunctionPointer rejects
            // by throwing; t must be a delegate type matching the export.
            IntPtr api = GetProcAddress(hLib, APIName);
            return (Marshal.GetDelegateForFunctionPointer(api, t));
        }

        private IntPtr hLib;
    }
}
