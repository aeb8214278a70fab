/*
 * Checks that one configured field holds a unique value, both among the rows saved together and
 * against rows already stored in the database. InitializeConfiguration reads the entity key and
 * field key from the validation expression. Initialize compares each row's value with the other
 * rows in the batch and records any in-batch duplicate at once; otherwise it registers a deferred
 * database request with the batch request object. Those requests are submitted together, grouped
 * by table, column and key column, and each resolves to a RepeatResult or null. Validate then
 * reads each row's result slot and adds or removes an "E2" error, so Initialize must run first to
 * fill the slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;

using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// Results pass from Initialize to Validate through extended slots on each ExtendedDataEntity,
    /// not through instance state, apart from IsLocaleField and _fieldName.
    /// </summary>
    public class FieldRepeatValidator : SingleFieldValidator
    {
        /// <summary>
        /// Each slot name ends with the field key, so validators checking different fields use
        /// separate slots on the same row; this one holds an in-batch RepeatResult, a deferred
        /// function, a list of LocaleRepeatResult, or null.
        /// </summary>
        private string CustomField_IsRepeated { get { return "FieldRepeatValidator_IsRepeated" + Validation.FieldKey; } }
        /// <summary>
        /// Holds the row's value as text, which Validate shows in the message for non-base-data
        /// fields.
        /// </summary>
        private string CustomField_CurrentValue { get { return "FieldRepeatValidator_CurrentValue" + Validation.FieldKey; } }
        private string CustomField_CurrentOid { get { return "FieldRepeatValidator_CurrentOid" + Validation.FieldKey; } }

        /// <summary>
        /// Set to true in Initialize when the checked property is a LocaleValue; Validate uses it
        /// to choose between the per-locale list and the single-result slot.
        /// </summary>
        private bool IsLocaleField = false;

        /// <summary>
        /// Display name of the checked field, passed into every ValidationErrorInfo.
        /// </summary>
        private string _fieldName;

        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);

            // The expression must contain at least one colon, or configuration fails with a
            // message asking for the uniqueness field to be set.
            if (String.IsNullOrEmpty(Validation.Express) || Validation.Express.IndexOf(':') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行唯一性检查的字段，请先设置唯一性检查字段！", "002002030002362", SubSystemType.BOS));
            }
            // The expression is a ';' separated list of "entityKey:fieldKey" pairs. For
            // "FBillHead:FNumber;FEntity:FCode" only the first pair is used, giving EntityKey
            // "FBillHead" and FieldKey "FNumber". A pair whose colon is its first character is
            // skipped, and if no pair qualifies neither key is changed.
            string[] ExpressBaseList = Validation.Express.Split(new char[] { ';' });
            if (ExpressBaseList.Length > 0)
            {
                foreach (string Express in ExpressBaseList)
                {
                    if (Express.Length > 0 && Express.IndexOf(':') > 0)
                    {
                        EntityKey = Express.Split(new char[] { ':' })[0];
                        Validation.FieldKey = Express.Split(new char[] { ':' })[1];
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a comparison strategy from the field's property type and fills the result slot of
        /// every row before the base initialization runs.
        /// </summary>
        public override void Initialize(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // An empty batch skips metadata lookup entirely and goes straight to the base call.
            if (dataEntities.Length > 0)
            {
                Entity entity = GetEntity(EntityKey, validateContext.BusinessInfo);
                Field field = GetField(EntityKey, Validation.FieldKey, validateContext.BusinessInfo);
                DynamicProperty vProperty = field.DynamicProperty;
                _fieldName = field.Name;
                if (vProperty != null)
                {
                    // Plain text fields are compared by their own value.
                    if (vProperty.PropertyType == typeof(string))
                    {
                        InitializeStringField(dataEntities, validateContext, entity, field, vProperty);
                    }
                    else if (field is BaseDataField)
                    {
                        // For base data fields the referenced object's ID property is compared
                        // instead of the object itself, through the same text path.
                        vProperty = (field as BaseDataField).RefIDDynamicProperty;
                        InitializeStringField(dataEntities, validateContext, entity, field, vProperty);
                    }
                    else if (typeof(LocaleValue).IsAssignableFrom(vProperty.PropertyType))
                    {
                        IsLocaleField = true;
                        InitializeLocaleValueField(dataEntities, validateContext, entity, field, vProperty);
                    }
                    else
                    {
                        // Any other property type is rejected with an error naming the field and
                        // its type.
                        throw new ApplicationException(String.Format(ResManager.LoadKDString("进行字段不可重复校验的字段必须是字符串类型，而当前要检测的属性{0}是{1}类型。", "002002030002371", SubSystemType.BOS), field.Name, vProperty.PropertyType));
                    }
                }
            }
            base.Initialize(dataEntities, validateContext, ctx);
        }

        /// <summary>
        /// Flattens every row's LocaleValue into one item per language entry, then checks each
        /// entry against entries of other rows, and registers a database request against the
        /// entity's "_L" table for entries with no in-batch match.
        /// </summary>
        private void InitializeLocaleValueField(ExtendedDataEntity[] dataEntities, ValidateContext validateContext,
            Entity entity, Field field, DynamicProperty vProperty)
        {
            var pkName = entity.EntryPkFieldName;
            var pkProperty = entity.DynamicObjectType.PrimaryKey;
            var list = (from p in dataEntities
                       from o in (LocaleValue)vProperty.GetValue(p.DataEntity)
                       select new
                       {
                           Oid = pkProperty.GetValue(p.DataEntity),
                           LocaleId = o.Key,
                           CurrentValue = o.Value,
                           Row = p
                       }).ToList();
            foreach (var item in list) {
                var row = item.Row;
                // One list per row collects a result for each of its language entries; it is
                // created on the first entry seen for that row.
                var result = (List<LocaleRepeatResult>)row[CustomField_IsRepeated];
                if (result == null)
                {
                    result = new List<LocaleRepeatResult>();
                    row[CustomField_IsRepeated] = result;
                }
                var localeResult = new LocaleRepeatResult();
                result.Add(localeResult);
                localeResult.CurrentValue = item.CurrentValue;
                localeResult.Oid = item.Oid;
                // A blank entry leaves both Func and Output null, so Validate reads a null result
                // and reports nothing for it.
                if (string.IsNullOrWhiteSpace(item.CurrentValue))
                {
                    localeResult.Func = null;
                }
                else
                {
                    // The match ignores the language: text in one row's Chinese entry also
                    // collides with the same text in another row's English entry. Entries of the
                    // same row never match each other because the row's data entity is excluded by
                    // reference.
                    var found = list.FirstOrDefault(p => !object.ReferenceEquals(p.Row.DataEntity, item.Row.DataEntity) && string.Equals(p.CurrentValue, item.CurrentValue, StringComparison.OrdinalIgnoreCase));
                    if (found != null)
                    {
                        localeResult.Output = new RepeatResult
                        {
                            RepeatState = "ListRepeated",
                            ExistOid = found.Oid
                        };
                        continue;
                    }
                    // RegisterRequest returns a function that yields this request's result once
                    // the batch has been submitted; Validate invokes it later.
                    localeResult.Func = validateContext.BatchRequest.RegisterRequest(new FieldRepeatRequestObject
                    {
                        TableName = entity.TableName + "_L",
                        FieldName = field.FieldName,
                        PrimaryKey = pkName,
                        CurrentValue = item.CurrentValue,
                        CurrentOid = item.Oid
                    });
                }
            }
        }
        /// <summary>
        /// Keeps null as null instead of turning it into text, so the blank check below treats a
        /// missing value as blank.
        /// </summary>
        private static string ObjectToString(object value)
        {
            if (value == null) {
                return null;
            }
            return value.ToString();
        }
        /// <summary>
        /// Gives each row exactly one slot value: null for blank, an in-batch RepeatResult, or a
        /// deferred database request function.
        /// </summary>
        private void InitializeStringField(ExtendedDataEntity[] dataEntities, ValidateContext validateContext,
            Entity entity, Field field, DynamicProperty vProperty)
        {
            var pkName = entity.EntryPkFieldName;
            var pkProperty = entity.DynamicObjectType.PrimaryKey;
            // The projection is a lazy query, so each FirstOrDefault below enumerates it again and
            // reads the properties afresh, which makes the in-batch check pairwise over the batch.
            var list = dataEntities.Select(p => new
            {
                Oid = pkProperty.GetValue(p.DataEntity),
                CurrentValue = ObjectToString(vProperty.GetValue(p.DataEntity)),
                Row = p
            });
            foreach (var item in list)
            {
                var row = item.Row;
                // The value and key are stored on the row so Validate can build its message
                // without reading the property again.
                row[CustomField_CurrentValue] = item.CurrentValue;
                row[CustomField_CurrentOid] = item.Oid;
                if (string.IsNullOrWhiteSpace(item.CurrentValue))
                {
                    row[CustomField_IsRepeated] = null;
                }
                else
                {
                    // Case is ignored. For values "A01", "a01" and "B02", the first two rows are
                    // each marked ListRepeated with the other row's key as ExistOid, and only
                    // "B02" goes on to a database request.
                    var found = list.FirstOrDefault(p => !object.ReferenceEquals(p.Row.DataEntity, item.Row.DataEntity) && string.Equals(p.CurrentValue, item.CurrentValue, StringComparison.OrdinalIgnoreCase));
                    if (found != null)
                    {
                        row[CustomField_IsRepeated] = new RepeatResult
                        {
                            RepeatState = "ListRepeated",
                            ExistOid = found.Oid
                        };
                        continue;
                    }
                    // What is stored here is the deferred result function, not the outcome.
                    // Validate invokes it to read the RepeatResult, so the slot holds an in-batch
                    // result, this function or null.
                    row[CustomField_IsRepeated] = (Func<object>)validateContext.BatchRequest.RegisterRequest(new FieldRepeatRequestObject
                    {
                        TableName = entity.TableName,
                        FieldName = field.FieldName,
                        PrimaryKey = pkName,
                        CurrentValue = item.CurrentValue,
                        CurrentOid = item.Oid
                    });
                }
            }
        }

        /// <summary>
        /// Outcome of a uniqueness check: RepeatState is "ListRepeated" for a duplicate inside the
        /// batch or "DbRepeat" for one in the database, and ExistOid is the key of the conflicting
        /// row.
        /// </summary>
        class RepeatResult
        {
            public string RepeatState;
            public object ExistOid;
        }

        /// <summary>
        /// Per-language entry of a multi-language field: Func is set when the check is deferred to
        /// the database, Output when the duplicate was found in the batch, and both stay null for
        /// blank text.
        /// </summary>
        class LocaleRepeatResult
        {
            public object Oid;
            public string CurrentValue;
            public Func<object> Func;
            public RepeatResult Output;
        }

        /// <summary>
        /// One database uniqueness check for a single value; the batch request framework hands all
        /// registered requests of this type to Submit together.
        /// </summary>
        sealed class FieldRepeatRequestObject : RequestObject
        {
            public string TableName;

            public string FieldName;

            /// <summary>
            /// Name of the key column, taken from the entity's EntryPkFieldName and selected
            /// alongside the checked column.
            /// </summary>
            public string PrimaryKey;

            public string CurrentValue;

            /// <summary>
            /// Key of the row being saved, compared with each database match so a row is not
            /// reported as duplicating its own stored record.
            /// </summary>
            public object CurrentOid;

            /// <summary>
            /// Resolves every request with one query per table, column and key-column group, then
            /// marks requests whose value is found on a different stored row.
            /// </summary>
            public override void Submit(IEnumerable<RequestObject> requests, Context context)
            {
                IEnumerable<FieldRepeatRequestObject> frequests = requests.Select(r => (FieldRepeatRequestObject)r);

                //预先将所有请求的结果都置为空
                foreach (FieldRepeatRequestObject item in frequests)
                {
                    // Resetting all results first means a request with no matching database row
                    // resolves to null, which Validate treats as no error.
                    item.SetResult(null);
                }

                // Requests aimed at the same table and column share one query, so a batch of
                // string rows costs one round trip instead of one per row.
                var groups = from p in frequests
                             group p by new { p.TableName, p.FieldName, p.PrimaryKey } into g
                             select new
                             {
                                 g.Key.TableName,
                                 g.Key.FieldName,
                                 g.Key.PrimaryKey,
                                 List = g.Select(o => new { o.CurrentOid, o.CurrentValue, RequestObject = o })
                             };
                    // The builder and parameter list are reused across groups and cleared at the
                    // start of each loop pass, so no text or parameters leak from one group's
                    // query into the next.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                {
                    List<SqlParam> ps = new List<SqlParam>();
                    foreach (var item in groups)
                    {
                        sb.Clear();
                        ps.Clear();

                        sb.Append("SELECT " + item.PrimaryKey + "," + item.FieldName + " FROM " + item.TableName + " WHERE ");
                        // A single value uses plain equality with one parameter.
                        if (item.List.Count() == 1)
                        {
                            sb.Append(item.FieldName + " = @FieldName");
                            ps.Add(new SqlParam("@FieldName", KDDbType.AnsiString, item.List.Select(p => p.CurrentValue).FirstOrDefault()));
                        }
                        else if (item.List.Count() < 100) //与ORM框架保持一致
                        {
                            sb.Append(item.FieldName + " IN(");
                            int index = 0;
                            foreach (string value in item.List.Select(p => p.CurrentValue))
                            {
                                if (index > 0)
                                {
                                    sb.Append(",");
                                }
                                string paramName = "@FieldName" + index;
                                sb.Append(paramName);
                                ps.Add(new SqlParam(paramName, KDDbType.AnsiString, value));
                                index++;
                            }
                            sb.Append(")");
                        }
                        else
                        {
                            // For larger groups the distinct values travel as one array parameter,
                            // joined through an EXISTS clause built by
                            // StringUtils.GetSqlWithCardinality, which keeps the number of SQL
                            // parameters fixed.
                            string[] bizObjFilterValues = item.List.Select(p => p.CurrentValue).Distinct().ToArray();
                            string strCardinalityArray = StringUtils.GetSqlWithCardinality(bizObjFilterValues.Length, "@FieldName", 3, false);
                            sb.Append(String.Format(" EXISTS ({0} WHERE B.FID={1}) ", strCardinalityArray, item.FieldName));
                            SqlParam sqlParam = new SqlParam("@FieldName", KDDbType.AnsiStringArray10000, bizObjFilterValues);
                            ps.Add(sqlParam);
                        }

                        using (var reader = DBUtils.ExecuteReader(context, sb.ToString(), ps))
                        {
                            while (reader.Read())
                            {
                                // Column 0 is the stored key and column 1 the stored value, in the
                                // order of the SELECT built above.
                                object dbOid = reader.GetValue(0);
                                object dbValue = reader.GetValue(1);

                                // A stored row matches requests with the same value, ignoring
                                // case, whose key text differs. If key 100 stores "A01", a request
                                // with key 100 is the same record and is left null, while a
                                // request with key 101 and value "a01" gets DbRepeat with ExistOid
                                // 100.
                                var list = item.List.Where(p => string.Equals(p.CurrentValue, dbValue.ToString(), StringComparison.OrdinalIgnoreCase)
                                    && !object.Equals(dbOid.ToString(), p.CurrentOid.ToString())).Select(p => p.RequestObject);
                                foreach (FieldRepeatRequestObject request in list)
                                {
                                    request.SetResult(new RepeatResult
                                    {
                                        RepeatState = "DbRepeat",
                                        ExistOid = dbOid
                                    });
                                }
                            }
                            reader.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to the bill header entity when no entity key has been set, so the lookups in
        /// Initialize always receive a key.
        /// </summary>
        public override string EntityKey {
            get {
                if (string.IsNullOrWhiteSpace(base.EntityKey))
                {
                    return "FBillHead";
                }
                return base.EntityKey;
            }
            set
            {
                base.EntityKey = value;
            }
        }

        /// <summary>
        /// Turns each row's stored result into an "E2" error on the configured display field, or
        /// removes a previous one when the value is now unique.
        /// </summary>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // Level 1 marks this rule as a warning, which the caller may choose to skip.
            if (Validation.LevelId == 1 && validateContext.IgnoreWarning)
            {
                //若忽略界面提醒类的错误，则返回，不继续做这一类校验
                return;
            }

            if (dataEntities == null)
            {
                //主体什么都不做
                return;
            }

            Kingdee.BOS.Core.Metadata.FieldElement.Field field = null;
            if (IsLocaleField)
            {
                foreach (ExtendedDataEntity thisEntry in dataEntities)
                {
                    string validationMessage = string.Empty;

                    // The slot holds the list built in InitializeLocaleValueField; null means the
                    // row had no language entries.
                    var LocaleValues = (List<LocaleRepeatResult>)thisEntry[CustomField_IsRepeated];
                    if (LocaleValues != null)
                    {
                        foreach (var LocaleValue in LocaleValues)
                        {
                            RepeatResult result;

                            if (LocaleValue.Func != null)
                            {
                                // Invoking the function reads the result set by Submit, either
                                // null or a DbRepeat RepeatResult.
                                result = (RepeatResult)LocaleValue.Func.Invoke();
                            }
                            else
                            {
                                result = LocaleValue.Output;
                            }

                            if (result != null)
                            {
                                if (result.RepeatState == "DbRepeat")
                                {
                                    validationMessage = string.Format(ResManager.LoadKDString("违反字段唯一性要求：{0}。", "002002030008197", SubSystemType.BOS), Validation.Description);
                                    validationMessage += string.Format(ResManager.LoadKDString("[{0}] 在当前系统中已经被使用。", "002002030002377", SubSystemType.BOS), LocaleValue.CurrentValue);
                                }
                                else if (result.RepeatState == "ListRepeated")
                                {
                                    validationMessage += string.Format(ResManager.LoadKDString("违反字段唯一性要求：{0}。", "002002030008197", SubSystemType.BOS), Validation.Description);
                                    validationMessage += string.Format(ResManager.LoadKDString("[{0}] 出现内部重复。", "002002030002380", SubSystemType.BOS), LocaleValue.CurrentValue);
                                }
                            }
                        }
                    }
                    // A row gets at most one error, whose text is built from the results of its
                    // language entries.
                    if (!String.IsNullOrEmpty(validationMessage))
                    {
                        validateContext.AddError(thisEntry.DataEntity, new ValidationErrorInfo((string)Validation.DisplayToFieldKey/*出错字段*/,
                            thisEntry.DataEntity["Id"].ToString()/*界面id*/, thisEntry.DataEntityIndex, thisEntry.RowIndex,
                            "E2", validationMessage, _fieldName, Level));
                    }
                    else
                    {
                        // Clearing the row's earlier E2 error for this field keeps a value that
                        // was corrected and validated again from still showing as a duplicate.
                        validateContext.RemoveError(thisEntry.DataEntity, Validation.FieldKey, thisEntry.RowIndex, "E2");
                    }
                }
                return;
            }

            foreach (ExtendedDataEntity thisEntry in dataEntities)
            {
                string strNewValue = "";
                ValidationErrorInfo errInfo = null;
                object repeated = thisEntry[CustomField_IsRepeated];
                // The slot may hold a deferred function from a database request, an in-batch
                // RepeatResult, or null for a blank or unique value.
                RepeatResult result = repeated is Func<object> ? (RepeatResult)((Func<object>)repeated).Invoke() : (RepeatResult)repeated;
                if (result != null)
                {
                    field = validateContext.BusinessInfo.GetField(this.Validation.FieldKey);
                    // For base data fields the message shows the referenced object's number rather
                    // than the ID that was compared.
                    if (field is Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField)
                    {
                        DynamicObject dy = thisEntry.DataEntity[field.PropertyName] as DynamicObject;
                        // A row whose referenced object is missing is skipped entirely, so neither
                        // an error is added nor an old one removed.
                        if (dy == null)
                        {
                            continue;
                        }
                        Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField baseObjField = field as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField;
                        strNewValue = Kingdee.BOS.Util.ObjectUtils.Object2String(dy[baseObjField.NumberProperty.PropertyName]);
                    }
                    else
                    {
                        // Uses the text stored in Initialize; this slot is only filled on the
                        // string path, which is the path that reaches here.
                        strNewValue = thisEntry[CustomField_CurrentValue].ToString();
                    }

                    if (result.RepeatState == "DbRepeat")
                    {
                        string validationMessage = string.Format(ResManager.LoadKDString("违反字段唯一性要求：{0}。", "002002030008197", SubSystemType.BOS), Validation.Description);
                        validationMessage += string.Format(ResManager.LoadKDString("[{0}]在当前系统中已经被使用。", "002002030008200", SubSystemType.BOS), strNewValue);
                        errInfo = new ValidationErrorInfo((string)Validation.DisplayToFieldKey/*出错字段*/,
                            thisEntry.DataEntity["Id"].ToString()/*界面id*/, thisEntry.DataEntityIndex, thisEntry.RowIndex,
                            "E2", validationMessage, _fieldName, Level);
                    }
                    else if (result.RepeatState == "ListRepeated")
                    {
                        string validationMessage = string.Format(ResManager.LoadKDString("违反字段唯一性要求：{0}。", "002002030008197", SubSystemType.BOS), Validation.Description);
                        // This message names the batch being saved, unlike the database case, so
                        // users can tell which kind of conflict occurred.
                        validationMessage += string.Format(ResManager.LoadKDString("在当前批量保存的数据中，[{0}]出现内部重复。", "002002030008203", SubSystemType.BOS), strNewValue);

                        errInfo = new ValidationErrorInfo((string)Validation.DisplayToFieldKey/*出错字段*/,
                            thisEntry.DataEntity["Id"].ToString()/*界面id*/, thisEntry.DataEntityIndex, thisEntry.RowIndex,
                            "E2", validationMessage, _fieldName, Level);
                    }
                }

                //放这里是为了处理当补录的时候
                if (errInfo == null)
                {
                    // Reached when the result is null or its state is neither "DbRepeat" nor
                    // "ListRepeated".
                    validateContext.RemoveError(thisEntry.DataEntity, Validation.FieldKey, thisEntry.RowIndex, "E2");
                }
                else
                {
                    // The error carries the row's entity Id, data entity index and row index so it
                    // can be located on the form.
                    validateContext.AddError(thisEntry.DataEntity, errInfo);
                }
            }

        }


        /// <summary>
        /// 获得序时簿列表中的超链接地址
        /// </summary>
        /// <param name="vctx"></param>
        /// <param name="oid"></param>
        /// <returns></returns>
        private object GetLink(ValidateContext vctx, object oid)
        {
            return "";
        }
    }
}
