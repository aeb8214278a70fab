/*
 * Creates and maintains META_NeedTypeBill records for forms whose elements include a bill type
 * field. Generate returns one per-locale name record in the multi-language pass and one base
 * record otherwise, keyed by the form id. ExecuteUpdate first gets the META_NeedTypeBill dynamic
 * object type, cached across calls per database and metadata version. Locale records update the
 * names of an existing record and save it; base records are saved only when no row for the form's
 * old or current id is present.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>单据预置数据服务类</summary>
    public class NeedTypeBillPIDService : AbstractInsertDataService
    {
        /// <summary>
        /// The cache is static and thread-safe, shared by every instance; a new metadata version
        /// yields a new key, so the type is reloaded after the metadata changes.
        /// </summary>
        private static ConcurrentDictionary<string, DynamicObjectType> dctDynamicObjectType
            = new ConcurrentDictionary<string, DynamicObjectType>();

        /// <summary>
        /// 生成需要预置的数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="metaData"></param>
        /// <param name="iLocaleId"></param>
        /// <returns></returns>
        public override IEnumerable<IPreInsertData> Generate(Context ctx,
            FormMetadata metaData, int iLocaleId)
        {
            //得到对象信息
            BusinessInfo businessInfo = metaData.BusinessInfo;

            //得到表单属性
            Form formInfo = businessInfo.GetForm();
            // Only forms that contain a BillTypeField get a record; all other forms return null.
            Element controlElem = businessInfo.Elements.FirstOrDefault(
                o => o is BillTypeField);
            if (controlElem != null)
            {
                //如果生成的预置数据是多语言的
                if (IsGenerateMultiLanguageObject(iLocaleId))
                {
                    NeedTypeBill_L insertData = new NeedTypeBill_L();
                    insertData.Id = metaData.Id;
                    insertData.LocaleId = iLocaleId;
                    // The localized form name is used for both name and description.
                    insertData.Name = metaData.Name[iLocaleId];
                    insertData.Description = metaData.Name[iLocaleId];

                    return CreateListPreDataStruct(insertData);
                }
                else
                {
                    NeedTypeBill insertData = new NeedTypeBill();
                    insertData.Id = metaData.Id;
                    // The form id doubles as the record number; document and forbid status are
                    // fixed values.
                    insertData.Number = metaData.Id;
                    insertData.SubSystemId = metaData.SubSystemId;
                    insertData.DocumentStatus = "C";
                    insertData.ForbidStatus = "A";
                    return CreateListPreDataStruct(insertData);
                }
            }
            return null;
        }

        /// <summary>
        /// 执行数据更新操作(schema通过元数据直接生成，否则通过values自生成)
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="data">插入数据类型</param>
        /// <param name="bAddNotExistsData">是否只增加不存在的数据</param>
        /// <returns>执行结果</returns>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data,
            bool bAddNotExistsData)
        {
            // A null record returns the results without touching the database.
            if (data == null)
            {
                return _results;
            }

            SaveService saveService = new SaveService();
            DynamicObjectType needTypeBillType;
            MetaDataService metaDataService = new MetaDataService();
            // The key joins database id, form id and version, e.g. DBId "db1" and version "v2"
            // give "db1META_NeedTypeBillv2".
            string key = ctx.DBId + "META_NeedTypeBill" + metaDataService.GetFormMetaDataVerion(ctx, "META_NeedTypeBill");
            // Two threads missing at once may both load the metadata; each stores the same type
            // under the same key.
            if (!dctDynamicObjectType.TryGetValue(key, out needTypeBillType))
            {
                FormMetadata needTypeBillMetaData = (FormMetadata)metaDataService.Load(ctx, "META_NeedTypeBill", true);
                needTypeBillType = needTypeBillMetaData.BusinessInfo.GetDynamicObjectType();
                dctDynamicObjectType[key] = needTypeBillType;
            }
            if (IsMultiLanguageObject(data))
            {
                NeedTypeBill_L ntbil = data as NeedTypeBill_L;
                BusinessDataReader needTypeBillReader = new BusinessDataReader(ctx);
                // The record is loaded by form id; if none exists, the locale names are not
                // written anywhere.
                DynamicObject[] objs = needTypeBillReader.Load(new object[] { ntbil.Id }, needTypeBillType, false);
                if (!ListUtils.IsEmpty(objs))
                {
                    ((LocaleValue)objs[0]["Name"])[ntbil.LocaleId] = ntbil.Name;
                    ((LocaleValue)objs[0]["Description"])[ntbil.LocaleId] = ntbil.Description;
                    // The extension name update is guarded so that a failure there is logged and
                    // the name and description changes are still saved.
                    try
                    {
                        var nameExs = objs[0]["NeedTypeBillNameEx"] as DynamicObjectCollection;
                        if (nameExs != null)
                        {
                            DynamicObject nameEx;
                            // The first extension row is reused, or a new one carrying the form id
                            // is added when the collection is empty.
                            if (nameExs.Count > 0)
                            {
                                nameEx = nameExs[0];
                            }
                            else
                            {
                                nameEx = new DynamicObject(nameExs.DynamicCollectionItemPropertyType);
                                nameEx["Id"] = ntbil.Id;
                                nameExs.Add(nameEx);
                            }
                            ((LocaleValue)nameEx["NameEx"])[ntbil.LocaleId] = ntbil.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Meta", "更新单据扩展名称异常", ex);
                    }
                    saveService.Save(ctx, new DynamicObject[] { objs[0] });
                }

                return _results;
            }
            // Past this point the data is a language-neutral NeedTypeBill.
            NeedTypeBill nTb = data as NeedTypeBill;

            bool isProcessBizBill = false;
            // FormOldId, when set, replaces the current id for the existence check, so a form
            // whose id changed is still found under its old id.
            string formOldId = nTb.Id;
            if (!StringUtils.IsEmpty(nTb.FormOldId))
            {
                formOldId = nTb.FormOldId;
            }

            //如果兼容的旧的单据类型为不应为空
            if (!StringUtils.IsEmpty(formOldId))
            {
                // A single row is enough to prove the form is already registered.
                string strSql = "select TOP 1 fbillformid from t_meta_needtypebill where fbillformid = @fbillformid";
                var param = new SqlParam("@fbillformid", DbType.AnsiString, formOldId);

                DynamicObjectCollection existObjs = Kingdee.BOS.App.Data.DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, param);
                if (existObjs != null && existObjs.Count > 0)
                {
                    isProcessBizBill = true;
                }
            }
            //如果非业务单据，执行直接添加单据类型
            if (!isProcessBizBill)
            {
                // The record is built and saved only when no row was found; existing records are
                // left as they are.
                DynamicObject needTypeBill = nTb.BuildDynamicObject(needTypeBillType);

                saveService.Save(ctx, new DynamicObject[] { needTypeBill });
            }
            return _results;
        }
    }
}
