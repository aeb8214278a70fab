/*
 * Stores the field settings of a warning light-app configuration in T_BAS_WARNAPPSETTINGFIELD,
 * with localized names in T_BAS_WARNAPPSETTINGFIELD_L. AddGetWarnAppSettingFiled inserts one row
 * and keeps its name in the main table. AddGetWarnAppSettingFiledList replaces the whole field set
 * of a configuration. CheckModel tells it whether rows exist, GetIdsByLightappId collects their
 * FIDs, and both tables are cleared before each item is inserted again with one language row for
 * the current locale. New keys come from per-table sequences and are written back to the models.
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
    /// 预警轻应用配置的字段配置接口实现
    /// </summary>
    public class WarnAppSettingFieldService:IWarnAppSettingFieldService
    {
        public int AddGetWarnAppSettingFiled(Context ctx, WarnAppSettingField model)
        {
            string sql = "insert into T_BAS_WARNAPPSETTINGFIELD(FID,FLAPPSETID,FFIELD,FBUTYPE,FKEY,FNAME,FAPPTYPE) values(@FID,@FLAPPSETID,@FFIELD,@FBUTYPE,@FKEY,@FNAME,@FAPPTYPE)";
            // The key is allocated before the parameters are built, so the insert uses it and the
            // caller finds it on model.Id afterwards.
            model.Id = new Core.DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTINGFIELD", 1)[0];
            List<SqlParam> param = new List<SqlParam>() {
            new SqlParam("@FID",KDDbType.Int32,model.Id),
                new SqlParam("@FLAPPSETID",KDDbType.Int32,model.LappsetId),
                new SqlParam("@FFIELD",KDDbType.String,model.Field),
                 new SqlParam("@FBUTYPE",KDDbType.Int32,model.Butype),
                new SqlParam("@FKEY",KDDbType.String,model.key),
                new SqlParam("@FNAME",KDDbType.String,model.Name),
                new SqlParam("@FAPPTYPE",KDDbType.String,model.Apptype) };

            return DBUtils.Execute(ctx, sql, param);
        }

        public void AddGetWarnAppSettingFiledList(Context ctx, List<WarnAppSettingField> modelList) {
            string sql = string.Empty;
            string sqlLang = string.Empty;

            // Only rows belonging to the first item's LappsetId are cleared, so the list must hold
            // at least one item, since indexing [0] throws on an empty list. Inserts below still
            // use each item's own LappsetId.
            int existingFieldId = CheckModel(ctx, modelList[0].LappsetId);
            // Language rows are written under the user's locale ID, with 2052 used when the
            // context carries no locale. The same ID picks each model's name out of Name.
            int localeId = 2052;
            if (ctx.UserLocale != null)
            {
                localeId = ctx.UserLocale.LCID;
            }

            //说明有   需要先删除相应配置
            if (existingFieldId> 0) {

                // The FIDs are read before anything is deleted, because the language-table delete
                // finds its rows through this list.
                List<int> ids = GetIdsByLightappId(ctx, modelList[0].LappsetId);
              
                
                sql = "delete from T_BAS_WARNAPPSETTINGFIelD  where FLAPPSETID=@FLAPPSETID";
                var where2 = StringUtils.GetSqlWithCardinality(ids.Distinct().Count(), "@fids", 1, false);
                // The EXISTS clause matches language rows whose FID appears in the integer-table
                // parameter @fids, referenced through alias b. The cardinality passed to
                // GetSqlWithCardinality is the count of distinct IDs.
                sqlLang = "delete from T_BAS_WARNAPPSETTINGFIelD_L  where EXISTS (" + where2 + " WHERE "
                         + "b." + "FID" + "=" + "T_BAS_WARNAPPSETTINGFIelD_L" + "." + "FID" + ")";

                List<SqlParam> param = new List<SqlParam>() { new SqlParam("@FLAPPSETID", KDDbType.Int32, modelList[0].LappsetId) };

                var paramss = new List<SqlParam> { new SqlParam("@fids", KDDbType.udt_inttable, ids.ToArray()) };

                // Main rows are deleted first; the language delete that follows does not need
                // them, since it works from the ID list gathered above.
                DBUtils.Execute(ctx, sql, param);
                DBUtils.Execute(ctx, sqlLang, paramss);

            }

            for (int i = 0; i < modelList.Count; i++) {
                List<SqlParam> param = new List<SqlParam>() {
                  new SqlParam("@FLAPPSETID",KDDbType.Int32,modelList[i].LappsetId),
                    new SqlParam("@FFIELD",KDDbType.String,modelList[i].Field),
                     new SqlParam("@FBUTYPE",KDDbType.Int32,modelList[i].Butype),
                    new SqlParam("@FKEY",KDDbType.String,modelList[i].key),
                    new SqlParam("@FAPPTYPE",KDDbType.Int32,modelList[i].Apptype) };

                sql = "insert into T_BAS_WARNAPPSETTINGFIELD(FID,FLAPPSETID,FFIELD,FBUTYPE,FKEY,FAPPTYPE) values(@FID,@FLAPPSETID,@FFIELD,@FBUTYPE,@FKEY,@FAPPTYPE)";
                sqlLang = "insert into T_BAS_WARNAPPSETTINGFIELD_L(FPKID,FID,FLOCALEID,FNAME) values(@FPKID,@FID,@FLOCALEID,@FNAME)";
                // Each item gets its own sequence value, written back to the model, and that FID
                // links it to the language row inserted next.
                modelList[i].Id = new Core.DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTINGFIELD", 1)[0];
                param.Add(new SqlParam("@FID", KDDbType.Int32, modelList[i].Id));
                DBUtils.Execute(ctx, sql, param);

                // The language row takes a separate key from its own sequence. FNAME holds the
                // model's name looked up by localeId, so each item stores one name, for the
                // current locale only.
                int pkidLang = new Core.DBService().GetSequenceInt32(ctx, "T_BAS_WARNAPPSETTINGFIELD_L", 1)[0];
                List<SqlParam> paramLang = new List<SqlParam>() {
                new SqlParam("@FPKID",KDDbType.Int32,pkidLang),
                new SqlParam("@FID",KDDbType.Int32,modelList[i].Id),
                new SqlParam("@FLOCALEID",KDDbType.Int32,localeId),
                    new SqlParam("@FNAME",KDDbType.String,modelList[i].Name[localeId]) };

                DBUtils.Execute(ctx, sqlLang, paramLang);
            }
        
        }

        /// <summary>
        /// 根据轻应用ID获取字段配置Id
        /// </summary>
        private List<int> GetIdsByLightappId(Context ctx,int lightapp) {
            List<int> idlist = new List<int>();
            string sql = "select FID from T_BAS_WARNAPPSETTINGFIELD where FLAPPSETID=@FLAPPSETID";
            List<SqlParam> param = new List<SqlParam>() { new SqlParam("@FLAPPSETID", KDDbType.Int32, lightapp) };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, param))
            {

                // Collects every FID for the configuration, duplicates included; they are passed
                // to @fids unchanged.
                while (reader.Read())
                {
                    idlist.Add(Convert.ToInt32(reader[0]));
                }
            }

            return idlist;
        }

        private int CheckModel(Context ctx, int lappsetid)
        {
            string sql = "select FID from T_BAS_WARNAPPSETTINGFIELD where FLAPPSETID=@FLAPPSETID";
            List<SqlParam> param = new List<SqlParam>() { new SqlParam("@FLAPPSETID", KDDbType.Int32, lappsetid) };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, param))
            {

                // Returns the FID of the first matching row or 0. The caller only tests whether
                // the value is above 0 to decide that fields already exist.
                if (reader.Read())
                {
                    return Convert.ToInt32(reader[0]);
                }
            }

            return 0;
        }
    }
    
}
