/*
 * Checks whether a configuration is bound to an organization and makes sure the matching key file
 * exists on the server. IsBindXunTong names the file after the FEID value and looks for it in the
 * App_Data folder found by GetKeyPath. When it is missing, the stored user parameter text is
 * decoded from base64 and written there by WriteFile.
 */
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.IO;
using System.Web;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    public class XTUtils
    {
        /// <summary>
        /// 验证是否绑定组织 
        /// </summary>
        /// <param name="xunTongConfig">已经建立了绑定关系的讯通信息</param>
        /// <returns></returns>
        public static bool IsBindXunTong(Context ctx, DynamicObject xunTongConfig)
        {
            // Bound means FEID holds a non-blank value; FEID 1001 maps to the file 1001.key.
            if (null != xunTongConfig && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(xunTongConfig["FEID"])) //表示绑定了讯通
            {
                string filePath = XTUtils.GetKeyPath("App_Data");
                string cacheName = string.Format("{0}.key", xunTongConfig["FEID"].ToString());
                filePath = Path.Combine(filePath, cacheName);
                if (File.Exists(filePath))
                {
                    return true;
                }
                else//表示本地缓存中没有文件
                {
                    // The parameter is loaded under the file name itself, so its stored text must
                    // be the base64 form of the key file.
                    string fileContext = ServiceHelper.GetService<Kingdee.BOS.Contracts.IUserParameterService>().Load(ctx, cacheName, -1, "");
                    if (!string.IsNullOrEmpty(fileContext))//从参数中加载文件XXX.KEY文件，根据该文件生成讯通接口调用的必须参数加密算法的参数
                    {
                        // Text that is not valid base64 makes FromBase64String throw, and nothing
                        // here catches it.
                        Byte[] fileBytes = Convert.FromBase64String(fileContext);
                        bool result = WriteFile(fileBytes, filePath);
                        if (result)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取路径信息
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static string GetKeyPath(string directory)
        {
            string dir = "";
            // Inside a web request the folder is mapped from the virtual path; without one, or if
            // mapping throws, it is taken under the application base directory.
            if (HttpContext.Current != null && HttpContext.Current.Server != null)
            {
                try
                {
                    string virtualPath = "~" + PathUtils.GetServerPath(directory);
                    dir = HttpContext.Current.Server.MapPath(virtualPath);
                }
                catch
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);
                }
            }
            else
            {
                dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);
            }
            if (!Directory.Exists(dir))
            {
                // A missing folder is tried once more with the bin segment removed, e.g.
                // C:\site\bin\App_Data becomes C:\site\App_Data; only a second miss is logged and
                // thrown.
                dir = dir.Replace("\\Bin", "").Replace("\\bin", "");
                if (!Directory.Exists(dir))
                {
                    Logger.Debug("XT BOS", "Path not found:" + dir);
                    throw new DirectoryNotFoundException(string.Format(ResManager.LoadKDString("服务器上找不到指定路径{0}", "002016030001225", SubSystemType.BOS), dir));
                }
            }
            return dir;
        }

        /// <summary>
        /// Returns false instead of throwing when opening or writing fails, and the stream is
        /// closed either way.
        /// </summary>
        private static bool WriteFile(Byte[] fileBytes, string fileName)
        {
            FileStream fs = null;
            try
            {
                //创建一个待写入的filestream
                fs = new FileStream(fileName, FileMode.OpenOrCreate);
                //开始写入操作
                fs.Write(fileBytes, 0, fileBytes.Length);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return true;
        }
    }
}
