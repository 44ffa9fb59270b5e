using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace Selnotia.Utilities
{
    public static class XmlSerializerUtils
    {
        #region Methods

        /// <summary>
        /// Creates a reader of the XML at the url, requested through the default proxy when it is used
        /// </summary>
        /// <param name="url"></param>
        /// <param name="useDefaultProxy"></param>
        /// <returns></returns>
        public static XmlReader CreateXmlReader(string url, ref bool useDefaultProxy)
        {
            WebRequest request = WebRequest.Create(url);
            request.Proxy = useDefaultProxy ? WebRequest.DefaultWebProxy : null;
            WebResponse response = request.GetResponse();

            return XmlReader.Create(response.GetResponseStream(), new XmlReaderSettings { CloseInput = true });
        }

        /// <summary>
        /// Deserializes an object of the type from the XML text
        /// </summary>
        public static object DeserializeXml(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        /// <summary>
        /// Deserializes an object of the type from the XML file
        /// </summary>
        public static object DeserializeXmlFromPath(Type type, string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        /// <summary>
        /// Retrieves the text of the first element with the name, null if there is none
        /// </summary>
        public static string RetrieveXmlElementValue(XmlReader reader, string elementName)
        {
            using (reader)
            {
                return reader.ReadToFollowing(elementName) ? reader.ReadElementContentAsString() : null;
            }
        }

        #endregion
    }
}
