using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace OutputUtils
{
    /// <summary>
    /// Utility methods that are shared across multiple packages from various plug-in contexts.
    /// </summary>
    public static class UtilityMethods
    {
        /// <summary>
        /// Suppress cookies for a window
        /// </summary>
        /// <param name="window">window to suppress cookies for</param>
        /// <remarks>
        /// In WPF, there is no way to change the "disable persistence" option on a web browser control, which makes it useless
        /// for sites that rely on cookies. This method tells IE to stop caching cookies for the browser controls of this process.
        /// </remarks>
        public static void SuppressCookiePersistence(Window window)
        {
            const int disableCookiePersistence = 3; // INTERNET_SUPPRESS_COOKIE_PERSIST
            // The buffer holds the int option value and is freed once the call returns.
            var pValue = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));
            Marshal.StructureToPtr(disableCookiePersistence, pValue, true);

            // The option applies to the whole process and takes no internet handle; a window handle
            // would make the call fail. The result is discarded, so a failure goes unreported.
            _ = NativeMethods.InternetSetOption(IntPtr.Zero, 81, pValue, 4); // 81 = INTERNET_OPTION_SUPPRESS_BEHAVIOR, 4 = sizeof(int)
            Marshal.FreeCoTaskMem(pValue);
        }

        /// <summary>
        /// Suppress Java / JavaScript errors that a Window can throw when it cannot run Java / JavaScript from the hidden/background frame.
        /// </summary>
        /// <param name="browser">window control that can throw java / javascript errors </param>
        /// <remarks>
        /// In WPF, if a control lives in a hidden browser frame, the java / javascript within that frame throws an error every time you
        /// try to invoke something that is java based such as a link.
        /// </remarks>
        public static void SuppressScriptErrors(WebBrowser browser)
        {
            // Each call adds another handler, and nothing removes it. Silent is set again after
            // every navigation, because each page load produces a new document.
            browser.Navigated += OnScriptSuppressedBrowserNavigated;
        }

        private static void OnScriptSuppressedBrowserNavigated(object sender, NavigationEventArgs e)
        {
            if (!(sender is WebBrowser browser))
            {
                return;
            }

            // Document is null, or not a service provider, before a page has loaded. In that case
            // nothing is set.
            var serviceProvider = browser.Document as NativeMethods.IOleServiceProvider;
            if (serviceProvider == null)
            {
                return;
            }

            var serviceGuid = new Guid("0002DF05-0000-0000-C000-000000000046");
            var iid = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

            // If the service is not found, webBrowser stays null and the next line does nothing.
            serviceProvider.QueryService(ref serviceGuid, ref iid, out var webBrowser);

            // Silent is set by late-bound COM dispatch because the WPF control does not expose it.
            webBrowser?.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { true });
        }

        /// <summary>
        /// Gets the file name for uploading to our server.
        /// </summary>
        /// <param name="filePath">upload file path</param>
        /// <remarks>
        /// Normally, this is just the file name minus extension, but sometimes
        /// the file name is exposed as a GUID where the actual name can be found
        /// in the file's metadata.  This check is done for temp output files,
        /// which are GUIDs.  If this is the case, use the created time from the metadata,
        /// otherwise just return the raw info.
        /// </remarks>
        /// <returns>upload name</returns>
        public static string GetUploadFileName(string filePath)
        {
            var fileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
            // GetTempPath ends in a separator, so one is appended to the directory. The match is
            // an exact string compare, so a different case or path form gives false.
            var isTempFile = $"{Path.GetDirectoryName(filePath)}\\" == Path.GetTempPath();

            // GUID names and temp files get a time-based name. Anything else keeps its name
            // without the extension.
            if (!Guid.TryParse(fileNameNoExtension, out _) && !isTempFile)
            {
                return fileNameNoExtension;
            }

            var fileInfo = new FileInfo(filePath);
            // Quoted literals keep the separators fixed in every culture. This is local time on a
            // 24-hour clock.
            return fileInfo.CreationTime.ToString("yyyy'-'MM'-'dd'_'HH'-'mm'-'ss");
        }

        /// <summary>
        /// Gets the product version of the hosting process.
        /// </summary>
        /// <returns>major.minor.build version (major.minor when it has two parts), or an empty string if the main module or a
        /// readable version is unavailable</returns>
        public static string GetProductVersion()
        {
            var mainModule = Process.GetCurrentProcess().MainModule;
            if (mainModule == null)
            {
                return string.Empty;
            }

            // A text suffix such as "-beta" is dropped.
            if (!Version.TryParse(mainModule.FileVersionInfo.ProductVersion?.Split(' ', '-', '+')[0], out var version))
            {
                return string.Empty;
            }

            return version.ToString(version.Build < 0 ? 2 : 3);
        }
    }
}
