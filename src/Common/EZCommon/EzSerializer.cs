/*
 * Converts an object of type T to an XML string and back using XmlSerializer, creating a new
 * serializer on each call; T must be a public type with a public parameterless constructor.
 */
using System.IO;
using System.Xml.Serialization;

namespace EZCommon
{
    public class EzSerializer<T>
    {
        public string Serialize(T oObject)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(T));
            using (StringWriter Writer = new StringWriter())
            {
                Serializer.Serialize(Writer, oObject);
                return Writer.ToString();
            }
        }

        public T Deserialize(string sXml)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(T));
            using (StringReader Reader = new StringReader(sXml))
            {
                // Malformed or mismatched XML throws InvalidOperationException.
                return (T)Serializer.Deserialize(Reader);
            }
        }
    }
}
