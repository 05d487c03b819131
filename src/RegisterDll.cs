/*
 * Registers a COM server DLL in-process by loading it through kernel32 and calling its exported
 * DllRegisterServer function through a delegate. The loaded module is released with FreeLibrary
 * when the call is done.
 */
using System;
using System.Runtime.InteropServices;
using Evratra.Secretary.BlackBox;

namespace Evratra.Secretary.RegisterDependencies
{
    public class RegisterDll
    {
        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "LoadLibraryExW")]
        public static extern IntPtr LoadLibraryEx(
            [MarshalAs(UnmanagedType.LPWStr)] string lpFileName,
            IntPtr hFile,
            [MarshalAs(UnmanagedType.U4)] LoadLibraryFlags dwFlags
            );

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [Flags]
        public enum LoadLibraryFlags : uint
        {
            DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
            LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
            LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008
        }

        [DllImport("kernel32")]
        public static extern IntPtr LoadLibrary(string lpLibFileName);

        /// <summary>
        /// DllRegisterServer returns an HRESULT, which is cast to int before it is checked.
        /// </summary>
        internal delegate uint DllRegisterServer();

        /// <summary>
        /// Only tests whether the file can be loaded through the normal DLL search; the registry is
        /// not read, and any exception gives false.
        /// </summary>
        public static bool IsDllRegistered(string DllName)
        {
            try
            {
                IntPtr pDll = LoadLibrary(DllName);

                if (pDll != IntPtr.Zero)
                {
                    FreeLibrary(pDll);
                }
                return pDll != IntPtr.Zero;
            }
            catch
            {
                return false;
            }

        }

        public  static void RegisterCOMDll(string file)
        {
            IntPtr hModule = IntPtr.Zero;
            try
            {
                // A flags value of zero asks for a normal load, so the DLL's own imports are
                // resolved before its code runs.
                hModule = LoadLibraryEx(file, IntPtr.Zero, 0);

                // If the export is missing, pFn is zero and GetDelegateForFunctionPointer throws,
                // so the error is logged instead of calling it.
                IntPtr pFn = GetProcAddress(hModule, "DllRegisterServer");

                DllRegisterServer proc = (DllRegisterServer)Marshal.GetDelegateForFunctionPointer
                    (pFn, typeof(DllRegisterServer));

                // Negative (failure) HRESULTs become exceptions and are logged below, while zero
                // or positive values return normally.
                Marshal.ThrowExceptionForHR((int)proc());
            }
            catch (Exception ex)
            {
               LLog.ErrorException(ex.Message, ex);
            }
            finally
            {
                FreeLibrary(hModule);
            }
        }
    }
}
