/*
 * Builds preset data for the assistant-data lists that a form's assistant fields point to, and
 * writes such preset data back into the database. Generate loads each referenced list header from
 * BOS_ASSISTANTDATA and its detail rows from BOS_ASSISTANTDATA_DETAIL, then packs them into either
 * per-locale or plain preset objects. ExecuteUpdate takes those objects back. For locale objects
 * it overwrites the localized texts of headers and details that already exist; for plain objects
 * it saves only headers and details whose ids are not yet stored. Both methods get form metadata
 * through a static cache keyed by database, form id and metadata version. Clear first fills in
 * each header's top class from its subsystem, then runs the base clear.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData.Assistant;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>
    /// 辅助资料预置
    /// </summary>
    public class AssistantDataPIDService : AbstractInsertDataService, INotDoPreInsertData
    {
        /// <summary>
        /// 表单元数据缓存
        /// </summary>
        private static ConcurrentDictionary<string, FormMetadata> dctFormMetadata = new ConcurrentDictionary<string, FormMetadata>();

        /// <summary>
        /// 生成数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="metaData">基础资料模型</param>
        /// <param name="iLocaleId">语言id</param>
        /// <returns></returns>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // Keeps only the assistant fields of the form.
            AssistantField[] baseFields = metaData.BusinessInfo.GetFieldList().Where(p => p is AssistantField).Select(p => (AssistantField)p).ToArray();
            AssistantPreDatas preDatas = new AssistantPreDatas();
            // Fields without a lookup object id reference no list and are dropped.
            IEnumerable<AssistantField> datafileds = baseFields.Where(p => !StringUtils.IsEmpty(p.LookUpObjectID));
            if (ListUtils.IsEmpty(datafileds))
            {
                // Callers get null, not an empty sequence, when the form has no usable assistant
                // field.
                return null;
            }

            FormMetadata entryMetadata = GetFormMetadata(ctx, "BOS_ASSISTANTDATA_DETAIL");
            FormMetadata headMetadata = GetFormMetadata(ctx, "BOS_ASSISTANTDATA");

            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            // Headers are loaded by the lookup ids; ids with no stored header simply yield no
            // object.
            DynamicObject[] heads = dataReader.Load(datafileds.Select(p => p.LookUpObjectID).ToArray(), headMetadata.BusinessInfo.GetDynamicObjectType(), false);
            List<string> strList = new List<string>();
            foreach (DynamicObject dynamicObj in heads)
            {
                // Ids are quoted for the SQL IN list below.
                strList.Add(string.Format("'{0}'", dynamicObj["Id"].ToString()));
            }

            // An empty id list would make "FID IN()" invalid, so "1=0" loads no entries instead;
            // two headers A and B give "FID IN('A','B')".
            string filterStr = ListUtils.IsEmpty(strList) ? "1=0" : string.Format("FID IN({0})", string.Join(",", strList));

            var filter = OQLFilter.CreateHeadEntityFilter(filterStr);
            // Entries are fetched once for all headers and are matched to their header later
            // through Fid_Id.
            DynamicObject[] entrys = dataReader.Load(entryMetadata.BusinessInfo, null, filter);

            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                AssistantPreDatas_L multiPreData = new AssistantPreDatas_L();
                AssistantPreData_L dataset = null;
                foreach (AssistantField ent1 in datafileds)
                {
                    // Only this locale branch skips fields whose lookup object is null; the plain
                    // branch below does not check it.
                    if (ent1.LookUpObject == null)
                    {
                        continue;
                    }

                    foreach (DynamicObject head in heads)
                    {
                        // Header ids are compared case-insensitively with the field's lookup id.
                        if (!StringUtils.EqualsIgnoreCase(head["Id"].ToString(), ent1.LookUpObjectID))
                        {
                            continue;
                        }

                        dataset = new AssistantPreData_L();
                        // The creation stamp is the current local time, formatted with the current
                        // culture.
                        dataset.CDT = System.DateTime.Now.ToString();
                        dataset.LocaleId = iLocaleId;
                        dataset.SetValue(head);

                        foreach (DynamicObject entry in entrys)
                        {
                            // Every entry is scanned for every matching field, so the cost grows
                            // as fields times entries.
                            if (!StringUtils.EqualsIgnoreCase(entry["Fid_Id"].ToString(), ent1.LookUpObjectID))
                            {
                                continue;
                            }

                            AssistantPreDataEntry_L entSet = new AssistantPreDataEntry_L();
                            entSet.LocaleId = iLocaleId;
                            entSet.SetValue(entry);
                            dataset.items.Add(entSet);
                        }

                        //现有数据集中已包含相同项，则不处理
                        if (multiPreData.ContainItem(dataset))
                        {
                            // Two fields pointing at the same list would otherwise produce the
                            // same data set twice.
                            break;
                        }

                        // Only the first matching header is used, so each field adds at most one
                        // data set.
                        multiPreData.items.Add(dataset);
                        break;
                    }
                }

                // May be an empty list here, unlike the null returned above.
                return multiPreData.items;
            }

            // Plain branch: same matching as above, but with no locale id on the data set or its
            // entries.
            foreach (AssistantField ent1 in datafileds)
            {
                foreach (DynamicObject head in heads)
                {
                    if (!StringUtils.EqualsIgnoreCase(head["Id"].ToString(), ent1.LookUpObjectID))
                    {
                        continue;
                    }

                    AssistantPreData dataSet = new AssistantPreData();
                    dataSet.CDT = System.DateTime.Now.ToString();
                    dataSet.SetValue(head);

                    foreach (DynamicObject entry in entrys)
                    {
                        if (!StringUtils.EqualsIgnoreCase(entry["Fid_Id"].ToString(), ent1.LookUpObjectID))
                        {
                            continue;
                        }

                        AssistantPreDataEntry ent = new AssistantPreDataEntry();
                        ent.SetValue(entry);
                        dataSet.items.Add(ent);
                    }

                    //现有数据集中已包含相同项，则不处理
                    if (preDatas.ContainItem(dataSet))
                    {
                        break;
                    }

                    preDatas.items.Add(dataSet);
                    break;
                }
            }

            // Holds one data set per distinct lookup list found.
            return preDatas.items;
        }

        /// <summary>
        /// 获取单据元数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="strFormId">表单标识</param>
        /// <returns></returns>
        private FormMetadata GetFormMetadata(Context ctx, string strFormId)
        {
            MetaDataService formSrv = new MetaDataService();
            // Parts are joined with no separator, e.g. DBId "db1", form "BOS_ASSISTANTDATA" and
            // version "v2" give "db1BOS_ASSISTANTDATAv2", so a new version forces a fresh load.
            string key = ctx.DBId + strFormId + formSrv.GetFormMetaDataVerion(ctx, strFormId);
            if (!dctFormMetadata.TryGetValue(key, out FormMetadata formMetadata))
            {
                // Two threads missing at once may both load; the last assignment stays. A failed
                // "as" cast leaves null, which is cached too.
                formMetadata = formSrv.Load(ctx, strFormId, true) as FormMetadata;
                dctFormMetadata[key] = formMetadata;
            }

            return formMetadata;
        }

        /// <summary>
        /// 执行数据更新
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="data"></param>
        /// <param name="bAddNotExistsData">当要更新的数据不存在时，是否增加新数据</param>
        /// <returns></returns>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            SaveService saveService = new SaveService();
            FormMetadata entryMetadata = GetFormMetadata(ctx, "BOS_ASSISTANTDATA_DETAIL");
            FormMetadata headMetadata = GetFormMetadata(ctx, "BOS_ASSISTANTDATA");
            List<IPreInsertData> listData;
            DynamicObject[] objs;
            // Locale data only updates texts in place; it never inserts headers or details.
            if (IsMultiLanguageObject(data))
            {
                AssistantPreDatas_L multiData = data as AssistantPreDatas_L;
                if (multiData == null)
                {
                    // The base class turns a single item into a list when the argument is not a
                    // list container.
                    listData = base.CreateListPreDataStruct(data);
                }
                else
                {
                    listData = multiData.items;
                }

                // Each item is cast when enumerated, so an item of another type throws an invalid
                // cast in the loops below.
                IEnumerable<AssistantPreData_L> datas = listData.Select(p => (AssistantPreData_L)p);

                objs = dataReader.Load(listData.Select(p => p.Id).ToArray(), headMetadata.BusinessInfo.GetDynamicObjectType(), false);
                if (ListUtils.IsEmpty(objs))
                {
                    // With no stored header, details are left untouched as well.
                    return _results;
                }

                foreach (var item in datas)
                {
                    // Only the slot of the item's locale is overwritten; texts in other languages
                    // stay as loaded.
                    foreach (var obj in objs)
                    {
                        if (!StringUtils.EqualsIgnoreCase(obj["Id"].ToString(), item.Id))
                        {
                            continue;
                        }

                        ((LocaleValue)obj["Name"])[item.LocaleId] = ((AssistantPreData_L)item).Name;
                        ((LocaleValue)obj["Description"])[item.LocaleId] = item.Description;
                        break;
                    }
                }

                // Headers are saved before the detail rows are loaded and changed.
                saveService.Save(ctx, objs);

                // 更改表体
                string[] bodyids = datas.SelectMany(p => p.items).Select(p => p.Id).ToArray();
                // The Where keeps every entry; bodydatas and bodyids list the same entries.
                var bodydatas = datas.SelectMany(p => p.items).Where(p => true).ToArray();

                // Detail rows are loaded by their own ids, not by header.
                objs = dataReader.Load(bodyids, entryMetadata.BusinessInfo.GetDynamicObjectType(), false);
                if (ListUtils.IsEmpty(objs))
                {
                    return _results;
                }

                foreach (var bodydata in bodydatas)
                {
                    foreach (var obj in objs)
                    {
                        // Entries with no stored detail row are skipped, not inserted.
                        if (!StringUtils.EqualsIgnoreCase(obj["Id"].ToString(), bodydata.Id))
                        {
                            continue;
                        }

                        ((LocaleValue)obj["DataValue"])[bodydata.LocaleId] = bodydata.DataValue;
                        ((LocaleValue)obj["Description"])[bodydata.LocaleId] = bodydata.Description;

                        break;
                    }
                }

                saveService.Save(ctx, objs);

                return _results;
            }

            // Plain data: only missing headers and details are inserted; existing ones are not
            // changed.
            AssistantPreDatas cus = data as AssistantPreDatas;
            if (cus == null)
            {
                listData = base.CreateListPreDataStruct(data);
            }
            else
            {
                listData = cus.items;
            }

            objs = dataReader.Load(listData.Select(p => p.Id).ToArray(), headMetadata.BusinessInfo.GetDynamicObjectType(), false);

            // Keeps items whose id has no loaded header, e.g. items A, B, C with only A stored
            // gives B and C.
            List<IPreInsertData> insertDatas = listData.Where(p => ListUtils.IsEmpty(objs.Where(o => StringUtils.EqualsIgnoreCase(o["Id"].ToString(), p.Id)))).ToList();
            DynamicObject[] queryBodyObjs = null;
            if (!ListUtils.IsEmpty(insertDatas))
            {
                queryBodyObjs = new DynamicObject[insertDatas.Count()];
                for (int i = 0; i < insertDatas.Count(); i++)
                {
                    // New header objects are built from the preset data with the header form's
                    // object type.
                    queryBodyObjs[i] = insertDatas[i].BuildDynamicObject(headMetadata.BusinessInfo.GetDynamicObjectType());
                }

                saveService.Save(ctx, queryBodyObjs);
            }

            // Entries of all items, including ones whose header already existed, are checked
            // against stored details.
            AssistantPreDataEntry[] entrys = listData.SelectMany(p => ((AssistantPreData)p).items).Select(p => p).ToArray();
            if (ListUtils.IsEmpty(entrys))
            {
                return _results;
            }

            objs = dataReader.Load(entrys.Select(p => p.Id).ToArray(), entryMetadata.BusinessInfo.GetDynamicObjectType(), false);

            // Same filter as for headers: only detail ids that are not stored yet.
            List<AssistantPreDataEntry> insertEntrys = entrys.Where(p => ListUtils.IsEmpty(objs.Where(o => StringUtils.EqualsIgnoreCase(o["Id"].ToString(), p.Id)))).ToList();
            if (ListUtils.IsEmpty(insertEntrys))
            {
                return _results;
            }

            List<DynamicObject> queryEntryObjs = new List<DynamicObject>();
            DynamicObject queryObj = null;
            for (int i = 0; i < insertEntrys.Count(); i++)
            {
                // A null from BuildDynamicObject is skipped, so such entries are never saved.
                queryObj = insertEntrys[i].BuildDynamicObject(entryMetadata.BusinessInfo.GetDynamicObjectType());
                if (queryObj != null)
                {
                    queryEntryObjs.Add(queryObj);
                }
            }

            if (!ListUtils.IsEmpty(queryEntryObjs))
            {
                saveService.Save(ctx, queryEntryObjs.ToArray());
            }

            // Returns the base class's result list; nothing in this method adds to it.
            return _results;
        }

        /// <summary>
        /// 清除所有预置数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public override List<ExecuteResult> Clear(Context ctx)
        {
            DBService dbSrv = new DBService();
            // Databases without the FTOPCLASSID column skip the fill-in and go straight to the
            // base clear.
            if (!dbSrv.IsExistTableField(ctx, "T_BAS_ASSISTANTDATA", "FTOPCLASSID"))
            {
                return base.Clear(ctx);
            }

            // Copies the top class of the header's subsystem into the header; {0} takes one header
            // id.
            string sqlUpdate = @"/*dialect*/ update T_BAS_ASSISTANTDATA set T_BAS_ASSISTANTDATA.ftopclassid=(select t_meta_subsystem.ftopclassid from t_meta_subsystem where T_BAS_ASSISTANTDATA.fsubsystemid=t_meta_subsystem.fid) where fid='{0}'";
            // Picks headers that have a subsystem but a blank or null top class.
            string sql = "select fid from T_BAS_ASSISTANTDATA where (fsubsystemid<>' ' AND fsubsystemid is not null) AND (ftopclassid =' ' OR ftopclassid is null)";
            var dynamicObjects = DBUtils.ExecuteDynamicObject(ctx, sql);
            if (!ListUtils.IsEmpty(dynamicObjects))
            {
                // Single quotes in ids are doubled so each id stays inside its SQL literal.
                var sqlBatchList = dynamicObjects.Select(p => string.Format(sqlUpdate, Convert.ToString(p["fid"]).Replace("'", "''"))).ToList();
                // One update per header is sent through ExecuteBatch with 100 as its batch
                // argument.
                DBUtils.ExecuteBatch(ctx, sqlBatchList, 100);
            }

            // The base clear runs only after the top classes are filled in.
            return base.Clear(ctx);
        }
    }
}
