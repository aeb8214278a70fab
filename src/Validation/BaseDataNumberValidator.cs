/*
 * Checks that each base-data record in a batch has a number that is unique, first within the batch
 * itself and then against other rows stored in the form's root table. Validate stops early for
 * forms that are not base forms, forms with no number field and empty batches, then runs
 * VerifyInMemory. Only when the batch has no internal repeats does it go on to VerifyInDB. For one
 * record, VerifyInDB runs a single parameterized query. For several, it bulk-loads number/key
 * pairs built by PrepareDataTable and FillDataTable into a session table and joins that table to
 * the root table, all inside one transaction scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Transactions;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 基础资料编码字段检查器<br />
    /// (1)所有基础资料主表编码都受影响<br />
    /// (2)先检查本批数据中编码是否重复，再检查数据库中是否存在编码相同的其它记录<br />
    /// </summary>
    public class BaseDataNumberValidator : AbstractValidator
    {

        /// <summary>
        /// Always targets the bill header. The empty setter discards any assigned key, so
        /// configuration cannot move this check to an entry entity.
        /// </summary>
        public override string EntityKey
        {
            get
            {
                return "FBillHead";
            }
            set { }
        }

        /// <summary>
        /// Each guard below returns without adding errors, so a form whose number field or its
        /// dynamic property cannot be resolved passes unchecked.
        /// </summary>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            var businessInfo = validateContext.BusinessInfo;
            var form = businessInfo.GetForm();
            if (form.ElementType != ElementTypes.ELEMENT_TYPE_BASEFORM)
            {
                // 仅基础资料需要检查
                return;
            }
            // 没有编码字段
            if (string.IsNullOrWhiteSpace(form.NumberFieldKey))
            {
                return;
            }
            // 为空
            if (ListUtils.IsEmpty(dataEntities))
            {
                return;
            }
            Field numberField = businessInfo.GetField(form.NumberFieldKey);
            if (numberField == null)
            {
                return;
            }
            DynamicProperty property = numberField.DynamicProperty;
            if (property == null)
            {
                return;
            }

            // 先检查内存中的情况
            if (VerifyInMemory(form, numberField, property, dataEntities, validateContext))
            {
                // A repeat inside the batch has already been reported, so the database round trip
                // is skipped. Database repeats for other records in this batch are not reported in
                // this call.
                return;
            }
            // 再检查数据库中的情况
            this.VerifyInDB(form, numberField, validateContext, dataEntities, property);
        }

        /// <summary>
        /// 是否存在重复数据
        /// </summary>
        /// <param name="dataEntity"></param>
        /// <param name="curDataEntity"></param>
        /// <param name="pkProperty"></param>
        /// <param name="numberProperty"></param>
        /// <returns></returns>
        private bool HasRepeatData(ExtendedDataEntity dataEntity, ExtendedDataEntity curDataEntity, DynamicProperty pkProperty, DynamicProperty numberProperty)
        {
            // 当前基础资料的编码
            string curNumber = numberProperty.GetValue(curDataEntity.DataEntity) as string;
            // Blank or whitespace-only numbers never count as repeats, on either side of the
            // comparison.
            if (string.IsNullOrWhiteSpace(curNumber))
            {
                return false;
            }
            // 其它基础资料的编码
            string otherNumber = numberProperty.GetValue(dataEntity.DataEntity) as string;
            if (string.IsNullOrWhiteSpace(otherNumber))
            {
                return false;
            }

            // Rows with the same key value are the same record, so they are not repeats. This also
            // covers an entity compared with itself during VerifyInMemory's scan.
            string curPkIdString = pkProperty.GetValue(curDataEntity.DataEntity).ToString();
            string otherPkIdString = pkProperty.GetValue(dataEntity.DataEntity).ToString();
            if (curPkIdString == otherPkIdString)
            {
                return false;
            }

            // The comparison is ordinal and case-sensitive, so "A01" and "a01" are different
            // numbers here, and so are numbers that differ only by trailing spaces.
            return curNumber == otherNumber;
        }

        /// <summary>
        /// 在内存中的检查
        /// </summary>
        /// <param name="form"></param>
        /// <param name="numberField"></param>
        /// <param name="property"></param>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <returns></returns>
        private bool VerifyInMemory(Form form, Field numberField, DynamicProperty property, ExtendedDataEntity[] dataEntities,
            ValidateContext validateContext)
        {
            bool hasRepeat = false;
            // 主键字段
            var pkProperty = form.MasterIdDynamicProperty;
            // The master id property is preferred, so two rows that carry the same master id are
            // treated as one record. The object type's primary key is the fallback.
            if (pkProperty == null)
            {
                pkProperty = validateContext.BusinessInfo.GetDynamicObjectType().PrimaryKey;
            }
            foreach (var dataEntity in dataEntities)
            {
                // 当前基础资料的编码
                string dvalue = property.GetValue<string>(dataEntity.DataEntity);
                if (string.IsNullOrWhiteSpace(dvalue))
                {
                    continue;
                }

                // Each record scans the whole batch, so the cost grows with the square of the
                // batch size. For A (key 1, "001") and B (key 2, "001"), A and B each find the
                // other and each gets its own error. A and a second entry with key 1 find nothing.
                var eObj = dataEntities.Where(curDataEntity => HasRepeatData(dataEntity, curDataEntity, pkProperty, property)).Select(curDataEntity => curDataEntity.DataEntity).FirstOrDefault();
                if (eObj == null)
                {
                    continue;
                }

                hasRepeat = true;
                // Both message arguments get the same localized text, built from the field name,
                // the quoted number and the form name.
                validateContext.AddError(dataEntity.DataEntity, new ValidationErrorInfo
                    (
                        "",
                        dataEntity.DataEntity["Id"].ToString(),
                        dataEntity.DataEntityIndex,
                        dataEntity.RowIndex,
                        "E5",
                        string.Format(ResManager.LoadKDString("{0}为{1}的{2},{0}唯一", "002002030028433", SubSystemType.BASE), numberField.Name, "\"" + dvalue + "\"", form.Name),
                        string.Format(ResManager.LoadKDString("{0}为{1}的{2},{0}唯一", "002002030028433", SubSystemType.BASE), numberField.Name, "\"" + dvalue + "\"", form.Name)
                    ));
            }
            // True once any record in the batch has received a repeat error.
            return hasRepeat;
        }
        /// <summary>
        /// 在数据库中的检查
        /// </summary>
        /// <param name="form"></param>
        /// <param name="numberField"></param>
        /// <param name="validateContext"></param>
        /// <param name="dataEntities"></param>
        /// <param name="property"></param>
        private void VerifyInDB(Form form, Field numberField, ValidateContext validateContext, ExtendedDataEntity[] dataEntities, DynamicProperty property)
        {
            if (dataEntities.Length == 0)
            {
                return;
            }

            // 主键名称
            var pkFieldName = form.MasterPKFieldName;
            // The column name follows the same master-first choice as the key property below, so
            // the SQL column and the bound key value refer to the same key.
            if (string.IsNullOrWhiteSpace(pkFieldName))
            {
                pkFieldName = form.PkFieldName;
            }
            // 主键字段
            var pkProperty = form.MasterIdDynamicProperty;
            if (pkProperty == null)
            {
                pkProperty = validateContext.BusinessInfo.GetDynamicObjectType().PrimaryKey;
            }
            // The number field key is formatted straight into the SQL as the column name, while
            // the table and key column names come from metadata. Only the values are bound as
            // parameters.
            var numberFieldName = form.NumberFieldKey;
            BusinessInfo bizInfo = validateContext.BusinessInfo;
            // A single record skips the session table: one query looks for any other stored row
            // with the same number and a different key.
            if (dataEntities.Length == 1)
            {
                DynamicObject curDataEntity = dataEntities[0].DataEntity;
                // 当前基础资料的编码
                string dvalue = property.GetValue(curDataEntity) as string;
                if (string.IsNullOrWhiteSpace(dvalue))
                {
                    return;
                }
                string sql = string.Format("select {1} from {0} where {1} = @FNumber and {2} <> @FPKValue", bizInfo.RootTable.Entity.TableName, numberFieldName, pkFieldName);
                var param = new List<SqlParam>();
                param.Add(new SqlParam("@FNumber", KDDbType.String, dvalue));
                if (form.PkFieldType == EnumPkFieldType.STRING)
                {
                    string curID = pkProperty.GetValue(curDataEntity) as string;
                    // A missing string key becomes empty, so every stored row with this number and
                    // a non-empty key counts as a repeat.
                    if (curID == null)
                    {
                        curID = "";
                    }
                    param.Add(new SqlParam("@FPKValue", KDDbType.AnsiString, curID));
                }
                else
                {
                    // Convert.ToInt64 turns a null key into 0, so a record without a key is
                    // compared against all stored rows whose key is nonzero.
                    long curID = Convert.ToInt64(pkProperty.GetValue(curDataEntity));
                    param.Add(new SqlParam("@FPKValue", KDDbType.Int64, curID));
                }
                using (var reader = DBUtils.ExecuteReader(this.Context, sql, param))
                {
                    // One returned row is enough to report the repeat. Its contents are not read.
                    if (reader.Read())
                    {
                        validateContext.AddError(curDataEntity,
                       new ValidationErrorInfo(
                           "",
                           curDataEntity["Id"].ToString(),
                           dataEntities[0].DataEntityIndex,
                           dataEntities[0].RowIndex,
                           "E5",
                           string.Format(ResManager.LoadKDString("{0}为{1}的{2},{0}唯一", "002002030028433", SubSystemType.BASE), numberField.Name, "\"" + dvalue + "\"", form.Name),
                           string.Format(ResManager.LoadKDString("{0}为{1}的{2},{0}唯一", "002002030028433", SubSystemType.BASE), numberField.Name, "\"" + dvalue + "\"", form.Name)));
                    }
                }
                return;
            }

            // Creating the session table, the bulk insert and the join all run under one ambient
            // transaction. It is committed only when Complete is reached, so an exception leaves
            // it uncommitted.
            using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
            {
                var dt = this.PrepareDataTable(form);
                var eObjDic = new Dictionary<string, ExtendedDataEntity>();
                // eObjDic maps each non-blank number to the first batch record carrying it. The
                // join results come back as numbers only, and this map traces them back to
                // entities.
                FillDataTable(dt, dataEntities, property, pkProperty, eObjDic);

                string tableName;
                string tableFieldType;
                // The template name and column types follow the form's key type: a 36-character
                // text key column for string keys, an integer column otherwise.
                if (form.PkFieldType == EnumPkFieldType.STRING)
                {
                    tableName = "TM_BAS_NUMBERVALID4STR";
                    tableFieldType = "(FNUMBER VARCHAR(255), FPKID VARCHAR(36))";
                }
                else
                {
                    tableName = "TM_BAS_NUMBERVALID4INT";
                    tableFieldType = "(FNUMBER VARCHAR(255), FPKID int)";
                }

                // The name handed back for the session table is used in the bulk insert and the
                // join; the template name is not the table the rows go to.
                string realTableName = DBUtils.CreateSessionTemplateTable(this.Context, tableName, tableFieldType);
                dt.TableName = realTableName;

                // 将单据头的数据插入临时表
                DBUtils.BulkInserts(this.Context, string.Format("insert into {0}(FNUMBER, FPKID) values (@FNUMBER, @FPKID)", realTableName), string.Empty, dt);

                // Each returned row is a batch number that also exists in the root table under a
                // different key. Rows whose stored key equals the batch key are the record itself
                // and drop out.
                var sql = string.Format("select T1.FNUMBER, T1.FPKID from {0} T0, {3} T1 where T0.{1} = T1.FNUMBER and T0.{2} <> T1.FPKID"
                    , bizInfo.RootTable.Entity.TableName, numberFieldName, pkFieldName, realTableName);
                using (var reader = DBUtils.ExecuteReader(this.Context, sql))
                {
                    while (reader.Read())
                    {
                        string dvalue = reader["FNUMBER"] as string;
                        // 当前基础资料的编码
                        if (string.IsNullOrWhiteSpace(dvalue))
                        {
                            continue;
                        }
                        ExtendedDataEntity curDataEntity;
                        // Join rows are matched to batch records by exact number string. A number
                        // with no map entry is skipped.
                        if (!eObjDic.TryGetValue(dvalue, out curDataEntity))
                        {
                            continue;
                        }
                        // The error goes to the first batch record loaded with that number, since
                        // the map keeps only that one.
                        validateContext.AddError(curDataEntity.DataEntity,
                           new ValidationErrorInfo(
                            "",
                            curDataEntity.DataEntity["Id"].ToString(),
                            curDataEntity.DataEntityIndex,
                            curDataEntity.RowIndex,
                            "E5",
                            string.Format(ResManager.LoadKDString("{0}为{1}的{2},{0}唯一", "002002030028433", SubSystemType.BASE), numberField.Name, "\"" + dvalue + "\"", form.Name),
                            string.Format(ResManager.LoadKDString("{0}为{1}的{2},{0}唯一", "002002030028433", SubSystemType.BASE), numberField.Name, "\"" + dvalue + "\"", form.Name)));
                    }
                }
                // Commits the session-table work. Without this call, disposing the scope does not
                // commit it.
                scope.Complete();
            }
        }

        private DataTable PrepareDataTable(Form form)
        {
            string tableName;
            if (form.PkFieldType == EnumPkFieldType.STRING)
            {
                tableName = "TM_BAS_NUMBERVALID4STR";
            }
            else
            {
                tableName = "TM_BAS_NUMBERVALID4INT";
            }
            var dt = new DataTable(tableName);

            var dataColumn = new DataColumn();
            dataColumn.DataType = Type.GetType("System.String");
            dataColumn.ColumnName = "FNUMBER";
            dt.Columns.Add(dataColumn);

            dataColumn = new DataColumn();
            if (form.PkFieldType == EnumPkFieldType.STRING)
            {
                dataColumn.DataType = Type.GetType("System.String");
            }
            else
            {
                // Non-string keys are held as Int64 values in memory.
                dataColumn.DataType = Type.GetType("System.Int64");
            }
            dataColumn.ColumnName = "FPKID";
            dt.Columns.Add(dataColumn);

            return dt;
        }

        /// <summary>
        /// Adds one row per batch record with a non-blank number, storing the raw number and key
        /// values. It also records the first batch record seen for each number in eObjDic.
        /// </summary>
        private void FillDataTable(DataTable dt, ExtendedDataEntity[] dataEntities, DynamicProperty property, DynamicProperty pkProperty,
            Dictionary<string, ExtendedDataEntity> eObjDic)
        {
            // BeginLoadData suspends notifications, index maintenance and constraints until
            // EndLoadData, which keeps loading a large batch cheap.
            dt.BeginLoadData();
            foreach (var dataEntity in dataEntities)
            {
                DynamicObject dataObject = dataEntity.DataEntity;
                // A null number becomes an empty string and is skipped, as are whitespace-only
                // numbers.
                string dvalue = property.GetValue(dataObject) == null ? "" : property.GetValue(dataObject).ToString();
                if (!string.IsNullOrWhiteSpace(dvalue))
                {
                    object[] objectArray = { property.GetValue(dataObject), pkProperty.GetValue(dataObject) };
                    // The table has no primary key, so LoadDataRow always appends a new row.
                    // Passing true marks the row as accepted.
                    dt.LoadDataRow(objectArray, true);
                    // A later record with the same number keeps the earlier mapping, so the
                    // earlier record is the one that receives the error.
                    if (!eObjDic.ContainsKey(dvalue))
                    {
                        eObjDic.Add(dvalue, dataEntity);
                    }
                }
            }
            dt.EndLoadData();
        }
    }
}
