/*
 * Exposes one compile-time string constant through a static class, and suppresses three
 * code-analysis warnings for the whole type.
 */
using System.Diagnostics.CodeAnalysis;

namespace OutputCommon
{
    [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Debugging messages")]
    [SuppressMessage("Design", "CA1034:Nested types should not be visible")]
    [SuppressMessage("SonarLint", "S101:Class names should comply with a naming convention")]
    internal static class ProductConstants
    {
        /// <summary>
        /// The value is lowercase with no spaces between words.
        /// </summary>
        public const string CamtasiaProductName = "camtasiastudio";
    }
}
