/*
 * Reports batch records that were loaded from the database but whose key no longer exists in the
 * target entity's table. Validate collects the keys of database-loaded records and reads which of
 * them still exist with one query. It uses an equality test for one key and a table-valued IN list
 * for several. Each key that is not found gets a "data deleted" E5 error, prefixed with the
 * operation name from GetOperationName. InitializeConfiguration sets EntityKey to the form's first
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using System.Transactions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Validation
{
    public class BillExistValidator : AbstractValidator
    {
        /// <summary>
        /// Only delegates to the base class.
        /// </summary>
        public override void Initialize(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            base.Initialize(dataEntities, validateContext, ctx);
        }


        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);
            if(validateContext.BusinessInfo!=null)
                EntityKey = validateContext.BusinessInfo.GetEntity(0).Key;
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            if (dataEntities == null) return;
            // The form's key type decides both the parameter type and the table type used in the
            // query below.
            EnumPkFieldType pkFieldType = validateContext.BusinessInfo.GetForm().PkFieldType;

            Entity entity = GetEntity(this.EntityKey, validateContext.BusinessInfo);
            if (entity == null || string.IsNullOrWhiteSpace(entity.TableName) || string.IsNullOrWhiteSpace(entity.EntryPkFieldName))
            {
                return;
            }
            Dictionary<string, ExtendedDataEntity> eObjDic = new Dictionary<string, ExtendedDataEntity>();
            foreach (ExtendedDataEntity exObj in dataEntities)
            {
                // Only records loaded from the database can have been deleted since loading, so
                // new records are skipped.
                if (exObj.DataEntity.DataEntityState.FromDatabase)
                {
                    // The first property value serves as the key, and blank or "0" means there is
                    // no stored key. Indexer assignment lets a later record with the same key
                    // replace an earlier one.
                    string fakeID = Convert.ToString(exObj.DataEntity[0]);
                    if (!string.IsNullOrWhiteSpace(fakeID) && fakeID != "0")
                    {
                        eObjDic[fakeID] = exObj;
                    }

                }
            }
            //判断单据头是否存在
            string sql = string.Empty;
            SqlParam param = null;
            if (eObjDic.Count == 0)
            {
                return;
            }
            else if (eObjDic.Count == 1)
            {
                //单据单数据性能优化
                sql = string.Format("SELECT {0} FROM {1} WHERE {0} = @FID "
                    , entity.EntryPkFieldName, entity.TableName);

                if (pkFieldType == EnumPkFieldType.STRING)
                {
                    param = new SqlParam("@FID", KDDbType.AnsiString, eObjDic.ElementAt(0).Key);
                }
                else
                {
                    param = new SqlParam("@FID", KDDbType.Int64, Convert.ToInt64(eObjDic.ElementAt(0).Key));
                }
            }
            else
            {
                if (pkFieldType == EnumPkFieldType.STRING)
                {
                    // For string keys, the whole key set is bound as one table-valued parameter.
                    // The IN clause is sized from the count of distinct keys.
                    string paraStr = StringUtils.GetSqlWithCardinality(eObjDic.Keys.Distinct().Count(), "@FID", 2, true);
                    sql = string.Format("SELECT {0} FROM {1} WHERE {0} IN (" + paraStr + ")"
                    , entity.EntryPkFieldName, entity.TableName);

                    param = new SqlParam("@FID", KDDbType.udt_varchartable, eObjDic.Keys.ToArray());
                }
                else
                {
                    // Integer keys are parsed with Convert.ToInt64, so a non-numeric key string
                    // would throw here.
                    long[] dataPak = eObjDic.Keys.Select(p => Convert.ToInt64(p)).ToArray();
                    string paraStr = StringUtils.GetSqlWithCardinality(dataPak.Distinct().Count(), "@FID", 1, true);
                    sql = string.Format("SELECT {0} FROM {1} WHERE {0} IN (" + paraStr + ")"
                    , entity.EntryPkFieldName, entity.TableName);

                    param = new SqlParam("@FID", KDDbType.udt_inttable, dataPak);
                }
            }

            HashSet<string> exFormFakeIDSet = new HashSet<string>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, param))
            {
                while (reader.Read())
                {
                    // Found keys are compared as strings: an integer key read back as 1001 becomes
                    // "1001" and matches the map key.
                    string fakeID = Convert.ToString(reader[0]);
                    exFormFakeIDSet.Add(fakeID);
                }
                reader.Close();
            }

            string validateName = GetOperationName(validateContext);
            string errTip = ResManager.LoadKDString("数据已被删除", "002002030028627", SubSystemType.BASE);
            string subPrefix = string.Empty;
            foreach(var curDataEntity in eObjDic)
            {
                if (!exFormFakeIDSet.Contains(curDataEntity.Key))
                {
                    // The detail reads like "<operation> : BN001(1001)", with the operation name
                    // taken from GetOperationName.
                    subPrefix = string.Format("{0} : {1}({2})", validateName, curDataEntity.Value.BillNo, curDataEntity.Key);
                    validateContext.AddError(curDataEntity.Value, new ValidationErrorInfo("", curDataEntity.Key, curDataEntity.Value.DataEntityIndex, curDataEntity.Value.RowIndex,
                        "E5", errTip, subPrefix));
                }
            }
        }

        /// <summary>
        /// Returns an empty string when there is no operation number or the form has no operation
        /// with that number.
        /// </summary>
        private string GetOperationName(ValidateContext validateContext)
        {
            string validateName = "";
            if (!ObjectUtils.IsNullOrEmpty(validateContext.OperationNumber))
            {
                FormOperation opertation = validateContext.BusinessInfo.GetForm().GetOperation(validateContext.OperationNumber);
                if (opertation != null)
                {
                    validateName = (String)opertation.OperationName;
                }
            }
            return validateName;
        }

    }
}
