/*
 * Saves the chart settings of a warning light-app configuration as a single row per FLAPPSETID in
 * T_BAS_WARNAPPSETTINGDETIAL. AddGetWarnAppSettingDetial first asks CheckModel whether a row
 * already exists for the model's LappsetId. If one does, it updates that row in place. Otherwise
 * it inserts a new row under an ID drawn from the table's sequence.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Warn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.LightApp
{
    /// <summary>
    /// 预警轻应用配置的图表配置接口实现
    /// </summary>
    public class WarnAppSettingDetialService : IWarnAppSettingDetialService
    {
        public int AddGetWarnAppSettingDetial(Context ctx, WarnAppSettingDetial model)
        {
            string sql = string.Empty;
            List<SqlParam> param = new List<SqlParam>() {
                new SqlParam("@FLAPPSETID",KDDbType.Int32,model.LappsetId),
                new SqlParam("@FGROUPFIELD",KDDbType.String,model.GroupField),
                new SqlParam("@FSUMFIELD",KDDbType.String,model.SumFiled),
                 new SqlParam("@FCOLOR",KDDbType.String,model.Color),
                new SqlParam("@FCREATETIME",KDDbType.DateTime,model.CreateTime) };
            // CheckModel returns the FDETIALID of the first matching row or 0, so any positive
            // result selects the update. The update matches on FLAPPSETID alone and leaves
            // model.DetialId as it was passed in.
            if (CheckModel(ctx, model.LappsetId)>0) {//找到之后修改
                sql = "update T_BAS_WARNAPPSETTINGDETIAL set FGROUPFIELD=@FGROUPFIELD,FSUMFIELD=@FSUMFIELD,FCOLOR=@FCOLOR,FCREATETIME=@FCREATETIME where FLAPPSETID=@FLAPPSETID";
            } else {//找不到时插入
                sql = "insert into T_BAS_WARNAPPSETTINGDETIAL(FDETIALID,FLAPPSETID,FGROUPFIELD,FSUMFIELD,FCOLOR,FCREATETIME) values(@FDETIALID,@FLAPPSETID,@FGROUPFIELD,@FSUMFIELD,@FCOLOR,@FCREATETIME)";
                // The key is taken from the table's sequence before the insert and written back to
                // the model, so the caller can read the new ID after the call.
                model.DetialId = new Core.DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTINGDETIAL", 1)[0];
                param.Add(new SqlParam("@FDETIALID", KDDbType.Int32, model.DetialId)); 
            }

            return DBUtils.Execute(ctx, sql, param);
        }

        private int CheckModel(Context ctx, int lappsetid) {
            string sql = "select FDETIALID from T_BAS_WARNAPPSETTINGDETIAL where FLAPPSETID=@FLAPPSETID";
            List<SqlParam> param = new List<SqlParam>() { new SqlParam("@FLAPPSETID", KDDbType.Int32, lappsetid) };
            using (IDataReader reader=DBUtils.ExecuteReader(ctx, sql, param)) {
            
                // Only the first row is read; its ID serves as an existence flag, and 0 stands for
                // no row found.
                if (reader.Read()) {
                    return Convert.ToInt32(reader[0]);
                }
            }

            return 0;
        }
    }
}
