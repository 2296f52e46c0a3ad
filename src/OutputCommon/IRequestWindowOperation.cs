using OutputCommon.UI;
using System;

namespace OutputCommon
{
    /// <summary>
    /// Lets commands ask their window to come forward or close with a result.
    /// </summary>
    internal interface IRequestWindowOperation
    {
        /// <summary>
        /// Occurs when a command requests that the window be
        /// brought into the foreground
        /// </summary>
        event Action RequestForeground;

        /// <summary>
        /// Occurs when a command requests that the window close
        /// </summary>
        event Action<PluginDialogResult> RequestClose;
    }
}
