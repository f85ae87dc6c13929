/*
 * Gives a type an XML round trip through XmlSerializer. The two Get methods serialize the current
 * instance, and LoadFromXML builds a new one from a string. Because the serializer is built for
 * typeof(T) and is handed this, the instance must be a T; data_P_short meets this by passing
 * itself as T.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Text;

namespace TorsaRen.Helpers
{
    [Serializable]
    public class cSerializeXML<T>
    {
        public string GetXMLString()
        {
            MemoryStream outStream = new MemoryStream();
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            writer.Serialize(outStream, this);
            return Encoding.UTF8.GetString(outStream.ToArray());
        }

        public MemoryStream GetXMLStream()
        {
            MemoryStream outStream = new MemoryStream();
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            writer.Serialize(outStream, this);
            // Rewinds the stream so a reader starts at the beginning of the XML rather than at its
            // end.
            outStream.Position = 0;            
            return outStream;
        }

        public static T LoadFromXML(string xml)
        {
            byte[] buff = Encoding.UTF8.GetBytes(xml);
            MemoryStream inStream = new MemoryStream(buff);
            System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.Xml.XmlTextReader inXML = new System.Xml.XmlTextReader(inStream);
            // With no resolver, external DTDs and entities named in the XML are not fetched.
            inXML.XmlResolver = null;

            T obj = (T)reader.Deserialize(inXML);

            inXML.Close();
            return obj;
        }

    }
}
