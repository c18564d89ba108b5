/*
 * Downloads an installer package whose URL is kept in Config.xml beside the executable, saving it
 * as filePath\sys.zip, so sys serves as both the lookup path and the file name.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace InstallTools
{
    public class DownloadHelper
    {
        /// <summary>
        /// 下载方法
        /// </summary>
        public static void WriteFileBlock(string filePath, string sys)
        {
            string xml;
            using (FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + @"Config.xml", FileMode.Open))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    xml = sr.ReadToEnd();
                }
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while parsing.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            // sys is an XPath relative to the root element. Only the first match is used, and if
            // nothing matches this line throws.
            string url = root.SelectNodes(sys)[0].InnerText.Trim();
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, string.Format(@"{0}\{1}.zip", filePath, sys));
            }
        }
    }
}
