/*
 * Fills the fields of entity objects from an import DataRow, and supports related import checks.
 * It handles multilingual text spread over several columns, base data numbers resolved to objects
 * through number-to-object maps, and plain values with date conversion. It also checks the main
 * organization when overwriting existing data, checks create permission by organization, matches
 * flex-dimension objects, and stamps modifier user and time. The setters share a column cursor
 * passed by ref, and each leaves it at a different place, so callers must use it as each method
 * leaves it. Lookup and format problems are added to wrapper.Result as errors instead of being
 * thrown.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Core.InputOutput.InputOutputRule;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.InputOutput
{
    public partial class InputOutputLib : IInOutDataService
    {
        #region 单据体基础资料赋值相关方法
        /// <summary>
        /// 多语言文字字段赋值
        /// </summary>
        /// <param name="field">字典项</param>
        /// <param name="wrapper">单据体结果封装类</param>
        private void SetMultiLangTextFieldValue(Kingdee.BOS.Context ctx, Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, InputBuildParameter parameter, ref int index)
        {
            // Starts with the current cell as the user's language text. Any later column for the
            // same field carrying that LCID overwrites it.
            LocaleValue value = new LocaleValue();
            string currentLocaleString = Convert.ToString(wrapper.CurrentRow.Row[index]).Trim();
            value[ctx.UserLocale.LCID] = currentLocaleString;
            int count = 0;
            // Walks the columns from the current one while their name prefix before '#' equals
            // field.Key. For example, with columns FName, FName#2052, FName#1033, FNumber, start
            // index 0 and user LCID 2052: FName has LCID 0 and is skipped, FName#2052 sets 2052,
            // FName#1033 sets 1033, and FNumber ends the loop with index 2. If the table runs out
            // instead, index ends equal to the column count.
            while (index < wrapper.CurrentRow.Row.Table.Columns.Count)
            {
                // Extra stop after more iterations than there are columns. Each pass already
                // either advances index or breaks.
                if (count > wrapper.CurrentRow.Row.Table.Columns.Count) break;
                count++;
                string key = wrapper.CurrentRow.Row.Table.Columns[index].ColumnName;
                string localeValue = Convert.ToString(wrapper.CurrentRow.Row[index]).Trim();
                //多语外理下一个index
                string[] keys = key.Split('#');
                string lKey = keys[0];
                if (!string.Equals(lKey, field.Key, StringComparison.OrdinalIgnoreCase))
                {
                    //处理不是本字段的索引返回值
                    index = index - 1;
                    break;
                }
                int LCID = 0;//当前语言标志   
                if (keys.Length > 1)
                {
                    // The part after '#' must be an integer. Otherwise Convert.ToInt32 throws
                    // FormatException, which is not caught here.
                    LCID = Convert.ToInt32(keys[1]);
                }
                // A column without a '#' suffix (LCID 0) was already used as the user-locale
                // value, so it only advances the cursor.
                if (LCID == 0)
                {
                    index = index + 1;
                    continue;
                }
                value[LCID] = localeValue;
                index = index + 1;
            };
            ((MultiLangTextField)field).DynamicProperty.SetValue(wrapper.EntityObjExtend.DataEntity, value); 
        }
        /// <summary>
        /// 基础资料赋值
        /// </summary>
        /// <param name="field">字典项</param>
        /// <param name="wrapper">单据体结果封装类</param>
        private void SetBaseDataFieldValue(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, ref int index)
        {
            // The cell at index holds the base data number. The cursor is then moved one column
            // on, to where a lot or text column may follow.
            string fieldValue = Convert.ToString(wrapper.CurrentRow.Row[index]);
            // 表名
            string tableName = InputOutputHelper.GetTableName(wrapper.Entry);
            //索引号
            string indexValue = Convert.ToString(wrapper.EntityObjExtend["Index"]);
            DynamicObject obj = wrapper.EntityObjExtend.DataEntity;

            index = index + 1;
            // A blank number skips the lookup, leaves the reference unchanged, and still goes on
            // to the lot/text handling below.
            if (!string.IsNullOrWhiteSpace(fieldValue))
            {
                BaseDataField baseDataField = field as BaseDataField;

                IOperationResult operationResult = wrapper.Result;
                // The use organization decides which number-to-ID map is chosen. The same number
                // can map to different objects in different organizations.
                long? useOrgId = IdAndNumberConvertLib.GetBaseDataUseOrgId(wrapper.Info, wrapper.CurrentRow, baseDataField, _orgMap, _mainOrgField, _mainOrgId, ref operationResult);

                NumberAndIDMap oldNumAndKeyMap = InputOutputHelper.GetIdAndNumMap(wrapper.Info, baseDataField, _numAndIDMapList, wrapper.CurrentRow, useOrgId);
                // No map means the field's data could not be prepared for this row. An error
                // naming the table, row index and field is recorded, and the method returns before
                // the lot/text column is read.
                if (oldNumAndKeyMap == null)
                {
                    string errMsg = MessageFormat.NoFindMathTableMsg(tableName, indexValue, field.Key);
                    InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料赋值", "002002030007834", SubSystemType.BOS, new object[] { }), wrapper.Result);
                    return;
                }

                // An unknown number or a null mapped object records an error and returns, leaving
                // the field untouched.
                if (!oldNumAndKeyMap.NumberAndKeyRelation.ContainsKey(fieldValue))
                {
                    string errMsgIDAndNum = MessageFormat.NoFindMathIdAndNumMsg(tableName, indexValue, field.Key, fieldValue);
                    InputOutputHelper.AddErrOperationResult(errMsgIDAndNum, ResManager.LoadKDString("基础资料赋值", "002002030007834", SubSystemType.BOS, new object[] { }), wrapper.Result);
                    return;
                }
                DynamicObject destObj = oldNumAndKeyMap.NumberAndKeyRelation[fieldValue];
                if (destObj == null)
                {
                    string errMsgIDAndNum = MessageFormat.NoFindMathIdAndNumMsg(tableName, indexValue, field.Key, fieldValue);
                    InputOutputHelper.AddErrOperationResult(errMsgIDAndNum, ResManager.LoadKDString("基础资料赋值", "002002030007834", SubSystemType.BOS, new object[] { }), wrapper.Result);
                    return;
                }
                // Both the reference ID and the object itself are assigned, so the ID and the
                // object property agree.
                baseDataField.RefIDDynamicProperty.SetValue(obj, destObj["Id"]);
                field.DynamicProperty.SetValue(obj, destObj);
            }
            // Reads the column just after the number (the cursor was already advanced) as the free
            // text of a lot or base data text field. A blank cell leaves the text unchanged, and
            // the cursor is not moved past this column here.
            if (field is Kingdee.BOS.Core.Metadata.FieldElement.LotField)
            {
                string lotTxt = Convert.ToString(wrapper.CurrentRow.Row[index]);
                if (!string.IsNullOrWhiteSpace(lotTxt))
                {
                    (field as Kingdee.BOS.Core.Metadata.FieldElement.LotField).TextDynamicProperty.SetValue(obj, lotTxt);
                }
            }
            else if (field is Kingdee.BOS.Core.Metadata.FieldElement.BaseDataTextField)
            {
                string baseDataTxt = Convert.ToString(wrapper.CurrentRow.Row[index]);
                if (!string.IsNullOrWhiteSpace(baseDataTxt))
                {
                    ((BaseDataTextField)field)
                        .TextDynamicProperty.SetValue(obj, baseDataTxt);
                }
            }
        }

        /// <summary>
        /// 基础资料赋值
        /// </summary>
        /// <param name="field">字典项</param>
        /// <param name="wrapper">单据体结果封装类</param>
        private void SetMulBaseDataFieldValue(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, ref int index)
        {
            // Works like the single base data setter, but a MulBaseDataField cell may hold several
            // numbers separated by commas.
            string fieldValue = Convert.ToString(wrapper.CurrentRow.Row[index]);
            // 表名
            string tableName = InputOutputHelper.GetTableName(wrapper.Entry);
            //索引号
            string indexValue = Convert.ToString(wrapper.EntityObjExtend["Index"]);
            DynamicObject obj = wrapper.EntityObjExtend.DataEntity;
            index = index + 1;
            
            if (!string.IsNullOrWhiteSpace(fieldValue))
            {
                string[] wdValueSplit = null;
                if (field is MulBaseDataField)
                {
                    // For example, "A,B" gives two numbers that are each looked up in the same
                    // map. The pieces are not trimmed.
                    wdValueSplit = fieldValue.Split(',');
                }
                else
                {
                    // Other field types treat the whole cell as one number.
                    wdValueSplit = new string[] { fieldValue };
                }
                
                BaseDataField baseDataField = field as BaseDataField;

                IOperationResult operationResult = wrapper.Result;
                long? useOrgId = IdAndNumberConvertLib.GetBaseDataUseOrgId(wrapper.Info, wrapper.CurrentRow, baseDataField, _orgMap, _mainOrgField, _mainOrgId, ref operationResult);

                NumberAndIDMap oldNumAndKeyMap = InputOutputHelper.GetIdAndNumMap(wrapper.Info, baseDataField, _numAndIDMapList, wrapper.CurrentRow, useOrgId);
                if (oldNumAndKeyMap == null)
                {
                    string errMsg = MessageFormat.NoFindMathTableMsg(tableName, indexValue, field.Key);
                    InputOutputHelper.AddErrOperationResult(errMsg, ResManager.LoadKDString("基础资料赋值", "002002030007834", SubSystemType.BOS, new object[] { }), wrapper.Result);
                    return;
                }
                // Results are collected first and assigned only after every number resolves. One
                // unknown number returns with nothing written to the field.
                string[] newstrArry = new string[wdValueSplit.Length];
                int newIndex = 0;
                foreach (string fValue in wdValueSplit)
                {
                    if (!oldNumAndKeyMap.NumberAndKeyRelation.ContainsKey(fValue))
                    {
                        string errMsgIDAndNum = MessageFormat.NoFindMathIdAndNumMsg(tableName, indexValue, field.Key, fValue);
                        InputOutputHelper.AddErrOperationResult(errMsgIDAndNum, ResManager.LoadKDString("基础资料赋值", "002002030007834", SubSystemType.BOS, new object[] { }), wrapper.Result);
                        return;
                    }
                    DynamicObject destObj = oldNumAndKeyMap.NumberAndKeyRelation[fValue];
                    if (destObj == null)
                    {
                        string errMsgIDAndNum = MessageFormat.NoFindMathIdAndNumMsg(tableName, indexValue, field.Key, fValue);
                        InputOutputHelper.AddErrOperationResult(errMsgIDAndNum, ResManager.LoadKDString("基础资料赋值", "002002030007834", SubSystemType.BOS, new object[] { }), wrapper.Result);
                        return;
                    }
                    // Stores the first property value of each resolved object as a string. The
                    // same string array is then assigned to both the reference ID property and the
                    // field property.
                    newstrArry[newIndex] = destObj[0].ToString();
                     newIndex++;
                }
                baseDataField.RefIDDynamicProperty.SetValue(obj, newstrArry);
                field.DynamicProperty.SetValue(obj, newstrArry);
            }
            if (field is Kingdee.BOS.Core.Metadata.FieldElement.LotField)
            {
                string lotTxt = Convert.ToString(wrapper.CurrentRow.Row[index]);
                if (!string.IsNullOrWhiteSpace(lotTxt))
                {
                    (field as Kingdee.BOS.Core.Metadata.FieldElement.LotField).TextDynamicProperty.SetValue(obj, lotTxt);
                }
            }
            else if (field is Kingdee.BOS.Core.Metadata.FieldElement.BaseDataTextField)
            {
                string baseDataTxt = Convert.ToString(wrapper.CurrentRow.Row[index]);
                if (!string.IsNullOrWhiteSpace(baseDataTxt))
                {
                    ((BaseDataTextField)field)
                        .TextDynamicProperty.SetValue(obj, baseDataTxt);
                }
            }
        }
        #endregion

        #region 赋值
        /// <summary>
        /// 转换为指定类型的值后再给动态属性赋值 
        /// </summary>
        /// <param name="field"></param>
        /// <param name="wrapper"></param>
        /// <param name="index"></param>
        private void ConvertValueAndSet(Kingdee.BOS.Core.Metadata.FieldElement.Field field, BuildResultWrapper wrapper, ref int index)
        {
            // The cursor is only read here, not advanced. The row's "Index" value is kept to
            // identify the row in error messages.
            string value = Convert.ToString(wrapper.CurrentRow.Row[index]);
            string tableName = InputOutputHelper.GetTableName(wrapper.Entry);
            object rowData = wrapper.EntityObjExtend["Index"];
            try
            {
                DynamicObject entityObj = wrapper.EntityObjExtend.DataEntity;
                // A blank cell leaves the property at its existing value.
                if (!string.IsNullOrWhiteSpace(value))
                {

                    // Properties that can hold a DateTime or DateTime? get the text passed through
                    // GetExcelDate and then Convert.ToDateTime. Every other property receives the
                    // raw string.
                    if (field.DynamicProperty.PropertyType.IsAssignableFrom(typeof(DateTime))
                        || field.DynamicProperty.PropertyType.IsAssignableFrom(typeof(DateTime?)))
                    {
                        field.DynamicProperty.SetValue(entityObj, Convert.ToDateTime(GetExcelDate(value)));
                    }
                    else
                    {
                        field.DynamicProperty.SetValue(entityObj, value);
                    }
                }
            }
            catch (System.FormatException)
            {
                string msg = MessageFormat.InvalidInputsMsg(tableName, rowData, field.Name.ToString(), value);
                InputOutputHelper.AddErrOperationResult(msg, ResManager.LoadKDString("字段赋值", "002002030007837", SubSystemType.BOS, new object[] {}), wrapper.Result);
            }
        }
        #endregion

        #region 初始化对象
        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="buildResult"></param>
        /// <param name="mainOrgField"></param>
        /// <param name="buildRole"></param>
        /// <param name="rowIndex">行号(方便提示错错误行)</param>
        /// <param name="entryIndex">行数据Index,可与rowIndex重复</param>
        /// <returns>
        /// 为NULL则更新主业务组织第一次引入的和引入的主业务组织不一致，否则返回正确的业务对象
        /// </returns>
        private DynamicObject GetAndCheckObj(BuildResultWrapper buildResult, OrgField mainOrgField, AbstractBuildRole buildRole, int rowIndex, object entryIndex)
        {
            // The build role supplies the object for this entry and row index, which may be one
            // already loaded from the database.
            DynamicObject entityObj = buildRole.GetDynamicObject(buildResult.Entry, entryIndex.ToString());

            // Head objects get the form ID written into the form-ID property, but only when the
            // form defines a form-ID field name.
            if (buildResult.Entry is Kingdee.BOS.Core.Metadata.EntityElement.HeadEntity)
            {
                string formIdFieldName = buildResult.Info.GetForm().FormIdFieldName;
                if (!string.IsNullOrWhiteSpace(formIdFieldName))
                {
                    buildResult.Info.GetForm().FormIdDynamicProperty.SetValue(entityObj, buildResult.Info.GetForm().Id);
                }
            }



            #region 主业务组织检查
            // The check runs only for a head object loaded from the database, when a main
            // organization field exists and the import table has a column for it.
            if (NeedCheckMainOrg(buildResult.Entry, mainOrgField, entityObj) && buildResult.CurrentRow.Row.Table.Columns.Contains(mainOrgField.Key))
            {
                string mainOrgValue = Convert.ToString(buildResult.CurrentRow.Row[mainOrgField.Key]);
                DynamicObject mainOrgObj = mainOrgField.DynamicProperty.GetValue(entityObj) as DynamicObject;
                // Compares the organization number already stored on the object with the imported
                // number, ignoring case.
                string bymainOrgValue = Convert.ToString(mainOrgObj[mainOrgField.NumberProperty.PropertyName]);

                // For example, stored "100" against imported "101" records an error quoting
                // rowIndex, marks the wrapper as failed, and returns null so the caller does not
                // overwrite the data.
                if (!StringUtils.EqualsIgnoreCase(bymainOrgValue, mainOrgValue))
                {
                    string errBymainOrgMsg = string.Format(ResManager.LoadKDString("覆盖引入的数据，第{0}行数据的主业务组织与数据库中的不一致！", "002002030007840", SubSystemType.BOS, new object[] { }), rowIndex);
                    InputOutputHelper.AddErrOperationResult(errBymainOrgMsg, mainOrgField.Name, buildResult.Result);
                    buildResult.SucussStatue = false;
                    entityObj = null;
                }
            }

            #endregion

            return entityObj;
        }
        #endregion

        #region 其他
        /// <summary>
        /// 是否要检查主业务组织
        /// </summary>
        /// <param name="Entity"></param>
        /// <param name="mainOrgField"></param>
        /// <param name="EntityObj"></param>
        /// <returns></returns>
        private bool NeedCheckMainOrg(Entity Entity, OrgField mainOrgField, DynamicObject EntityObj)
        {
            // All three conditions must hold: a main organization field exists, the object came
            // from the database, and the entity is the head.
            return mainOrgField != null && EntityObj.DataEntityState.FromDatabase && Entity.ElementType == MetaDataType.Head;
        }
        #endregion

        #region 新增校验

        /// <summary>
        /// 校验是否有权限新增
        /// </summary>
        /// <param name="businessInfo"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        private bool CanCreatObject(BusinessInfo businessInfo, DataRow row)
        {
            // A null allowed-organization list means no restriction, so creation is always
            // permitted.
            if (_allowDefineOrgList == null)
            {
                return true;
            }

            // When the form's element type is 400, the create-organization column decides.
            // Otherwise the main organization field does.
            if (businessInfo.GetForm().ElementType == 400)
            {
                string createOrgField = businessInfo.GetForm().CreateOrgFieldKey;
                if (!string.IsNullOrWhiteSpace(createOrgField) && row.Table.Columns.Contains(createOrgField))
                {
                    businessInfo.GetField(createOrgField);
                    string orgNumValue = Convert.ToString(row[createOrgField]);
                    // The organization number from the row is turned into an ID through _orgMap.
                    // Creation is allowed only if some allowed organization has an Id whose string
                    // form equals that ID.
                    long? org_id = IdAndNumberConvertLib.GetOrgId(_orgMap, orgNumValue);

                    // If the number does not resolve, org_id is null and converts to an empty
                    // string, so it matches only an entry whose Id also converts to empty.
                    return _allowDefineOrgList.Any(p => StringUtils.EqualsIgnoreCase(Convert.ToString(p["Id"]), Convert.ToString(org_id)));
                }
            }
            else
            {
                OrgField mainOrgField = businessInfo.MainOrgField;
                if (mainOrgField != null && row.Table.Columns.Contains(mainOrgField.Key))
                {
                    string orgNumValue = Convert.ToString(row[mainOrgField.Key]);
                    long? org_id = IdAndNumberConvertLib.GetOrgId(_orgMap, orgNumValue);
                    return _allowDefineOrgList.Any(p => StringUtils.EqualsIgnoreCase(Convert.ToString(p["Id"]), Convert.ToString(org_id)));
                }
            }
            // Reaching here means no deciding organization column was in the row, so creation is
            // allowed.
            return true;
        }
        #endregion
        #region 交换维度找满足条件的数据对象

        /// <summary>
        /// 交换维相关的字典项
        /// </summary>
        /// <param name="dicFlexMap">字典项的组织多维度与基础资料多维度的对于关系(字典项.Key+标识0(字段为基础资料)1(字段为组织信息),对应的值[</param>
        /// <param name="objList">包含交换纬度的所有DynamicObject</param>
        /// <returns></returns>
        private bool CheckFlexDimension(Dictionary<Kingdee.BOS.Core.Metadata.FieldElement.Field, string> dicFlexMap, List<DynamicObject> objList)
        {
            // Every object's data field name must match, ignoring case, the key of some field in
            // dicFlexMap. The first miss stops the loop and returns false. An empty list returns
            // true.
            bool isFindDataObj = true;
            foreach (var obj in objList)
            {
                string key = Convert.ToString(obj["fdatafieldname"]);
                isFindDataObj = dicFlexMap.Keys.Any(p => StringUtils.EqualsIgnoreCase(p.Key, key));
                if (!isFindDataObj)
                {
                    break;
                }
            }
            return isFindDataObj;
        }

        /// <summary>
        /// 按照交换维度来找数据对象，如果组织包括子组织则对应匹配数据也找一下子组织
        /// </summary>
        /// <param name="flexDataObject">维度数据来源对象集合</param>
        /// <param name="dicFlexMap">单据体行数据字点项和对应的校验条件数据的关系
        /// 字典项.Key+标识0(字段为基础资料)1(字段为组织信息),如果是基础资料为子组织则取主组织的子集对应的数据
        /// </param>
        /// <returns></returns>
        private DynamicObject MathFlexObject(DynamicObject[] flexDataObject, Dictionary<Kingdee.BOS.Core.Metadata.FieldElement.Field, string> dicFlexMap)
        {
            // Returns the first candidate whose value for every field in dicFlexMap equals the
            // expected string, ignoring case. It returns null when none match, and the first
            // candidate when the map is empty.
            return flexDataObject.Where(p =>
            {
                foreach (var dic in dicFlexMap.Keys)
                {
                    string v;
                    // Base data fields are compared by the referenced object's number, not its ID.
                    // A missing reference counts as an empty string.
                    if (dic is BaseDataField)
                    {
                        BaseDataField f = dic as BaseDataField;
                        DynamicObject obj = p[f.PropertyName] as DynamicObject;
                        if (obj == null)
                        {
                            v = "";
                        }
                        else
                        {
                            v = Convert.ToString(obj[f.NumberProperty.PropertyName].ToString());
                        }
                    }
                    else
                    {
                        // Other fields are compared by the string form of the property value
                        // itself.
                        v = Convert.ToString(p[dic.PropertyName]);
                    }

                    string vCompare = dicFlexMap[dic];
                    if (!StringUtils.EqualsIgnoreCase(v, vCompare))
                    {
                        return false;
                    }
                }
                return true;
            }).FirstOrDefault();
        }
        #endregion
        #region 公共属性赋值

        /// <summary>
        /// 对公共线索相关属性进行赋值
        /// 包括修改人、修改时间
        /// </summary>
        /// <param name="businessInfo">业务对象信息</param>
        /// <param name="obj">当前动态DynamicObject对象实例</param>
        /// <param name="ctx">当前登录引入的上下文对象</param>
        private void InitModifyerInfo(BusinessInfo businessInfo, DynamicObject obj, Context ctx)
        {
            DynamicObjectCollection items;
            // Every ModifyerField receives the current user ID, on the head object or on each row
            // of its entry.
            IEnumerable<ModifyerField> list = businessInfo.GetFieldList().Where(p => p is ModifyerField).Select(p => p as ModifyerField);
            foreach (var field in list)
            {

                if (field.Entity is HeadEntity)
                {
                    ((BaseDataField)field).RefIDDynamicProperty.SetValue(obj, ctx.UserId);

                }
                else
                {
                    //动态属性赋值
                    DynamicProperty DPro;
                    // Entry fields are reached only through a collection that is a direct property
                    // of obj. An entry name not found on obj's type is skipped silently.
                    obj.DynamicObjectType.Properties.TryGetValue(field.Entity.EntryName, out DPro);
                    if (DPro != null)
                    {
                        items = obj[field.Entity.EntryName] as DynamicObjectCollection;

                        for (int i = 0; i < items.Count; i++)
                        {

                            ((BaseDataField)field).RefIDDynamicProperty.SetValue(items[i], ctx.UserId);

                        }
                    }
                }

            }
            IEnumerable<ModifyDateField> dateFields = businessInfo.GetFieldList().Where(p => (p is ModifyDateField)).Select(p => (ModifyDateField)p);
            // The system time is fetched once, so every modify-date field on the head and on all
            // entry rows gets the same timestamp.
            ITimeService service = new TimeService();
            DateTime dt = service.GetSystemDateTime(ctx);
            foreach (var field in dateFields)
            {
                if (field.Entity is HeadEntity)
                {
                    field.DynamicProperty.SetValue(obj, dt);
                }
                else
                {
                    //动态属性赋值
                    DynamicProperty DPro;
                    // Uses the same entry lookup as for the modifier fields. Entries not present
                    // on obj are left unchanged.
                    obj.DynamicObjectType.Properties.TryGetValue(field.Entity.EntryName, out DPro);
                    if (DPro != null)
                    {
                        items = obj[field.Entity.EntryName] as DynamicObjectCollection;

                        for (int i = 0; i < items.Count; i++)
                        {

                            field.DynamicProperty.SetValue(items[i], dt);

                        }
                    }
                }

            }
        }

        #endregion
    }
}
