using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;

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
            string outdata = "";
            byte[] stringToByte = outStream.ToArray();
            for (int i = 0; i < stringToByte.Length; i++)
            { outdata += (char)stringToByte[i]; }
            return outdata;
        }

        public MemoryStream GetXMLStream()
        {
            MemoryStream outStream = new MemoryStream();
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            writer.Serialize(outStream, this);
            outStream.Position = 0;            
            return outStream;
        }

        public static T LoadFromXML(string xml)
        {
            byte[] buff = new byte[xml.Length];
            for (int i = 0; i < buff.Length; i++)
            { buff[i] = (byte)xml[i]; }
            MemoryStream inStream = new MemoryStream(buff);
            System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.Xml.XmlTextReader inXML = new System.Xml.XmlTextReader(inStream);
            inXML.XmlResolver = null;

            T obj = (T)reader.Deserialize(inXML);

            inXML.Close();
            return obj;
        }

    }
}
