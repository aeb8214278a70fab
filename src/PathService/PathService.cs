using System;
using System.Web;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Core;

namespace Kingdee.BOS.App.Core.PathService
{
    public class PathService : IPathService
    {
        /// <summary>
        /// 取得程序集所在路径，等同Bin目录
        /// </summary>
        /// <returns></returns>
        public string GetAppServerAssemblyPath()
        {
            // Resolves "Bin" against the application's physical root, independent of the current request.
            return System.IO.Path.Combine(HttpRuntime.AppDomainAppPath, "Bin");
        }

        /// <summary>
        /// 取得应用服务器的主机名
        /// </summary>
        /// <returns></returns>
        public string GetAppServerHostName()
        {
            // This is the NetBIOS name of the machine running the app server.
            return System.Environment.MachineName;
        }
    }
}
