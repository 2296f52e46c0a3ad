using System;

namespace PluginCommon.Utils
{
    public static class FormatProviderExtensions
    {
        /// <summary>
        /// string.Format with this format provider, e.g. CultureInfo.InvariantCulture.CIFormat("{0} done", name).
        /// </summary>
        public static string CIFormat(this IFormatProvider formatProvider, string format, params object[] args)
        {
            return string.Format(formatProvider, format, args);
        }
    }
}
