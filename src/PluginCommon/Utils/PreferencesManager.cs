/*
 * Loads an XML-serialized T once, at construction, and saves it on demand. Callers change the
 * Preferences object in place and then call Write. ResetPreferences swaps in new defaults and
 * saves them. I/O, access and serialization failures never escape: reads fall back to new T() and
 * writes return false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using OutputUtils;

namespace PluginCommon.Utils
{
    /// <summary>
    /// Keeps preferences of type <typeparamref name="T"/> in an XML file. A missing or unreadable file
    /// gives new defaults.
    /// </summary>
    public sealed class PreferencesManager<T> : IPreferencesManager<T>
        where T : class, new()
    {
        /// <summary>
        /// A single serializer per T is shared by every instance, because building an XmlSerializer
        /// is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private readonly string _filePath;

        public PreferencesManager(string filePath)
        {
            _filePath = filePath;
            Preferences = Read();
        }

        public T Preferences { get; private set; }

        public bool Write()
        {
            try
            {
                // The folder is created first because File.Create does not create missing folders.
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                using (var stream = File.Create(_filePath))
                {
                    Serializer.Serialize(stream, Preferences);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        public void ResetPreferences()
        {
            Preferences = new T();
            // The result of Write is dropped, so a failed save still leaves the fresh defaults in
            // memory.
            Write();
        }

        private T Read()
        {
            if (!File.Exists(_filePath))
            {
                return new T();
            }

            try
            {
                using (var stream = File.OpenRead(_filePath))
                {
                    // A document that deserializes to null also gives defaults.
                    return Serializer.Deserialize(stream) as T ?? new T();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                return new T();
            }
        }
    }
}
