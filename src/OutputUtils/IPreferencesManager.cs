namespace OutputUtils
{
    /// <summary>
    /// Interface for preferences management class
    /// </summary>
    /// <typeparam name="T">Object type to store preferences in</typeparam>
    public interface IPreferencesManager<out T>
        where T : class, new()
    {
        /// <summary>
        /// Get the loaded preferences
        /// </summary>
        T Preferences { get; }

        /// <summary>
        /// Write preferences file to disk
        /// </summary>
        /// <returns>true if the preferences were written successfully to disk, false otherwise</returns>
        bool Write();

        /// <summary>
        /// Resets preference file to default values
        /// </summary>
        void ResetPreferences();
    }
}
