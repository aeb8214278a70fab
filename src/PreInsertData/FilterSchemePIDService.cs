/*
 * Exports and re-imports the default, non-user-specific filter schemes of one form as pre-inserted
 * data. Generate reads the BOS_FilterScheme rows for the form and, depending on the requested
 * locale, wraps them either as per-locale description records or as full scheme records.
 * ExecuteUpdate takes the same kind of object and writes it back. For localized records it
 * replaces the description rows one by one; for full records it deletes the form's matching
 * schemes and saves them again. A static dictionary, shared by all instances, caches the form
 * metadata used on the full-record path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System.Collections.Concurrent;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>
    /// 方案 预置
    /// </summary>
    public class FilterSchemePIDService : AbstractInsertDataService, INotDoPreInsertData
    {
        /// <summary>
        /// Shared across instances and threads. The key joins database id, form number and metadata
        /// version, so a new metadata version yields a new key instead of reusing the old entry;
        /// entries are never removed here.
        /// </summary>
        static ConcurrentDictionary<string, FormMetadata> dctDynamicObjectType = new ConcurrentDictionary<string, FormMetadata>();

        /// <summary>
        /// 产生预置数据
        /// </summary>
        /// <param name="metaData">对应的业务模块元数据信息</param>
        /// <param name="iLocaleId">语言ID</param>
        /// <returns></returns>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            MetadataXmlReader metaReader = new MetadataXmlReader(ctx);
            FilterSchemePreDatas preDatas = new FilterSchemePreDatas();
            string formId = metaData.Id;
            preDatas.FormId = formId;

            // The scheme form's own metadata supplies the BusinessInfo that the reader needs to
            // materialise scheme rows.
            FormMetadata formMetadata = (FormMetadata)metaReader.Load("BOS_FilterScheme", true, true, false, 0, false);
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            // Selects only default schemes (FISDEFAULT='1') with FUserId=-1 for this form. Single
            // quotes in the form id are doubled, so an id like a'b becomes a''b inside the
            // literal, and a null id is matched as the empty string.
            DynamicObject[] dyObjs = dataReader.Load(formMetadata.BusinessInfo, null, OQLFilter.CreateHeadEntityFilter(string.Format("FFormID='{0}' AND FUserId=-1 AND FISDEFAULT='1'", (formId ?? string.Empty).Replace("'", "''"))));
            if (ListUtils.IsEmpty(dyObjs))
            {
                return null;
            }
            // On the localized path every loaded scheme becomes one record tagged with the
            // requested locale, and no check is made on its Id.
            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                FilterSchemePreDatas_L pre_Ls = new FilterSchemePreDatas_L();
                FilterSchemePreData_L pre_L = null;

                foreach (DynamicObject dirty in dyObjs)
                {
                    pre_L = new FilterSchemePreData_L();
                    pre_L.LocaleId = iLocaleId;
                    pre_L.SetValue(dirty);
                    pre_Ls.Add(pre_L);
                }

                return CreateListPreDataStruct(pre_Ls);
            }
            else
            {
                FilterSchemePreData preData = null;
                foreach (DynamicObject dirty in dyObjs)
                {
                    preData = new FilterSchemePreData();
                    preData.SetValue(dirty);

                    // Schemes whose Id is empty after SetValue are dropped; if all of them are
                    // dropped, the method returns null instead of an empty structure.
                    if (!StringUtils.IsEmpty(preData.Id))
                        preDatas.items.Add(preData);
                }
                if (ListUtils.IsEmpty(preDatas.items))
                    return null;

                return CreateListPreDataStruct(preDatas);
            }
        }

        /// <summary>
        /// 执行预置数据存储
        /// </summary>
        /// <param name="bAddNotExistsData">是否添加不存在的数据</param>
        /// <returns></returns>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            if (data == null)
                return _results;
            // The branch taken must match what Generate produced: localized description records
            // here, full scheme records below.
            if (IsMultiLanguageObject(data))
            {
                FilterSchemePreDatas_L ls = data as FilterSchemePreDatas_L;
                List<SqlObject> sqlList = new List<SqlObject>();
                // Each localized record is replaced by a delete followed by an insert for the same
                // locale and scheme, so running the import again leaves one row per locale and
                // scheme rather than adding a duplicate.
                string delSql = "DELETE FROM {0} WHERE FLOCALEID={1} AND FSCHEMEID='{2}'";
                string insertSql = "INSERT INTO {0}(FPKID,FSCHEMEID,FLOCALEID,FDESCRIPTION)VALUES('{3}','{2}',{1},@FDESCRIPTION)";
                foreach (FilterSchemePreData_L l in ls.Items)
                {
                    // Records without a PkId are skipped entirely, so their existing description
                    // rows are neither deleted nor replaced.
                    if (!StringUtils.IsEmpty(l.PkId))
                    {
                        sqlList.Add(new SqlObject(string.Format(delSql, "T_BAS_FILTERSCHEME_L", l.LocaleId, l.Id.Replace("'", "''")), new List<SqlParam>()));
                        // Ids are embedded in the text with doubled quotes, while the description
                        // is passed through the @FDESCRIPTION parameter.
                        sqlList.Add(new SqlObject(string.Format(insertSql, "T_BAS_FILTERSCHEME_L", l.LocaleId, l.Id.Replace("'", "''"), l.PkId.Replace("'", "''")), new List<SqlParam>() { new SqlParam("@FDESCRIPTION", DbType.String, l.Description) }));
                    }
                }
                if (sqlList.Count > 0)
                {
                    // All deletes and inserts go to the database in one batch, and only when at
                    // least one record qualified.
                    DBUtils.ExecuteBatch(ctx, sqlList);
                }

                return _results;
            }
            else
            {
                FilterSchemePreDatas preDatas = data as FilterSchemePreDatas;
                if (preDatas == null)
                    return _results;

                MetaDataService metaDataService = new MetaDataService();
                string strMetaDataNumber = "BOS_FilterScheme";
                // The version number is part of the key so that cached metadata follows metadata
                // changes; for example, the same database and form at version 3 and at version 4
                // get separate entries.
                string cacheMetaDataKey = ctx.DBId + strMetaDataNumber + metaDataService.GetFormMetaDataVerion(ctx, strMetaDataNumber);
                FormMetadata formMetadata;
                if (!dctDynamicObjectType.TryGetValue(cacheMetaDataKey, out formMetadata))
                {
                    formMetadata = (FormMetadata)metaDataService.Load(ctx, strMetaDataNumber, true);
                    // If two threads miss at the same time, both load the metadata and the later
                    // assignment replaces the earlier one.
                    dctDynamicObjectType[cacheMetaDataKey] = formMetadata;
                }
                if (ListUtils.IsEmpty(preDatas.items))
                    return _results;
                // 取FID
                List<string> fids = new List<string>();
                List<DynamicObject> newDynamicObjs = new List<DynamicObject>();
                foreach (FilterSchemePreData preData in preDatas.items)
                {
                    fids.Add(preData.Id);
                    // Each record is turned into an entity of the cached scheme type before
                    // anything is deleted.
                    newDynamicObjs.Add(preData.BuildDynamicObject(formMetadata.BusinessInfo.GetDynamicObjectType()));
                }
                // 清除数据先
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(fids.Distinct().Count(), "@FSCHEMEID", 2, false);
                // Existing rows are removed first, limited to the listed scheme ids and this form,
                // so the save below recreates them instead of colliding with the old rows.
                DBUtils.Execute(ctx, string.Format("DELETE FROM T_BAS_FILTERSCHEME WHERE exists(" + sqlWithCardinality + "  where b.FID=T_BAS_FILTERSCHEME.FSCHEMEID)" +
                    " AND T_BAS_FILTERSCHEME.FFORMID=@FFORMID"),
                    new SqlParam("@FSCHEMEID", KDDbType.udt_varchartable, fids.Distinct().ToArray()), new SqlParam("@FFORMID", DbType.AnsiString, preDatas.FormId));
                if (!ListUtils.IsEmpty(newDynamicObjs))
                {
                    // 保存
                    SaveService saveService = new SaveService();
                    // The rebuilt schemes are written through the platform save service only after
                    // the delete has run.
                    saveService.Save(ctx, newDynamicObjs.ToArray());
                }
                return _results;
            }
        }
    }
}
