/*
 * Saves an object of type T to a file and loads it back with DataContractSerializer, which writes
 * the object as XML. One shared lock covers every write and read, so no two threads use these
 * methods at the same time.
 */
using System.IO;
using System.Runtime.Serialization;

namespace LMServerService.Helpers
{
    public static class BinarySerialization
    {
        private static readonly object ThisLock = new object();

        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            lock (ThisLock)
            {
                // Create truncates any existing file, while append adds the new document after the
                // content already there.
                using (Stream stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
                {
                    var serializer = new DataContractSerializer(typeof(T));
                    serializer.WriteObject(stream, objectToWrite);
                }
                System.GC.Collect();
            }
        }

        public static T ReadFromBinaryFile<T>(string filePath)
        {
            lock (ThisLock)
            {
                Stream stream = File.Open(filePath, FileMode.Open);
                var serializer = new DataContractSerializer(typeof(T));
                var nidObj = (T)serializer.ReadObject(stream);
                stream.Dispose();
                System.GC.Collect();
                return nidObj;
            }
        }
    }
}
