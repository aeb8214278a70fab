/*
 * Stores and reads the per-form control settings behind the BOS_CVPMkFieldModel form: which fields
 * of a form are controlled, under which control type, and which of the form, print, Web API and
 * export switches apply. The three save methods write through the platform view and save services.
 * Each then drops the "CvpMkFields" cache entry for every form it touches, so the next GetMkScheme
 * call rebuilds that form's list from the database. GetMkScheme and GetMkRule read with SQL and
 * keep their results in a per-database cache, keyed by form id or by control type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Cvp;
using Kingdee.BOS.Core.Cvp.Mk;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.CvpManage
{
    /// <summary>
    /// 授权服务
    /// </summary>
    public class CvpMkService : ICvpMkService
    {
        /// <summary>
        /// 保存控制模式、方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool SaveMkScheme(Context ctx, List<CvpMkSchemeSetting> settings)
        {
            // A null or empty list returns false before any metadata is loaded, rather than
            // reporting an empty success.
            if (ListUtils.IsEmpty(settings))
            {
                return false;
            }
            // The field-model metadata supplies the dynamic object type used to load each record;
            // if it cannot be loaded, nothing is saved.
            FormMetadata meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_CVPMkFieldModel") as FormMetadata;
            if (meta == null)
            {
                return false;
            }
            IViewService service = ServiceFactory.GetViewService(ctx);
            ISaveService saveSrv = ServiceFactory.GetSaveService(ctx);
            foreach (var setting in settings)
            {
                // A setting without a record id, or whose record no longer loads, is skipped
                // silently and does not change the return value.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(setting.Id))
                {
                    continue;
                }
                DynamicObject obj = service.LoadSingle(ctx, setting.Id, meta.BusinessInfo.GetDynamicObjectType()) as DynamicObject;
                if (obj == null)
                {
                    continue;
                }
                DynamicObject schemeObj = null;
                // CVPMkScheme is the child collection that holds the scheme row; a record without
                // that collection is skipped.
                DynamicObjectCollection col = obj["CVPMkScheme"] as DynamicObjectCollection;
                if (col == null)
                {
                    continue;
                }
                // A single existing row is reused and keeps its identity; with zero or several
                // rows a fresh row is built, and the Clear/Add below always leaves exactly one
                // row, e.g. three stale rows become one new row.
                schemeObj = (col.Count == 1) ? col[0] : new DynamicObject(col.DynamicCollectionItemPropertyType);
                schemeObj["FMkForm"] = setting.MkForm;
                schemeObj["FMkExport"] = setting.MkExport;
                schemeObj["FMkPrint"] = setting.MkPrint;
                schemeObj["FMkWebAPI"] = setting.MkWebAPI;

                // Each saved scheme row is stamped with the current user and the server's local
                // time.
                schemeObj["FModifierId_Id"] = ctx.UserId;
                schemeObj["FModifyDate"] = DateTime.Now;

                col.Clear();
                col.Add(schemeObj);

                // Each record is saved on its own, so one setting does not hold back the rest, and
                // the outcome of each save does not affect what the method returns.
                saveSrv.Save(ctx, new DynamicObject[] { obj });;
            }
            // One tick value is shared as the new type version for every form touched, so all
            // forms saved in one call end up on the same version number.
            long newVersion = DateTime.Now.Ticks;
            // Distinct keeps a form named by several settings from being versioned and cleared
            // twice; the ids come from every setting, including those skipped in the loop above.
            var formIds = settings.Select(i => i.FormId).Distinct();
            foreach (string formId in formIds)
            {
                FormDBUtils.UpdateFormTypeVersion(formId, newVersion, ctx, 0, "T_META_OBJECTTYPE");//更新用户菜单版本会导致其他用户版本不同步，清理缓存则不会
                // Clearing this entry makes the next GetMkScheme call for the form reread the
                // database.
                CacheUtil.ClearCache(ctx.DBId, "CvpMkFields", formId);
            }
            return true;
        }

        /// <summary>
        ///保存控制字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        public bool SaveMkFieldSet(Context ctx, CvpMkFieldSetting setting)
        {
            // A form id, a control type id and at least one field key are all required; if any is
            // missing the method returns false without touching the database.
            if (setting == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(setting.FormId) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(setting.MkTypeId) || ListUtils.IsEmpty(setting.FieldKeys))
            {
                return false;
            }
            FormMetadata meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_CVPMkFieldModel") as FormMetadata;
            if (meta == null)
            {
                return false;
            }

            // New rows are collected here and saved in one batch at the end.
            List<DynamicObject> lstObjects = new List<DynamicObject>();
            setting.FieldKeys.ForEach(key =>
            {
                // Only keys not yet recorded for this form get a row; a key that already exists is
                // left as it is and is not moved to the new control type.
                if (!IsExistMkFielsSet(ctx, setting.FormId, key))
                {
                    DynamicObject obj = new DynamicObject(meta.BusinessInfo.GetDynamicObjectType());
                    obj["FMKTYPE_ID"] = setting.MkTypeId;
                    obj["FISSYSPRESET"] = "0";//保存的都不是预置的，主要控制字段自定义添加的
                    obj["FCREATORID_ID"] = ctx.UserId;
                    obj["FCREATEDATE"] = DateTime.Now;
                    obj["FOBJECTID_ID"] = setting.FormId;
                    obj["FFIELDKEY"] = key;
                    lstObjects.Add(obj);
                    // The cache is cleared inside the loop, once for each new key, before the
                    // batch save below has run.
                    CacheUtil.ClearCache(ctx.DBId, "CvpMkFields", setting.FormId);
                }
            });
            // If every key already existed, nothing is saved and the method still reports true.
            if (lstObjects.Count > 0)
            {
                IOperationResult result = ServiceFactory.GetSaveService(ctx).Save(ctx, meta.BusinessInfo, lstObjects.ToArray());
                return result.IsSuccess;
            }
            return true;
        }

        /// <summary>
        /// Reassigns the control type of existing field records, where each dictionary key is a
        /// record id and each value is the new control type id. Entries with a blank value, or an
        /// id that doesn't load, are skipped, and the changed records are saved in one batch whose
        /// success is returned. An empty dictionary returns false, while a dictionary whose entries
        /// are all skipped returns true.
        /// </summary>
        public bool SaveFieldMkType(Context ctx, Dictionary<string, string> setDictionary)
        {
            if (ListUtils.IsEmpty(setDictionary))
            {
                return false;
            }
            IViewService service = ServiceFactory.GetViewService(ctx);
            FormMetadata meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_CVPMkFieldModel") as FormMetadata;
            if (meta == null)
            {
                return false;
            }
            List<DynamicObject> lstObjects = new List<DynamicObject>();
            foreach (var item in setDictionary)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(item.Value))
                {
                    continue;
                }
                DynamicObject obj = service.LoadSingle(ctx, item.Key, meta.BusinessInfo) as DynamicObject;
                if (obj == null)
                {
                    continue;
                }
                obj["FUPDATEUSERID_ID"] = ctx.UserId;
                obj["FUPDATETIME"] = DateTime.Now;
                obj["FMkType_Id"] = item.Value;
                lstObjects.Add(obj);
                // The form id is read from the loaded record, so the cleared cache entry belongs
                // to the form that owns the field.
                CacheUtil.ClearCache(ctx.DBId, "CvpMkFields", ObjectUtils.GetString(obj["FOBJECTID_ID"]));
            }
            if (lstObjects.Count > 0)
            {
                IOperationResult result = ServiceFactory.GetSaveService(ctx).Save(ctx, meta.BusinessInfo, lstObjects.ToArray());
                return result.IsSuccess;
            }
            return true;
        }

        /// <summary>
        /// 获取单据方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        public List<CvpMkSchemeInfo> GetMkScheme(Context ctx, string formId)
        {
            //控制开关是否关闭
            if (!KDConfiguration.Current.IsEnableCvpMk)
            {
                // With the global switch off, callers get null rather than an empty list and must
                // handle that case.
                return null;
            }
            // A cached list is returned as is, including an empty one cached by an earlier read.
            List<CvpMkSchemeInfo> col = CacheUtil.GetCache(ctx.DBId, "CvpMkFields", formId) as List<CvpMkSchemeInfo>;
            if (col != null)
            {
                return col;
            }
            col = new List<CvpMkSchemeInfo>();
            var sqlParams = new List<SqlParam>() { new SqlParam("@FORMID", KDDbType.String, formId) };
            // The inner join keeps only fields that have a scheme row. The condition on
            // T.FDOCUMENTSTATUS then drops fields whose control type is missing or not in status
            // 'C', even though that table is left-joined.
            using (var reader = DBUtils.ExecuteReader(ctx, @"SELECT F.FOBJECTID,F.FFIELDKEY,S.FMKFORM,S.FMKPRINT,S.FMKWEBAPI,S.FMKEXPORT,F.FMKTYPE
                          FROM  T_BOS_CVPMkScheme S
                          INNER JOIN T_BOS_CVPMKFIELDS F ON S.FID=F.FID
                          LEFT JOIN T_BOS_CvpMkType T ON F.FMKTYPE=T.FID
                          WHERE F.FOBJECTID=@FORMID AND T.FDOCUMENTSTATUS ='C'", sqlParams))
            {
                while (reader.Read())
                {
                    CvpMkSchemeInfo info = new CvpMkSchemeInfo()
                    {
                        FormId = DBReaderUtils.GetString(reader, "FOBJECTID"),
                        FieldKey = DBReaderUtils.GetString(reader, "FFIELDKEY"),
                        MkForm = DBReaderUtils.GetString(reader, "FMKFORM"),
                        MkPrint = DBReaderUtils.GetString(reader, "FMKPRINT"),
                        MkWebAPI = DBReaderUtils.GetString(reader, "FMKWEBAPI"),
                        MkExport = DBReaderUtils.GetString(reader, "FMKEXPORT"),
                        MkType = DBReaderUtils.GetString(reader, "FMKTYPE")
                    };
                    col.Add(info);
                }
            }
            // The list is cached even when empty, so a form without controlled fields is not
            // queried again until a save clears the entry.
            CacheUtil.SetCache(ctx.DBId, "CvpMkFields", formId, col);
            return col;
        }



        /// <summary>
        /// 获取管控类型-规则内容
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="mkType"></param>
        /// <returns></returns>
        public CvpMkRuleInfo GetMkRule(Context ctx, string mkType)
        {
            // Unlike GetMkScheme, this lookup does not check the global switch, and nothing in
            // this class clears the CvpMkRule entry.
            CvpMkRuleInfo info = CacheUtil.GetCache(ctx.DBId, "CvpMkRule", mkType) as CvpMkRuleInfo;
            if (info != null)
            {
                return info;
            }
            // The result is never null; with no matching rows it keeps an empty MkRules list and
            // leaves MkType and RuleId unset.
            CvpMkRuleInfo ruleInfo = new CvpMkRuleInfo() { MkRules = new List<CvpMkRuleDetail>() };
            // Each row pairs a rule in status 'C' for the control type with one rule setting,
            // reached through the rule's entry table.
            string sql = @"SELECT R.FCVPMKTYPE,R.FID RULEID,S.FISSYSPRESET,S.FCVPMKMODE,S.FRULE 
                            FROM T_BOS_CvpMkRule R
                            INNER JOIN T_BOS_CvpMkRuleEntry RE on R.FID=RE.FID
                            INNER JOIN T_BOS_CvpMkRuleSetting S ON RE.FCVPMKRULESET = S.FID
                            WHERE R.FCVPMKTYPE = @MKTYPE  AND R.FDOCUMENTSTATUS ='C'";
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@MKTYPE", KDDbType.String, mkType));
            DynamicObjectCollection col = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, param.ToArray());
            if (col != null && col.Count > 0)
            {
                // The type and rule id come from the first row only; if several rules match, the
                // later rows still add their details under the first rule's id.
                ruleInfo.MkType = ObjectUtils.GetString(col[0]["FCVPMKTYPE"]);
                ruleInfo.RuleId = ObjectUtils.GetString(col[0]["RULEID"]);
                //转化为CvpMkRuleInfo-MkRules
                foreach (var item in col)
                {
                    CvpMkRuleDetail detail = new CvpMkRuleDetail();
                    detail.MkMode = ObjectUtils.GetString(item["FCVPMKMODE"]);
                    detail.IsSysPreset = ObjectUtils.GetString(item["FISSYSPRESET"]);
                    detail.Rule = ObjectUtils.GetString(item["FRULE"]);
                    ruleInfo.MkRules.Add(detail);
                }
            }
            // The result is cached even when no rule matched, so an unconfigured type is not
            // queried again.
            CacheUtil.SetCache(ctx.DBId, "CvpMkRule", mkType, ruleInfo);
            return ruleInfo;
        }


        /// <summary>
        /// 根据表单ID和字段标识判断是否存在已设置的字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <param name="fieldKey"></param>
        /// <returns></returns>
        private bool IsExistMkFielsSet(Context ctx, string formId, string fieldKey)
        {
            // Counts the rows for this form and field key; any count above zero means the field is
            // already configured.
            string sql = "SELECT COUNT(1) FROM T_BOS_CVPMKFIELDS T WHERE T.FOBJECTID=@FORMID AND T.FFIELDKEY = @FIELDKEY";
            int count = DBUtils.ExecuteScalar<int>(ctx, sql, 0, new SqlParam("FORMID", KDDbType.String, formId)
                , new SqlParam("FIELDKEY", KDDbType.String, fieldKey));
            return count > 0;
        }

    }
}
