using System;
using System.IO;
using System.Xml.Serialization;

namespace XMLManager
{
    public static class XMLParser
    {
        public static object ParseXML(string path, Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (FileStream stream = File.OpenRead(path))
            {
                return serializer.Deserialize(stream);
            }
        }
    }
}
