// Stand-in for the platform's Kingdee.BOS.Util.XmlUtils: reads XML texts without resolving outside entities.
using System.IO;
using System.Xml;

namespace Kingdee.BOS.Util
{
    public static class XmlUtils
    {
        public static XmlDocument LoadSecureXmlDocByStr(string xml)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
            {
                doc.Load(reader);
            }
            return doc;
        }
    }
}
