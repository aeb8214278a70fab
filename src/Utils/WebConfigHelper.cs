/*
 * Supplies the login URL from the platform's request utilities and a site ID. The ID is read from
 * App_Data\SiteInfo.xml under the application base directory and cached in a static field for
 * later calls.
 */
using Kingdee.BOS.Log;
using System;
using System.IO;
using System.Xml;

namespace Kingdee.BOS.App.Core.Utils
{
    internal static class WebConfigHelper
    {
        private static string curSiteId;

        internal static string GetLoginUrl()
        {
            return Kingdee.BOS.Util.RequestUtils.GetLoginUrl();
        }

        internal static string CurrentSiteId
        {
            get
            {
                if (curSiteId == null)
                {
                    // The first caller that finds the field unset loads it while holding a lock on
                    // the type.
                    lock (typeof(WebConfigHelper))
                    {
                        string defaultPath = AppDomain.CurrentDomain.BaseDirectory;
                        string filePath = Path.Combine(defaultPath, "App_Data\\SiteInfo.xml");
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(filePath);
                            // Reads the Id element directly under the root, whatever the root is
                            // named.
                            XmlNode node = doc.SelectSingleNode("/" + doc.DocumentElement.Name + "/Id");
                            curSiteId = node.InnerText;
                        }
                        catch (Exception ex)
                        {
                            // Any failure, such as a missing file or Id element, stores a fixed
                            // default, so the file is not read again.
                            curSiteId = "K3Cloud";
                            Logger.Error("", "Fail to read Site ID" + ex.Message, ex);
                        }
                    }
                }

                return curSiteId;
            }
        }
    }
}
