namespace OutputCommon.UI
{
    /// <summary>
    /// Represents the ability for a WindowViewModel object to be informed
    /// by a Window on when it is done being constructed. Sometimes certain
    /// tasks must be accomplished once a window is created, and this interface
    /// gives us a uniform way to handle those tasks.
    /// 
    /// This follows the singular principle of interfaces very well.
    /// </summary>
    internal interface ISupportsInitialize
    {
        /// <summary>
        /// Called directly after a Window has loaded.
        /// </summary>
        void Initialize();
    }
}
