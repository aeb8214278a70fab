/*
 * Presets the lookup-class row for basic data forms into T_META_LOOKUPCLASS. Generate reads the
 * form's metadata and any row already stored for the form, and ExecuteUpdate writes the resulting
 * LookUpObject back. They share state through the record itself: an Id found by Generate makes
 * ExecuteUpdate replace the old row, while a missing Id makes it insert a row under a new GUID.
 * Generate returns null in the multi-language pass and for non-basic-data forms, so only one
 * language-neutral record per basic data form is produced.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using System.Data;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>基础资料查找对象预置数据服务类</summary>
    public class LookUpObjectPIDService : AbstractInsertDataService
    {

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
            //如果生成的预置数据是多语言的,则此预置数据返回空
            if (IsGenerateMultiLanguageObject(iLocaleId))
                return null;

            //基本表单也是业务对象
            if (metaData.ModelTypeId != ModelType.ModelType_BasicData)
                return null;
            // A record is built only for basic data forms in the language-neutral pass; every
            // other case has already returned null.
            LookUpObject insertData = new LookUpObject();

            //得到对象信息
            BusinessInfo businessInfo = metaData.BusinessInfo;

            //得到表单属性
            Form formInfo = businessInfo.GetForm();
            insertData.FormId = formInfo.Id;
            // The table name is formatted in as a constant, while the form id goes in as a
            // parameter.
            string strSql = string.Format("SELECT fid,fcontrollerclass FROM {0} WHERE fformid = @FFormID "
                                             , "T_META_LOOKUPCLASS");
            using (IDataReader reader = Kingdee.BOS.App.Data.DBUtils.ExecuteReader(ctx, strSql,
                new SqlParam("@FFormID", DbType.AnsiString, insertData.FormId)))
            {
                // Only the first matching row is read; when the form has no row yet, Id and
                // ControllerClass are not assigned here, which sends ExecuteUpdate down its
                // new-GUID branch.
                if (reader.Read())
                {
                    insertData.Id = Kingdee.BOS.Util.DBReaderUtils.GetString(reader, "FID");
                    insertData.ControllerClass = Kingdee.BOS.Util.DBReaderUtils.GetString(reader, "fcontrollerclass");
                }
                reader.Close();
            }

            // Table and key columns come from the first entity (index 0), the form's header; null
            // names become empty strings so the insert never receives null for them.
            insertData.TableName = businessInfo.GetEntity(0).TableName;
            if (insertData.TableName == null)
                insertData.TableName = "";
            insertData.PkFieldName = formInfo.PkFieldName;
            if (insertData.PkFieldName == null)
                insertData.PkFieldName = "";
            // The key type is copied as the enum and later stored as its integer value.
            insertData.PkFieldType = formInfo.PkFieldType;
            // Number, organization and name keys are resolved to their fields' column names; an
            // empty key or one naming no field leaves that column name unassigned.
            if (!string.IsNullOrEmpty(formInfo.NumberFieldKey) && businessInfo.GetField(formInfo.NumberFieldKey) != null)
            {
                insertData.NumberFieldName = businessInfo.GetField(formInfo.NumberFieldKey).FieldName;
            }
            // The master key is already a column name on the form, so it is copied without a field
            // lookup.
            if (!string.IsNullOrEmpty(formInfo.MasterPKFieldName))
            {
                insertData.MasterIdFieldName = formInfo.MasterPKFieldName;
            }
            if (!string.IsNullOrEmpty(formInfo.UseOrgFieldKey)
                && businessInfo.GetField(formInfo.UseOrgFieldKey) != null)
            {
                // This stores the column name taken from the field, as is done for number and name.
                insertData.OrgFieldName = businessInfo.GetField(formInfo.UseOrgFieldKey).FieldName;
            }
            if (!string.IsNullOrEmpty(formInfo.NameFieldKey) && businessInfo.GetField(formInfo.NameFieldKey) != null)
            {
                Field field = businessInfo.GetField(formInfo.NameFieldKey);
                insertData.NameFieldName = field.FieldName;
                // The name is flagged as localized (1) only for a multi-language text field; for
                // other field types the flag is not set here.
                if (field is MultiLangTextField)
                {
                    insertData.NameFieldIsLocale = 1;
                }
            }

            return CreateListPreDataStruct(insertData);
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
            // Data is expected to be a LookUpObject, since its Id is read right after the cast.
            LookUpObject lookupObject = data as LookUpObject;
            StringBuilder strSql = new StringBuilder();
            List<SqlParam> parameters = new List<SqlParam>();

            // With a known Id, old rows are deleted both by that Id and by form id in one batch,
            // so the insert below leaves a single row for the form even if the stored Id differed.
            if (!StringUtils.IsEmpty(lookupObject.Id))
            {
                List<SqlObject> sqlList = new List<SqlObject>();
                sqlList.Add(new SqlObject(string.Format("DELETE FROM {0} WHERE FID=@FID", "T_META_LOOKUPCLASS"),
                    new SqlParam("@FID", DbType.AnsiString, lookupObject.Id)));
                sqlList.Add(new SqlObject(string.Format("DELETE FROM {0} WHERE  FFormID = @FFormID", "T_META_LOOKUPCLASS"),
                   new SqlParam("@FFormID", DbType.AnsiString, lookupObject.FormId)));
                DBUtils.ExecuteBatch(ctx, sqlList);
            }
            else
            {
                // A new record gets a sequential GUID as its id.
                lookupObject.Id = SequentialGuid.NewGuid().ToString();
            }

            strSql.Append(string.Format("INSERT INTO {0} ", "T_META_LOOKUPCLASS"));
            strSql.Append("(fid, fformid, ftablename, fpkfieldname, fpkfieldtype, fnumberfieldname, fnamefieldname," +
                "FNAMEISLOCALE,forgfieldname,fmasteridfieldname,fcontrollerclass) ");
            strSql.Append("VALUES(@FID, @FFormID, @FTableName, @FPkFieldName, @FPkFieldType, @FNumberFieldName, @FNameFieldName,"
                +"@FNAMEISLOCALE,@FOrgFieldName,@FMasterIdFieldName,@fcontrollerclass)");
            parameters.Add(new SqlParam("@FID", DbType.AnsiString, lookupObject.Id));
            parameters.Add(new SqlParam("@FFormID", DbType.AnsiString, lookupObject.FormId));
            // Only table and key names are turned from null to empty strings; the other string
            // columns are passed as they are.
            parameters.Add(new SqlParam("@FTableName", DbType.AnsiString, lookupObject.TableName == null ? "" : lookupObject.TableName));
            parameters.Add(new SqlParam("@FPkFieldName", DbType.AnsiString, (lookupObject.PkFieldName == null ? "" : lookupObject.PkFieldName)));
            // The key type enum is stored as its integer value.
            parameters.Add(new SqlParam("@FPkFieldType", DbType.Int32, (int)lookupObject.PkFieldType));
            parameters.Add(new SqlParam("@FNumberFieldName", DbType.AnsiString, (lookupObject.NumberFieldName)));
            parameters.Add(new SqlParam("@FNameFieldName", DbType.AnsiString, (lookupObject.NameFieldName)));
            parameters.Add(new SqlParam("@FNAMEISLOCALE", DbType.Int32, (lookupObject.NameFieldIsLocale)));
            parameters.Add(new SqlParam("@FOrgFieldName", DbType.AnsiString, (lookupObject.OrgFieldName)));
            parameters.Add(new SqlParam("@FMasterIdFieldName", DbType.AnsiString, (lookupObject.MasterIdFieldName)));
            parameters.Add(new SqlParam("@fcontrollerclass", DbType.AnsiString, (lookupObject.ControllerClass)));
            DBUtils.Execute(ctx, strSql.ToString(), parameters);

            // Nothing is added to the inherited result list here.
            return _results;
        }
    }
}
