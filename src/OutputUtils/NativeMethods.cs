/*
 * Declares two native hooks for tuning the WPF browser: WinINet's option setter, which records the
 * Win32 error code, and a COM service-provider interface whose QueryService returns an IDispatch
 * object.
 */
using System;
using System.Runtime.InteropServices;

namespace OutputUtils
{
    /// <summary>
    /// Native calls used by <see cref="UtilityMethods"/> to tune the WPF WebBrowser control.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleServiceProvider
        {
            /// <summary>
            /// With PreserveSig, a failure comes back as the returned HRESULT and is not thrown as
            /// an exception.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
    }
}
