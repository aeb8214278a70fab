/*
 * Loads registered alert-object plug-in records for a comma-separated id list and maps each row to
 * a WarnObjRegPluginModel. Each record is joined with its description in the current user's
 * locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Warn;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.BusinessEntity.Warn.WarnObject;

namespace Kingdee.BOS.App.Core.Warn.WarnObject
{
    public class WarnObjectService : Kingdee.BOS.Contracts.Warn.IWarnObjectService
    {
        /// <summary>
        /// 获取所选监控对象插件的列表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ids">插件Id，以逗号分隔</param>
        /// <returns>监控对象插件列表</returns>
        public List<WarnObjRegPluginModel> GetWarnObjRegPluginList(Kingdee.BOS.Context ctx, string ids)
        {
            List<WarnObjRegPluginModel> ret = new List<WarnObjRegPluginModel>();
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ids))
            {
                return ret;
            }
            // Each piece is trimmed, stripped of single quotes and parsed as a long, and
            // non-numeric pieces are dropped, so "'12', 7,abc" gives 12 and 7. Only these
            // re-formatted numbers go into the IN list.
            List<string> idList = new List<string>();
            foreach (string idText in ids.Split(','))
            {
                long idValue;
                if (long.TryParse(idText.Trim().Trim('\''), out idValue))
                {
                    idList.Add(idValue.ToString());
                }
            }
            // If no piece parses, no query runs and the list is empty.
            if (idList.Count == 0)
            {
                return ret;
            }
            // The LEFT JOIN keeps plug-ins that have no description row for this locale.
            string sql = string.Format(@"SELECT T0.*,T1.FDESCRIPTION FROM T_BAS_WARNOBJPLUGIN T0
LEFT JOIN T_BAS_WARNOBJPLUGIN_L T1 ON T0.FID=T1.FID AND T1.FLOCALEID=@FLOCALEID
WHERE T0.FID IN ({0})",string.Join(",", idList));
            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));

            // The reader is disposed when the using block ends, after all rows are read.
            using (var reader = DBUtils.ExecuteReader(ctx,sql,parameters))
            {
                while (reader.Read())
                {
                    WarnObjRegPluginModel model = new WarnObjRegPluginModel();
                    int id = 0;
                    int seq = 0;
                    // Ids and sequence numbers are read as text and parsed to int; a value that
                    // does not parse, including one beyond int range, becomes 0.
                    int.TryParse(ObjectUtils.GetString(reader["FID"]), out id);
                    int.TryParse(ObjectUtils.GetString(reader["FSEQ"]), out seq);
                    model.Id = id;
                    model.IsEnable = ObjectUtils.GetString(reader["FISENABLE"]);
                    model.PluginName = ObjectUtils.GetString(reader["FPLUGINNAME"]);
                    model.Seq = seq;
                    model.Type = ObjectUtils.GetString(reader["FTYPE"]);
                    model.WarnObject = ObjectUtils.GetString(reader["FWARNOBJECT"]);
                    model.Description = ObjectUtils.GetString(reader["FDESCRIPTION"]);
                    ret.Add(model);
                }
            }      
            return ret;
        }

    }
}
