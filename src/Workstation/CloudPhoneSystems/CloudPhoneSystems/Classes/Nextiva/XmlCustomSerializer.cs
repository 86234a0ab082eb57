/*
 * Converts between XML strings and objects with XmlSerializer. Serialization writes through a
 * UTF-8-reporting StringWriter so that the declaration names UTF-8.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace CloudPhoneSystems.Classes.Nextiva
{
    public static class XmlCustomSerializer
    {
        public static T DeserializeData<T>(string serializedData) where T : class,new()
        {
            var serializer = new XmlSerializer(typeof(T));
            // The as cast returns null if the result is another type. Malformed XML makes
            // Deserialize throw InvalidOperationException.
            return serializer.Deserialize(new StringReader(serializedData)) as T;
        }

        public static string SerializeData<T>(T data)
        {
            using (var stringwriter = new Utf8TextWriter())
            {
                // Uses the runtime type of data, so a derived instance serializes with its own
                // members. A null argument throws here.
                var serializer = new XmlSerializer(data.GetType());
                // The XmlWriter must be disposed before ToString so that its buffered output is
                // flushed into the string writer.
                using (var xmlWriter = XmlWriter.Create(stringwriter))
                {
                    serializer.Serialize(xmlWriter, data);
                }

                return stringwriter.ToString();
            }
        }
    }
}
