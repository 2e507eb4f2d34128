/*
 * XmlSerializer saves an object to an XML file and loads it back; both methods take the same
 * static lock, so within this process a read never overlaps a write of the file.
 */
using System.IO;
using System.Xml.Serialization;

namespace LMServerService.Helpers
{
    public static class XMLSerialization
    {
        private static readonly object ThisLock = new object();

        public static void WriteToXMLFile<T>(string filePath, T objectToWrite)
        {
            lock (ThisLock)
            {
                // FileMode.Create replaces any existing file, so each write starts from an empty
                // file.
                using (Stream stream = File.Open(filePath, FileMode.Create))
                {
                    new XmlSerializer(typeof(T)).Serialize(stream, objectToWrite);
                }
            }
        }

        /// <summary>
        /// Throws FileNotFoundException when the file does not exist.
        /// </summary>
        public static T ReadFromXMLFile<T>(string filePath)
        {
            lock (ThisLock)
            {
                using (Stream stream = File.Open(filePath, FileMode.Open))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
        }
    }
}
