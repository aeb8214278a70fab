/*
 * Produces and applies pre-insert records for the base data type registry described by
 * META_BaseDataType. Generate turns a basic-data form's metadata into either a localized-name
 * record or a full record, copying settings from an existing row when one exists. ExecuteUpdate
 * then writes the record: it updates only the name for localized records, and inserts full records
 * only when no row with that id exists. Clear repairs the creator, create date and subsystem
 * columns in T_META_BASEDATATYPE before the base cleanup runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.PreInsertData.DataType;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using System.Linq;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Util;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    public class BaseDataTypePIDService : AbstractInsertDataService
    {
        /// <summary>
        /// Static, so it is shared by all instances and threads; it caches the object type of
        /// META_BaseDataType per database and metadata version, so ExecuteUpdate loads the metadata
        /// only once per key.
        /// </summary>
        private static ConcurrentDictionary<string, DynamicObjectType> dctDynamicObjectType = new ConcurrentDictionary<string, DynamicObjectType>();

        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // Only forms that have base data type control enabled and are of the basic data model
            // type produce a record; any other form yields null, not an empty list.
            if (!metaData.BusinessInfo.GetForm().IsBaseDataTypeControl)
                return null;

            if (metaData.ModelTypeId != ModelType.ModelType_BasicData)
                return null;

            // For a locale that needs a multilanguage object, the record carries only the id, the
            // locale and that locale's name.
            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                BaseDataType_L preData = new BaseDataType_L();
                preData.Id = metaData.Id;
                preData.LocaleId = iLocaleId;
                preData.Name = metaData.Name[iLocaleId];

                return base.CreateListPreDataStruct(preData);
            }
            else
            {
                BaseDataType basedata_preData = new BaseDataType();
                string strFormId = metaData.Id;
                DynamicObject[] objs = null;
                //获取原始表单数据进行更新
                MetadataXmlReader metaReader = new MetadataXmlReader(ctx);
                FormMetadata metaFormBD = (FormMetadata)metaReader.Load("META_BaseDataType", true);
                BusinessDataReader businessDataReader = new BusinessDataReader(ctx);
                // Reads any existing registry row for this form id, so values already in the
                // database are carried forward instead of being reset.
                objs = businessDataReader.Load(new string[] { strFormId }, metaFormBD.BusinessInfo.GetDynamicObjectType());

                if (objs.IsEmpty())
                {
                    basedata_preData.Id = strFormId;
                    basedata_preData.Number = strFormId;
                    // A new row gets strategy 2 when the context is multi-organization and not the
                    // standard edition, and 1 otherwise; for example, multi-organization on the
                    // standard edition gives 1.
                    basedata_preData.StrategyType = ctx.IsMultiOrg && !ctx.IsStandardEdition() ? 2 : 1;
                    basedata_preData.DataType = 2;
                    basedata_preData.ForbidStatus = BOSEnums.Enu_ForbidStatus.A.ToString();
                    basedata_preData.DocumentStatus = BOSEnums.Enu_XDocumentStatus.C.ToString();
                    basedata_preData.SubSystemId = metaData.BusinessInfo.GetForm().SubsysId;
                }
                else
                {
                    basedata_preData.Id = strFormId;
                    basedata_preData.Number = strFormId;
                    basedata_preData.StrategyType = Convert.ToInt32(objs[0]["StrategyType"]);
                    basedata_preData.DataType = Convert.ToInt32(objs[0]["DataType"]);
                    basedata_preData.ForbidStatus = objs[0]["ForbidStatus"].ToString();
                    basedata_preData.DocumentStatus = objs[0]["DocumentStatus"].ToString();
                    basedata_preData.Locked = Convert.ToInt32(objs[0]["Locked"]);
                    // Creator is copied only when it is positive, and create date only when its
                    // text is non-empty; otherwise those properties are left unset here.
                    if (objs[0]["CreatorId_Id"] != null
                        && Convert.ToInt64(objs[0]["CreatorId_Id"]) > 0)
                    {
                        basedata_preData.CreatorId = Convert.ToInt64(objs[0]["CreatorId_Id"]);
                    }
                    if (objs[0]["CreateDate"] != null
                        && !StringUtils.IsEmpty(objs[0]["CreateDate"].ToString()))
                    {
                        basedata_preData.CreateDate = objs[0]["CreateDate"].ToString();
                    }
                    // The subsystem always comes from the current form metadata, even when a row
                    // already exists.
                    basedata_preData.SubSystemId = metaData.BusinessInfo.GetForm().SubsysId;
                }

                return base.CreateListPreDataStruct(basedata_preData);
            }
        }

        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            // A null record writes nothing and returns the accumulated results unchanged.
            if (data == null)
                return base._results;

            MetaDataService metaService = new MetaDataService();

            DynamicObjectType objType;
            // The key joins DBId, the form id and its metadata version, so after a version change
            // the next call misses and loads the new type. If two threads miss at the same time,
            // both load the type and the later assignment wins.
            string cacheKey = ctx.DBId + "META_BaseDataType" + metaService.GetFormMetaDataVerion(ctx, "META_BaseDataType");
            if (!dctDynamicObjectType.TryGetValue(cacheKey, out objType))
            {
                FormMetadata metaForm = (FormMetadata)metaService.Load(ctx, "META_BaseDataType", true);
                objType = metaForm.BusinessInfo.GetDynamicObjectType();
                dctDynamicObjectType[cacheKey] = objType;
            }

            SaveService saveService = new SaveService();

            if (IsMultiLanguageObject(data))
            {
                BaseDataType_L preinsert_Data_ControlSource = data as BaseDataType_L;
                var dataReader = new BusinessDataReader(ctx);
                var objectDatas = dataReader.Load(new object[] { preinsert_Data_ControlSource.Id }, objType);
                // Only an existing row gets its localized name updated; when no row exists,
                // nothing is saved.
                if (objectDatas != null && objectDatas.Length > 0)
                {
                    ((LocaleValue)objectDatas[0]["Name"])[preinsert_Data_ControlSource.LocaleId] = preinsert_Data_ControlSource.Name;
                    saveService.Save(ctx, new DynamicObject[] { objectDatas[0] });
                }
                return base._results;
            }

            BaseDataType preInsert_Data_BaseDataType = data as BaseDataType;
            string strFormId = preInsert_Data_BaseDataType.Id;

            if (!StringUtils.IsEmpty(strFormId))
            {
                var dataReader = new BusinessDataReader(ctx);
                var objectDatas = dataReader.Load(new object[] { strFormId }, objType);
                // An existing row is never overwritten by a full record, because the method
                // returns before building one. An empty id skips this check and always goes on to
                // insert.
                if (objectDatas != null
                    && objectDatas.Length > 0)
                {
                    return base._results;
                }
            }

            DynamicObject dataObject = preInsert_Data_BaseDataType.BuildDynamicObject(objType);
            if (dataObject != null)
            {
                saveService.Save(ctx, new DynamicObject[] { dataObject });
            }

            return base._results;
        }

        public override List<ExecuteResult> Clear(Context ctx)
        {
            // Rows whose creator is 0 get the fixed creator id written in this statement.
            DBUtils.Execute(ctx,
                "UPDATE T_META_BASEDATATYPE SET FCreatorId=16394 WHERE FCreatorId=0");

            // Missing create dates are filled with the database's current time.
            DBUtils.Execute(ctx,
                "UPDATE T_META_BASEDATATYPE SET FCREATEDATE=NOW() WHERE FCREATEDATE IS NULL");

            DBService dbService = new DBService();
            // The subsystem column is filled only when the table has it. Each row takes FSUBSYSID
            // from the t_meta_objectType row with the same id, a null becoming a single space, and
            // rows with no matching type keep their value.
            if (dbService.IsExistTableField(ctx, "T_META_BASEDATATYPE", "FSUBSYSTEMID"))
            {
                DBUtils.Execute(ctx, @"Update T_META_BASEDATATYPE 
                    set FSUBSYSTEMID=(select ISNULL(FSUBSYSID,' ') from t_meta_objectType where fid=T_META_BASEDATATYPE.fbasedatatypeid)
                    where exists(select 1 from t_meta_objectType where fid=T_META_BASEDATATYPE.fbasedatatypeid)");
            }
            // The base cleanup runs after these repairs and supplies the returned results.
            return base.Clear(ctx);
        }
    }
}
