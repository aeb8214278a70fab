/*
 * Resolves file records by id for the current context. Ids with a cached entry are served from the
 * per-file cache. The rest are read in one query that joins the file table to a table-valued list
 * of the missing ids and left-joins the directory table. Each row is mapped to a KDFile through
 * GetFileInfo, stamped with the context's database id, added to the result and then cached so
 * later calls skip the query. The result holds cached files first, then fetched rows in reader
 * order, not in the caller's id order.
 */
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.AppServer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Kingdee.BOS.Util;
using System.Linq;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.FileServer
{
    class FileServerService : AppServerObject
    {
        /// <summary>
        /// The context extract KD files
        /// </summary>
        /// <param name="fileIds">The ids.</param>
        /// <returns></returns>
        public List<KDFile> GetKdFiles(List<string> fileIds)
        {
            List<KDFile> kdFileInfos = new List<KDFile>();
            // A missing context, a null list or an empty list yields an empty list rather than
            // null, and touches neither the cache nor the database.
            if (this.Context == null || fileIds == null || fileIds.Count <= 0)
            {
                return kdFileInfos;
            }
            kdFileInfos = GetKdFilesFromCache(fileIds);
            // Keeps the requested ids that no cached file matched; requesting [a, b, a] with only
            // a cached gives [b]. Duplicates of a missed id survive here and are removed by the
            // Distinct below.
            var ids = fileIds.Where(a => kdFileInfos.Count(b => b.ID == a) == 0).ToList();
            if (ids.Count <= 0)
            {
                return kdFileInfos;
            }
            List<KDFile> kdFiles = new List<KDFile>();
            // Distinct keys feed the table-valued @FFILEID parameter, and the expression built
            // from it is joined on its FID column. Each found id therefore yields one row, and
            // unknown ids yield none.
            string[] keys = ids.Distinct().ToArray();
            string inStr = StringUtils.GetSqlWithCardinality(keys.Length, "@FFILEID", 2);
            SqlParam prm = new SqlParam("@FFILEID", KDDbType.udt_varchartable, keys);
            string strsql = @"SELECT F.*, D.FDirPath, D.FTenantDir 
                        FROM T_BAS_FileServerFileInfo F INNER JOIN " + inStr + @" TEMP ON F.FFILEID = TEMP.FID 
                        LEFT JOIN T_BAS_FileserverDirInfo D
                        ON F.FFileServerDirID = D.FFileServerDirID";
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, strsql, new SqlParam[] { prm }))
            {
                while (dataReader.Read())
                {
                    KDFile kdfile = GetFileInfo(dataReader);
                    if (kdfile != null)
                    {
                        // The database id is set before caching, so cached copies carry it too.
                        kdfile.dbid = this.Context.DBId;
                    }
                    kdFiles.Add(kdfile);
                }
            }
            kdFileInfos.AddRange(kdFiles);
            // Only freshly read files are written to the cache; entries that came from the cache
            // are left as they were.
            SetKdFilesCache(kdFiles);
            return kdFileInfos;
        }

        private List<KDFile> GetKdFilesFromCache(List<string> fileIds)
        {
            List<KDFile> result = new List<KDFile>();
            fileIds.ForEach(fileId =>
            {
                // Each id is looked up on its own under the context's area key and the region name
                // shared with SetKdFilesCache, with the key "kdFile" plus the id. Anything that is
                // not a KDFile counts as a miss.
                Object obj = CacheUtil.GetCache(Context.GetAreaCacheKey(), "GetKdFilesFromCache", $"kdFile{fileId}");
                if (obj is KDFile)
                {
                    result.Add(obj as KDFile);
                }
            });
            return result;
        }

        private void SetKdFilesCache(List<KDFile> kdFiles)
        {
            kdFiles.ForEach(kdFile =>
                            CacheUtil.SetCache(Context.GetAreaCacheKey(), "GetKdFilesFromCache", $"kdFile{kdFile.ID}", kdFile));
        }

        /// <summary>
        /// Gets the file info.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        private KDFile GetFileInfo(IDataReader reader)
        {
            // The directory path comes from the LEFT JOIN, so it is empty when the file has no
            // matching directory row.
            string physicalRootPath = GetDataReaderValue(reader, "FDirPath", string.Empty);
            string fileName = GetDataReaderValue(reader, "FFileName", string.Empty);
            // Numeric columns default to "0", so a null value parses to zero. FCreateDate has no
            // such default and must hold a parseable date. IsCompleted is true for any value other
            // than "0", and null counts as "0". Both swfDirPath and ThumbNailPath are the
            // directory path combined with the trimmed tenant directory.
            return new KDFile()
            {
                ID = GetDataReaderValue(reader, "FFileID", string.Empty),
                FileServerDirId = GetDataReaderValue(reader, "FFileServerDirID", string.Empty),
                Name = fileName,
                Location = GetDataReaderValue(reader, "FLocationPath", string.Empty),
                RelativePath = GetDataReaderValue(reader, "FRelativePath", string.Empty),
                CreateTime = DateTime.Parse(GetDataReaderValue(reader, "FCreateDate", string.Empty)),
                UserId = int.Parse(GetDataReaderValue(reader, "FCreatorId", "0")),
                FileSize = long.Parse(GetDataReaderValue(reader, "FFileSize", "0")),
                IsCompleted = GetDataReaderValue(reader, "FIsCompleted", "0") != "0",
                swflocation = GetDataReaderValue(reader, "FSWFLOCATIONPATH", string.Empty),
                SwfCount = int.Parse(GetDataReaderValue(reader, "FSwfCount", "0")),
                PreviewFilePath = GetDataReaderValue(reader, "FPreviewFilePath", string.Empty),
                FileStorage = int.Parse(GetDataReaderValue(reader, "FFILESTORAGE", "0")),
                FileServerId = int.Parse(GetDataReaderValue(reader, "FFileServerId", "0")),
                ThumbnailId = GetDataReaderValue(reader, "FThumbnailId", string.Empty),
                suffix = Path.GetExtension(fileName),
                swfDirPath = Path.Combine(physicalRootPath, GetDataReaderValue(reader, "FTenantDir",string.Empty).Trim()),
                ThumbNailPath = Path.Combine(physicalRootPath, GetDataReaderValue(reader, "FTenantDir", string.Empty).Trim())
            };
        }

        /// <summary>
        /// Gets the data reader value.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private string GetDataReaderValue(IDataReader dataReader, string key, string defaultValue)
        {
            // The key must name a column in the reader's result set. Null and DBNull both give the
            // default; any other value is returned through ToString, which GetFileInfo then
            // parses.
            object val = dataReader[key];
            if (val == null || val == DBNull.Value)
            {
                return defaultValue;
            }
            return val.ToString();
        }

        public FileServerService(Context ctx) : base(ctx)
        {
        }
    }
}
