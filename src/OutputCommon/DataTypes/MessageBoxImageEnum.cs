namespace OutputCommon.DataTypes
{
    /// <summary>
    /// Indicates a logical icon to display for <see cref="Commands.ShowMessageCommand"/> as MessageBoxImage.
    /// </summary>
    internal enum MessageBoxImageEnum
    {
        /// <summary>
        /// None is 0, the value of an uninitialised field.
        /// </summary>
        None,
        Error,
        Question,
        Warning,
        Information,
    }
}
