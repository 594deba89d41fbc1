using System.IO;
using System.Xml.Serialization;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// Writes and reads objects as XML files (Inferences.xml). A reader may meet a file that is
    /// still being written and then fails; its callers retry.
    /// </summary>
    public static class SerializationHelper
    {
        public static void SerializeToXml(object value, string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                new XmlSerializer(value.GetType()).Serialize(stream, value);
            }
        }

        public static T DeserializeFromXml<T>(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
