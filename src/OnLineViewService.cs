/*
 * Reads the online-preview data for one stored file from T_BAS_FileServerFileInfo, using a
 * parameterized file id, and maps the row to an OnLineView. Returns null when no row matches.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Objects.OnLineView;
using Kingdee.BOS.Util;
using System.Linq;

namespace Kingdee.BOS.App.Core {
    public class OnLineViewService: IOnLineViewService {
        /// <summary>
        /// 查询文件的在线预览信息
        /// </summary>
        public OnLineView GetSwfInfo(Context ctx, string fileid) {

            var fileIdParam = new SqlParam("@ffileid", KDDbType.String, fileid);

            string sql = "select fswflocationpath,fswfcount,FPreviewFilePath from T_BAS_FileServerFileInfo where ffileid = @ffileid";

            var queryResult = App.Data.DBUtils.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, new SqlParam[] { fileIdParam });

            if (queryResult == null || queryResult.Count <= 0)
                return null;
            // If several rows share the file id, only the first one returned is used.
            var fileInfo = queryResult.First();

            var result = new OnLineView() {
                SwfLocationPath = ObjectUtils.GetString(fileInfo["fswflocationpath"]),
                PreviewFilePath = ObjectUtils.GetString(fileInfo["FPreviewFilePath"]),
            };
            int swfCount;
            // An empty or non-numeric page count leaves swfCount at 0, because TryParse sets it to 0 on
            // failure.
            int.TryParse(ObjectUtils.GetString(fileInfo["fswfcount"]), out swfCount);
            result.SwfCount = swfCount;

            return result;
        }
    }
}
