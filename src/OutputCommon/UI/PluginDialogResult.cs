namespace OutputCommon.UI
{
    /// <summary>
    /// The result of the interaction with the Output's plug-in dialog.
    /// </summary>
    public enum PluginDialogResult
    {
        /// <summary>
        /// The UX is closed with no known specific action.
        /// </summary>
        DialogClosed = 0,

        /// <summary>
        /// The first/OK/Default button was pressed and the plug-in should attempt to complete the present operation.
        /// </summary>
        FirstButtonPressed = 1,

        /// <summary>
        /// The second/Cancel button was pressed and the plug-in should attempt to gracefully cancel the present operation.
        /// </summary>
        SecondButtonPressed = 2,

        /// <summary>
        /// The third/Extra-Options button was pressed and the plug-in should attempt to complete the present operation.
        /// </summary>
        ThirdButtonPressed = 3,
    }
}
