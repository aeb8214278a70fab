/*
 * Scheduled job that empties the server's temporary folder under the application base directory:
 * every subfolder, recursively, and every file inside it is deleted, while the folder itself
 * stays. Entries that cannot be deleted are skipped silently, so one locked file does not stop the
 * rest.
 */
using Kingdee.BOS.Contracts;
using System;
using Kingdee.BOS.Core;
using System.IO;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 清除临时文件文件夹的定时服务
    /// </summary>
    public class ClearTemporaryFolderService : IScheduleService
    {
        // 服务器路径
        private static string K3CloudServerPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 定时服务实现，清理服务器临时文件夹
        /// </summary>
        public void Run(Context ctx, Schedule schedule)
        {
            // The target is the AppDomain base directory combined with KeyConst.TEMPFILEPATH, the
            // base read once into the static field.
            DeleteAllFiles(Path.Combine(K3CloudServerPath, KeyConst.TEMPFILEPATH));
        }

        /// <summary>
        /// 清理临时文件
        /// </summary>
        /// <param name="strPath"></param>
        private void DeleteAllFiles(string strPath)
        {
            strPath = strPath.Trim().ToString();
            // A missing folder makes the run do nothing; both listings are taken before any
            // deletion starts.
            if (Directory.Exists(strPath))
            {
                //获取文件夹下的所有文件夹
                string[] dirs = Directory.GetDirectories(strPath);
                //获取文件夹下的所有文件
                string[] files = Directory.GetFiles(strPath);
                foreach (string dir in dirs)
                {
                    // Each entry is checked again because it may vanish between listing and
                    // deleting; any exception only skips that entry.
                    if (Directory.Exists(dir))
                    {
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
        }
    }
}
