/*
 * Implements the operation service: running a form operation's enabled validations, building the
 * text of result messages, filling bill numbers, checking sequences, and keeping the nested-set
 * tree table of tree-shaped bills up to date. The id-based Validate first uses
 * GetValidateSubBusinessInfo to collect the field keys that the operation's enabled validations
 * reference. It then loads only those fields, and hands the entities to TryValidate, which records
 * errors on a ValidateContext that callers read with Error(). The tree methods keep FLeft/FRight
 * intervals in a table named after the first entry's table plus "_TVRelation", and run their
 * statements as one ExecuteBatch. The function library used by validation and by field discovery
 * is built once and cached in a static field shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 业务服务
    /// </summary>
    public class OperationService : IOperationService
    {
        public IOperationResult Validate(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, String operationNumber, Enum_TimingPoint timingPoint = Enum_TimingPoint.InOperation, OperateOption option = null)
        {
            // Runs the operation's validations on entities already in memory; IsSuccess is set to
            // false only when the context reports at least one error.
            OperationResult operationResult = new OperationResult();
            ValidateContext validateContext = this.TryValidate(ctx, info, dataEntities.ToList(), operationNumber, timingPoint, option);
            operationResult.ValidationErrors = validateContext.Error();
            if (validateContext.HaveError())
            {
                operationResult.IsSuccess = false;
            }
            return operationResult;
        }

        internal IOperationResult ValidateWithPlugin(Context ctx,
            BusinessInfo info,
            DynamicObject[] dataEntities,
            ServicePlugInProxy eventsProxy,
            String operationNumber,
            Enum_TimingPoint timingPoint = Enum_TimingPoint.InOperation,
            OperateOption option = null)
        {
            OperationResult operationResult = new OperationResult();
            // The built-in validations run first, and the plug-in events below receive the same
            // ValidateContext, so errors are read only after both events have fired; unlike the
            // public Validate overloads, IsSuccess is not touched here.
            ValidateContext validateContext = this.TryValidate(ctx, info, dataEntities, operationNumber, timingPoint, option);

            if (eventsProxy != null)
            {
                BeforeVerifyEventArgs beforeVerifyArg = new BeforeVerifyEventArgs(dataEntities, validateContext);
                // BeforeVerify is fired before Verify, and both events get the same
                // ValidateContext.
                eventsProxy.FireBeforeVerify(beforeVerifyArg);
                VerifyEventArgs verifyArg = new VerifyEventArgs(validateContext);
                eventsProxy.FireVerify(verifyArg);
            }            

            operationResult.ValidationErrors = validateContext.Error();            

            return operationResult;
        }

        public IOperationResult Validate(Context ctx, BusinessInfo info, object[] Ids, String operationNumber, Enum_TimingPoint timingPoint = Enum_TimingPoint.InOperation, OperateOption option = null)
        {
            // Validates by primary key: the entities are loaded with only the fields the
            // validations need, and the same trimmed BusinessInfo is passed to TryValidate so
            // metadata and data agree.
            OperationResult operationResult = new OperationResult();
            BusinessInfo fieldsInfo = GetValidateSubBusinessInfo(ctx, info, operationNumber);
            DynamicObjectType dynamicObjectType = fieldsInfo.GetDynamicObjectType();
            // The entity type comes from the trimmed sub-info, so fields not named by a
            // validation, by its display target or by the number/name keys are not loaded.
            BusinessDataReader businessDataReader = new BusinessDataReader(ctx);
            //获取数据实体
            DynamicObject[] dataEntities = businessDataReader.Load(Ids, dynamicObjectType, true);

            ValidateContext validateContext = this.TryValidate(ctx, fieldsInfo, dataEntities, operationNumber, timingPoint, option);
            operationResult.ValidationErrors = validateContext.Error();
            if (validateContext.HaveError())
            {
                operationResult.IsSuccess = false;
            }
            return operationResult;
        }

 
        private BusinessInfo GetValidateSubBusinessInfo(Context ctx, BusinessInfo info, String operationNumber)
        {
            List<string> lstFieldKeys = new List<string>();
            //先取到操作
            FormOperation operate = info.GetForm().FormOperations.FirstOrDefault(o => StringUtils.EqualsIgnoreCase(o.Operation, operationNumber));

            // operationNumber must match one of the form's operations, ignoring case, because
            // operate.Validations is read below without a null check.
            var form = info.GetForm();
            //把单据编号的字段加进去
            if (form.ElementType == 400)
            {
                if (!string.IsNullOrWhiteSpace(form.NumberFieldKey))
                {
                    lstFieldKeys.Add(form.NumberFieldKey);
                }
                if (!string.IsNullOrWhiteSpace(form.NameFieldKey))
                {
                    lstFieldKeys.Add(form.NameFieldKey);
                }
            }
            else
            {
                Field pkField = info.GetBillNoField();
                if (pkField != null)
                {
                    lstFieldKeys.Add(pkField.Key);
                }
            }
           

            //有启用的校验
            List<AbstractValidation> lstUsedValidations = operate.Validations.Where(o => o.IsUsed).ToList();
            // Each enabled validation adds the fields from its precondition, from message keywords
            // (condition validations only), from its expression and from its display target, so
            // the loaded data can satisfy all of them.
            foreach (AbstractValidation validate in lstUsedValidations)
            {
                this.GetReferenceFields(ctx, info, validate.PreCondition, ref lstFieldKeys);

                if(validate is ConditionValidation)
                {
                    ConditionValidation conditionValidation = (ConditionValidation)validate;
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(conditionValidation.ErrorMessage))
                    {
                        // Keywords embedded in the error message text are added without regard to
                        // case, so the message can show field values when it is rendered.
                        List<string> alertKeyWords = RegexUtil.GetAlertMsgKeyword(conditionValidation.ErrorMessage);
                        foreach (String keyWord in alertKeyWords)
                        {
                            if (!lstFieldKeys.Contains(keyWord, StringComparer.OrdinalIgnoreCase))
                            {
                                lstFieldKeys.Add(keyWord);
                            }
                        }
                    }
                    
                }

                
                // The expression parser is chosen by validation type: multi-row sum and string
                // format validations have their own formats; any other expression with ':' or ';'
                // after its first character goes to the PK parser, and everything else is parsed
                // as a calculation expression.
                if (validate is MulRowSumValidation)
                {
                    this.GetReferenceFieldsByMulRowSumValidation(validate.Express, info, ref lstFieldKeys);
                }
                else if (validate is StringFormatValidation)
                {
                    GetReferenceFieldsByStringFormatValidation(validate.Express, ref lstFieldKeys);
                }
                else if (this.UseSpecialReferenceFields(validate, validate.Express))
                {
                    this.GetReferenceFieldsPKValidation(ctx, info, validate.Express, ref lstFieldKeys);
                }
                else
                {
                    this.GetReferenceFields(ctx, info, validate.Express, ref lstFieldKeys);
                }                

                if (validate.DisplayToFieldKey != null)
                {
                    // The display target is added only when it names a real field of info and is
                    // not already in the list; this check is case-sensitive.
                    var displayKey = validate.DisplayToFieldKey.ToString();
                    if (!ObjectUtils.IsNullOrEmpty(displayKey))
                    {
                        var fd = info.GetField(displayKey);
                        if (fd != null && !lstFieldKeys.Contains(displayKey))
                        {
                            lstFieldKeys.Add(displayKey);
                        }
                    }
                }
            }

            // Only the collected keys go into the sub-info; keys that appear more than once in the
            // list are passed through as they are.
            BusinessInfo fieldsInfo = info.GetSubBusinessInfo(lstFieldKeys);
            return fieldsInfo;
        }

         private bool UseSpecialReferenceFields(AbstractValidation validate, string expression)
        {
            // Returns true only for a non-blank expression that has ':' or ';' after its first
            // character and whose validation is not a ConditionValidation; for example "[A:FName]"
            // gives true, while ":X" gives false because IndexOf returns 0.
            bool result = false;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(expression))
            {
                if (expression.IndexOf(":") >0 || expression.IndexOf(";")>0)
                {
                    if (validate is ConditionValidation)
                    {
                        return false;
                    }
                    result = true;
                }
                
            }
            return result;
        }

        /// <summary>
        /// 查询多行合计校验所引用的字段
        /// </summary>
        /// <param name="express"></param>
        /// <param name="info"></param>
        /// <param name="lstFieldKeys"></param>
        private void GetReferenceFieldsByMulRowSumValidation(String express, BusinessInfo info, ref List<string> lstFieldKeys)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(express))
            {
                // The expression is a comma-separated list of name=value pairs, and the value is
                // the field key; "A=FQty,B=FAmount" adds FQty and FAmount when both are fields of
                // info and are not listed yet.
                var arrExpress = express.Split(',');
                var lstAllFields = info.GetFieldList().Select(p => p.Key).ToList();
                string[] arrKeys; string fieldKey;
                foreach (string pair in arrExpress)
                {
                    arrKeys = pair.Split('=');
                    // Pairs without exactly one '=' are skipped, and so are values that are not
                    // field keys of info; these comparisons are case-sensitive.
                    if (arrKeys != null && arrKeys.Count() == 2)
                    {
                        fieldKey = arrKeys[1];
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldKey) && lstAllFields.Contains(fieldKey) && !lstFieldKeys.Contains(fieldKey))
                        {
                            lstFieldKeys.Add(fieldKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询字符串格式校验引用的字段
        /// </summary>
        /// <param name="express"></param>
        /// <param name="lstFieldKeys"></param>
        private void GetReferenceFieldsByStringFormatValidation(String express, ref List<string> lstFieldKeys)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(express))
            {
                return;
            }
            // A JSON object that carries both "Expression" and "RegexPattern" is deserialized, and
            // its Expression is parsed; any other text is parsed directly as the expression.
            WrappedObject wrapped = null;
            string[] arrExpress = new string[] { };
            if (express.StartsWith("{", StringComparison.InvariantCultureIgnoreCase) && express.EndsWith("}", StringComparison.InvariantCultureIgnoreCase)
                && express.Contains("Expression") && express.Contains("RegexPattern"))
            {
                wrapped = KDObjectConverter.DeserializeObject<WrappedObject>(express);
            }
            if (wrapped != null && !string.IsNullOrWhiteSpace(wrapped.Expression))
            {
                arrExpress = wrapped.Expression.Split(new char[] { ';' });
            }
            else
            {
                arrExpress = express.Split(new char[] { ';' });
            }
                                      
            if (arrExpress.Length == 0)
            {
                return;
            }
            // Each ';'-separated item contributes the text after its first ':';
            // "A:FNumber;B:FName" adds FNumber and FName. Items without ':' add nothing, and no
            // duplicate check is made here.
            foreach (var item in arrExpress)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item))
                {
                    string[] arrFields = item.Split(new char[] { ':' });
                    if (arrFields.Length > 1)
                    {
                        lstFieldKeys.Add(arrFields[1]);
                    }                    
                }
            }            
        }

        /// <summary>
        /// 检查重复的BOS格式的特殊表达式：
        ///     [FName;FNumber;FSpecs|1=FDepartmentID]  用于部门的唯一性校验等规则
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="express"></param>
        /// <param name="fieldKeys"></param>
        public void GetReferenceFieldsPKValidation(Context ctx, BusinessInfo info, string express, ref List<string> fieldKeys)
        {
            // Only the part before the first '|' is read; the square brackets are trimmed off and
            // the rest is split on ';'. "[A:FName;B:FNumber|1=FDepartmentID]" adds FName and
            // FNumber, and the part after '|' is ignored.
            var tempArray = express.Split(new char[] { '|' });
            string fileds = tempArray[0].Trim(new char[] { '[', ']' });
            string[] arrFields = fileds.Split(new char[] { ';' });

            List<string> fieldList = new List<string>();
            foreach (String p in arrFields)
            {
                if (!string.IsNullOrWhiteSpace(p))
                {
                    // A segment counts only when its first ':' comes after the first character;
                    // plain keys such as "FName" in the documented form add nothing, and the key
                    // taken is the text between the first and second ':'.
                    if (p.IndexOf(':') > 0)
                    {
                        if (!fieldKeys.Contains(p.Split(new char[] { ':' })[1]))
                        {
                            fieldKeys.Add(p.Split(new char[] { ':' })[1]);
                        }
                    }
                }
            }
        }

        public void GetReferenceFields(Context ctx, BusinessInfo info, string express, ref List<string> fieldKeys)
        {
            // A null list is replaced with a new one, and because the parameter is passed by ref
            // the caller sees the new list.
            if (fieldKeys == null)
            {
                fieldKeys = new List<string>();
            }

            if (!string.IsNullOrWhiteSpace(express))
            {
                // The variables are taken from the parsed expression, and those already listed
                // (compared without regard to case) are skipped.
                string[] arrFields = CalcExprParser.GetExprVariables(express);

          
                List<string> fieldList = fieldKeys.Select(p => p.ToUpperInvariant()).ToList();

                //获取方法中去掉已存在的
                var newVariables = arrFields.Where(p => !fieldList.Contains(p.ToUpperInvariant())).ToArray();

                // Each new variable is first looked up as a function named "BOS_" plus the
                // variable; when the library knows that function, it supplies the properties it
                // needs through funcFields.
                if (newVariables != null && newVariables.Count() > 0)
                {

  
                    List<string> funcFields = null;

                    foreach (string variable in newVariables)
                    {
                        String funcName = String.Format("BOS_{0}", variable);
                        FunctionManage functionLib = GetFunctionLib(ctx);
                        // funcFields is passed by ref and shared across iterations, so each
                        // successful lookup replaces the list filled by the previous variable.
                        if (functionLib.TryGetFuncPreparePropertys(funcName, ref funcFields,
                                new FuncParameter { businessInfo = info }))
                        {
                            if (funcFields != null)
                            {
                                foreach (string field in funcFields)
                                {
                                    if (!fieldKeys.Contains(field))
                                    {
                                        // The duplicate check uses the raw property name, but the
                                        // value that GetString(1, ".") returns for it is what gets
                                        // added.
                                        fieldKeys.Add(field.GetString(1,"."));
                                    }
                                }
                            }
                        }
                        else if (express.IndexOf("lambda ", StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            String[] arrFuncParams = variable.Split(new string[] { @"." }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in arrFuncParams)
                            {
                                if (!fieldKeys.Contains(item))
                                {
                                    fieldKeys.Add(item);
                                }
                            }
                        }
                        else
                        {
                            // Neither a function nor a lambda: the variable's GetString(1, ".")
                            // value is added with no duplicate check.
                            fieldKeys.Add(variable.GetString(1, "."));
                        }
                    }
                }
            }
        }
     

        public ValidateContext TryValidate(Context ctx, BusinessInfo info, IEnumerable<DynamicObject> dataEntities, String operationNumber, Enum_TimingPoint timingPoint = Enum_TimingPoint.InOperation, OperateOption option = null)
        {
            
            // The ignore-warning flag from option goes into the context, together with the timing
            // point, the metadata and the shared function library.
            FunctionManage functionLib = GetFunctionLib(ctx);
            List<ValidationErrorInfo> errors;
            ValidateContext validateContext = new ValidateContext(timingPoint, info, functionLib, operationNumber, option.GetIgnoreWarning());
            ValidationService validationService = new ValidationService(ctx);
            // The out error list is discarded; callers read errors through validateContext.Error()
            // and HaveError() instead.
            validationService.TryValidate(dataEntities, validateContext, out errors);
            return validateContext;
        }

        protected static IEnumerable<Tuple<DynamicProperty, RelatedFlexGroupAttribute>> GetFlexProperties(DynamicObjectType dt)
        {
            // Collects the simple properties of dt, found with the true flag of
            // GetSimpleProperties, that carry RelatedFlexGroupAttribute, each paired with its
            // first such attribute; inherited attributes are not checked.
            List<Tuple<DynamicProperty, RelatedFlexGroupAttribute>> lstFlexProperties = new List<Tuple<DynamicProperty, RelatedFlexGroupAttribute>>();
            foreach (ISimpleProperty sp in OrmUtils.GetSimpleProperties(dt.Properties, true))
            {
                object[] objAttr = ((ICustomAttributeProvider)sp).GetCustomAttributes(typeof(RelatedFlexGroupAttribute), false);
                if (objAttr != null && objAttr.Length > 0)
                {
                    RelatedFlexGroupAttribute fg = (RelatedFlexGroupAttribute)objAttr[0];
                    lstFlexProperties.Add(Tuple.Create((DynamicProperty)sp, fg));
                }
            }
            return lstFlexProperties;
        }

        /// <summary>
        /// 获取信息提示
        /// </summary>
        public string GetMessage(bool isBatch, BusinessInfo info, DynamicObject data, FormOperation operation, List<Object> paras, string name, int entryRow)
        {
            // The operation name from GetOperationName goes first, and name is appended after it.
            string newName = GetOperationName(operation, paras) + name;

            Field billNoField = info.GetBillNoField();
            string prefix = "";
            if (billNoField != null)
            {
                object billNo = data[billNoField.PropertyName];
                // A prefix naming the bill-number field, its value and the form name is added only
                // for single-bill messages; batch messages and blank bill numbers get no prefix.
                if ((billNo != null) && (billNo.ToString().Length > 0) && (!String.IsNullOrWhiteSpace(billNo.ToString())))
                {
                    if (!isBatch)
                    {
                        prefix = string.Format(ResManager.LoadKDString("{0}为“{1}”的{2}，", "002002030007981", SubSystemType.BOS), billNoField.Name, billNo.ToString(), info.GetForm().Name);
                    }                    
                }
            }

            // entryRow -1 marks a message about the bill header; any other value is put into the
            // message as the entry row number, so entryRow 3 gives prefix, row 3 text, then
            // newName, and the result is trimmed.
            if (entryRow == -1)
            {
                return string.Format(ResManager.LoadKDString("{0}{1}", "002002030002095", SubSystemType.BOS), prefix, newName).Trim();
            }
            else
            {
                return string.Format(ResManager.LoadKDString("{0}第{1}行分录，{2}", "002002030002320", SubSystemType.BOS), prefix, entryRow, newName).Trim();
            }
        }

        public string GetOperationName(FormOperation operation,List<Object> paras)
        {
                string newName = "";
                if (paras != null)
                {       
                    // When paras is given, its first element picks the name: "0" is reject, "1" is
                    // audit and "2" is un-audit; any other value leaves the name empty. paras must
                    // then have at least one element.
                    string reservedPosition0 = paras[0].ToString();
                    if (reservedPosition0 == "0")
                    {
                        newName = ResManager.LoadKDString("驳回", "002002030002101", SubSystemType.BOS);
                    }
                    else if (reservedPosition0 == "1")
                    {
                        newName = ResManager.LoadKDString("审核", "002002030002104", SubSystemType.BOS);
                    }
                    else if (reservedPosition0 == "2")
                    {
                        newName = ResManager.LoadKDString("反审核", "002002030002107", SubSystemType.BOS);
                    }
                }
                else
                {
                    // Without paras, the operation's own OperationName is cast to string.
                    newName = (string)operation.OperationName;
                }
            return newName;
        }

        /// <summary>
        /// 获取当前返回的数据对象
        /// </summary>
        /// <param name="Ids"></param>
        /// <param name="errInfo"></param>
        /// <param name="pkEntryIds"></param>
        public object[] GetCurrentIds(object[] Ids, List<ValidationErrorInfo> errInfo, List<KeyValuePair<Object, Object>> pkEntryIds)
        {
            List<String> errIds = new List<string>(); //校验失败的ID
            List<String> SelectedRowIds = new List<string>(); //所有操作行ID
            List<String> pkIds = new List<string>();//校验失败的主键
            Object[] selectedRows = null;
            // With no errors, the input array itself is returned; otherwise a new array of the ids
            // as strings is built, compared by their string form.
            if (errInfo.Count() > 0)
            {
                errIds = errInfo.Select(p => p.BillPKID).ToList();

                SelectedRowIds = Ids.Select(p => p.ToString()).ToList();
                if (pkEntryIds == null)
                {
                    // Without entry mapping, an id is dropped when it equals the BillPKID of any
                    // error.
                    selectedRows = SelectedRowIds.ToList().Where((p => !errIds.Contains(p))).ToArray();
                }
                else //单据体不校验的情况需要特殊处理
                {

                    // pkEntryIds pairs each selected key with a value, and errors are matched
                    // against the value; the keys of matching pairs are dropped. For example, with
                    // Ids [1,2], pairs (1,10) and (2,20) and an error on "20", the result is
                    // ["1"].
                    var pkIdsError = pkEntryIds.Where(Id => errIds.Contains(Id.Value.ToString()));
                    pkIds = pkIdsError.Select(Id => Id.Key.ToString()).Distinct().ToList();
                    selectedRows = SelectedRowIds.Where(p => !pkIds.Contains(p)).ToArray();
                }
            }
            else
            {
                selectedRows = Ids;
            }
            return selectedRows;
        }

        /// <summary>
        /// 创建服务插件
        /// </summary>
        public static ServicePlugInProxy CreateServicePlugins(Context ctx, BusinessInfo info, DynamicObject[] dataEntities)
        {
            // The proxy is built from this list, and each plug-in in it gets the context, the
            // metadata and the entities before wrapping.
            List<AbstractBillServicePlugIn> servicePlugInList = new List<AbstractBillServicePlugIn>();

            foreach (AbstractBillServicePlugIn plugin in servicePlugInList)
            {
                plugin.SetContext(ctx, info, typeof(DynamicFormModelProxy));
                plugin.DynamicObjects = dataEntities;
            }

            //设置插件
            ServicePlugInProxy servicePlugInProxy = new ServicePlugInProxy(servicePlugInList);
            return servicePlugInProxy;
        }

        protected void UpdateBillNoWhenSave(Context ctx, BusinessInfo info, DynamicObject[] dataEntities)
        {
            // Returns without change for null or empty input, or when the form has no bill-number
            // field.
            if (dataEntities == null) { return; }
            if (dataEntities.Length == 0) { return; }

            String pkPropertyName = null;
            Field pkField = info.GetBillNoField();

            if (pkField == null) { return; }
            pkPropertyName = pkField.PropertyName;

            Dictionary<String, Object> optionsEx = new Dictionary<string, object>();
            // These two options are passed to GetBillNo, which reads them for code and
            // serial-number write-back.
            optionsEx.Add("CodeTime", 1); //控制编码回写
            optionsEx.Add("UpdateMaxNum", 1); //控制流水号回写

            BusinessDataService bizService = new BusinessDataService();
            List<BillNoInfo> lstBillNoInfos = bizService.GetBillNo(ctx, info, dataEntities, optionsEx, "");
            // The generated numbers are matched to the entities by position, so they are applied
            // only when the counts are equal; otherwise nothing is written.
            if (lstBillNoInfos != null && lstBillNoInfos.Count == dataEntities.Length)
            {
                for (int i = 0; i < dataEntities.Length; i++)
                {
                    // Only a non-empty generated number overwrites the entity's value; an empty
                    // one leaves the current value in place.
                    if (!string.IsNullOrEmpty(lstBillNoInfos[i].BillNo)) //判断为空才覆盖
                    {
                        dataEntities[i][pkPropertyName] = lstBillNoInfos[i].BillNo;
                    }                                                              
                }
            }
        }
        protected void VerifyAndCreateSequenceByAllTable(BusinessInfo info,SequenceReader seqReader)
        {
            // Entries with an empty table name are skipped; for the rest, a sequence is checked or
            // created only for int or long primary keys, and the flag passed is true for int and
            // false for long.
            foreach (Entity entry in info.Entrys)
            {
                if (!string.IsNullOrEmpty(entry.TableName))//动态表为空字符
                {
                    //Int32,Int64类型
                    if (entry.PkFieldType == typeof(int) || entry.PkFieldType == typeof(long))
                    {
                        seqReader.VerifyAndCreateSequence(entry.TableName, (entry.PkFieldType == typeof(int) ? true : false));
                    }
                }
            }
        }
        /// <summary>
        /// 插入树型关系表处理逻辑，适用于树型单据无父单据标识的情形(增加单据)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="dataEntities"></param>
        protected void InsertTVRelationTable(Context ctx, BusinessInfo info, DynamicObject[] dataEntities)
        {
            // Only the first entity is inserted into the tree table; the form must have a field
            // keyed "FParentID", and the tree table is named after the first entry's table.
            if (dataEntities.Length < 1)
            {
                return;
            }
            //主键字段名
            string billPK = info.GetForm().PkFieldName;
            //数据唯一主键
            DynamicProperty pkProperty = dataEntities[0].DynamicObjectType.PrimaryKey;
            string newID = pkProperty.GetValue(dataEntities[0]).ToString();

            string strTVRelation = info.Entrys[0].TableName + "_TVRelation";
            //查询语句
            string strSql = "";
            long maxRight = 1;
            string parkey = info.GetField("FParentID").PropertyName;
            string ppk = "";

            // The parent is read as a DynamicObject, and its "Id" becomes the parent key; a null
            // parent leaves ppk empty.
            if (dataEntities[0][parkey] != null)
            {
                ppk = ((DynamicObject)dataEntities[0][parkey])["Id"].ToString();
            }
          
            // With a real parent (not blank and not "0") the new node goes just before the
            // parent's FRight; otherwise it becomes a new root after the current largest FRight.
            if (ppk.Trim() != "" && ppk.Trim() != "0")
            {
                strSql = string.Format("select FRight From {0} where {1} = '{2}'", strTVRelation, billPK, EscapeSqlValue(ppk));
            }
            else
            {
                strSql = string.Format("select isnull( Max(FRight),0) + 1 as FRight From {0} ", strTVRelation);
            }
            // If the query returns no row, maxRight keeps its default of 1; if the value does not
            // parse, TryParse sets it to 0.
            DataSet ds = DBUtils.ExecuteDataSet(ctx, strSql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                long.TryParse(dt.Rows[0][0].ToString(), out maxRight);
            }

            List<SqlObject> sqlList = new List<SqlObject>();

            //把根节点及序号大于前端的序号全部加2  
            strSql = string.Format("update {0} set FRight=FRight+2 where FRight>={1}", strTVRelation, maxRight);
            // Every FRight and FLeft at or above maxRight moves up by 2 to open a gap; for
            // example, a parent at 1..4 with a child at 2..3 becomes 1..6, and the new node is
            // inserted at 4..5.
            SqlObject so = new SqlObject(strSql, new List<SqlParam>());
            sqlList.Add(so);

            strSql = string.Format("update {0} set FLeft=FLeft+2 where FLeft>={1}", strTVRelation, maxRight);
            so = new SqlObject(strSql, new List<SqlParam>());
            sqlList.Add(so);

            //最后插入一条记录
            strSql = string.Format(@"Insert Into {0}({1},FLeft,FRight) Values('{2}',{3},{4})", strTVRelation
                , billPK, EscapeSqlValue(newID), maxRight, maxRight + 1);
            // The insert is queued after both updates so the new row is not shifted by them; all
            // three statements go to the database in one batch.
            so = new SqlObject(strSql, new List<SqlParam>());
            sqlList.Add(so);
            Kingdee.BOS.App.Data.DBUtils.ExecuteBatch(ctx, sqlList);
        }

        /// <summary>
        /// 处理单据上下级调整
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="info"></param>
        /// <param name="dataEntities"></param>
        protected void MoveTVRelation(Context ctx, BusinessInfo info, DynamicObject[] dataEntities)
        {
            // Only the first entity is handled, and only when its FParentID property is marked
            // dirty; otherwise the tree is left as it is.
            if (dataEntities.Length < 1)
            {
                return;
            }

            string parentkey = info.GetField("FParentID").PropertyName;

            var dirtyFields = ((DataEntityBase)dataEntities[0]).DataEntityState.GetDirtyProperties();

            //上级项目有改变
            var pEntity = dirtyFields.FirstOrDefault(p => p.Name.Equals(parentkey, StringComparison.OrdinalIgnoreCase));
            
            if (pEntity == null)
            {
                return;
            }

            string billPK = info.GetForm().PkFieldName;

            DynamicProperty pkProperty = dataEntities[0].DynamicObjectType.PrimaryKey;
            string thisID = pkProperty.GetValue(dataEntities[0]).ToString();

            string strTVRelation = info.Entrys[0].TableName + "_TVRelation";

            string strSql = "";

            DataTable dtRelationDt = null;

            String newParentId = "";

            String oldParentId = "";

            // The stored parent is read from the main table's FPARENTID column by primary key; it
            // is used only when exactly one row is found, otherwise oldParentId stays empty.
            strSql = String.Format("SELECT FPARENTID FROM {1} WHERE {2}='{3}'", parentkey, info.Entrys[0].TableName, billPK, EscapeSqlValue(thisID));

            dtRelationDt = DBUtils.ExecuteDataSet(ctx, strSql).Tables[0];
            if (dtRelationDt != null && dtRelationDt.Rows.Count==1)
            {
                oldParentId = dtRelationDt.Rows[0][0].ToString();
            }

            if (dataEntities[0][parentkey] != null)
            {
                newParentId = ((DynamicObject)dataEntities[0][parentkey])["Id"].ToString();

            }
          
            // The new and old parent ids are compared as strings; when they are equal there is
            // nothing to move.
            if (newParentId.Equals(oldParentId))
            {
                return;
            }
            long fleft = 0;
            long fright = 0;

            long ppkfleft = 0;
            long ppkfright = 0;

            long edfright = 0;
            long edfleft = 0;

            // The nested-set rows of the old parent, the new parent and the moved node are read in
            // one query and then picked apart in memory with DataTable.Select.
            strSql = string.Format("select {0}, FLEFT, FRIGHT From {1} where {0} IN ('{2}','{3}', '{4}')", billPK, strTVRelation, EscapeSqlValue(oldParentId), EscapeSqlValue(newParentId), EscapeSqlValue(thisID));

            dtRelationDt = DBUtils.ExecuteDataSet(ctx, strSql).Tables[0];

            if (dtRelationDt == null)
            {
                return ;
            }
            DataRow[] rowresult = null;

            rowresult = dtRelationDt.Select(string.Format(" {0} = '{1}'", billPK, EscapeSqlValue(oldParentId)));

            if (rowresult.Length > 0)
            {
                ppkfleft = Convert.ToInt64(rowresult[0]["FLEFT"]);
                ppkfright = Convert.ToInt64(rowresult[0]["FRIGHT"]);
            }

            rowresult = dtRelationDt.Select(string.Format(" {0} = '{1}'", billPK, EscapeSqlValue(thisID)));
            if (rowresult.Length > 0)
            {
                edfleft = Convert.ToInt64(rowresult[0]["FLEFT"]);
                edfright = Convert.ToInt64(rowresult[0]["FRIGHT"]);
            }

            // When the new parent has no row (for example, the node becomes a root), fleft is 0
            // and fright is one past the current largest FRight, so the subtree is placed at the
            // end.
            rowresult = dtRelationDt.Select(string.Format(" {0} = '{1}'", billPK, EscapeSqlValue(newParentId)));
            if (rowresult.Length > 0)
            {
                fleft = Convert.ToInt64(rowresult[0]["FLEFT"]);
                fright = Convert.ToInt64(rowresult[0]["FRIGHT"]);
            }
            else
            {
                fleft = 0;
                strSql = string.Format("SELECT ISNULL(MAX(FRIGHT),0) + 1 FROM {0}",strTVRelation);
                dtRelationDt = DBUtils.ExecuteDataSet(ctx, strSql).Tables[0];
                if (dtRelationDt != null && dtRelationDt.Rows.Count>0)
                {
                    fright = Convert.ToInt64(dtRelationDt.Rows[0][0]);
                }
                else
                {
                    fright = 1;
                }
            }
            // When the new parent's right value is below the moved node's left value, the subtree
            // moves toward lower numbers, just after the new parent's left value, so the shift is
            // negative. Otherwise it moves toward higher numbers, just before the new parent's
            // right value. Example: a subtree at 2..3 moved under a following sibling at 4..7
            // shifts by 3, to 5..6, while the sibling becomes 2..7.
            //临时变量，避免定位时被搬走的部分影响
            long leftrowNum = fright < edfleft ? fleft + 1 - edfleft : fright - 1 - edfright;
            // These are the subtree's final bounds, which limit the range of other nodes that have
            // to shift to make room.
            long tempedfromleft = edfleft + leftrowNum;
            long tempedfromright = edfright + leftrowNum;
            //分支结构要替换的差值
            long leftoffset = edfright - edfleft + 1;
            
            // The order of the statements matters: the subtree's values are first negated so that
            // the shift below cannot touch them, then the nodes in between move by the subtree
            // width, and last the subtree is negated back and offset.
            List<SqlObject> sqlList = new List<SqlObject>();
            
            strSql = string.Format("UPDATE {0} SET FLEFT = 0 - FLEFT WHERE FLEFT >= {1} AND FLEFT <= {2}", strTVRelation,edfleft,edfright);

            sqlList.Add(new SqlObject(strSql,new List<SqlParam>()));
            
            strSql = string.Format("UPDATE {0} SET FRIGHT = 0 - FRIGHT WHERE FRIGHT >= {1} AND FRIGHT <= {2}", strTVRelation, edfleft, edfright);
            sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));
            // Moving left: values from the new start up to just before the subtree move up by the
            // width; for example, a subtree at 6..7 moved under a node at 1..4 gives leftrowNum
            // -4, lands at 2..3, and that node becomes 1..6.
            if (fright < edfleft)
            {
                strSql = string.Format("UPDATE {0} SET FLEFT = FLEFT + {1} WHERE FLEFT >= {2} AND FLEFT < {3}",strTVRelation,leftoffset,tempedfromleft,edfleft);
                sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));
           
                strSql = string.Format("UPDATE {0} SET FRIGHT = FRIGHT + {1} WHERE FRIGHT >= {2} AND FRIGHT < {3}", strTVRelation,leftoffset,tempedfromleft,edfleft);
                sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));
            }
            else
            {
                // Moving right: values after the subtree, up to its new right bound, move down by
                // the width, which closes the gap the subtree leaves behind.
                strSql = string.Format("UPDATE {0} SET FLEFT = FLEFT - {1} WHERE FLEFT > {2} AND FLEFT <= {3}",strTVRelation,leftoffset,edfright,tempedfromright);
                sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));

                strSql = string.Format("UPDATE {0} SET FRIGHT = FRIGHT - {1} WHERE  FRIGHT > {2} AND FRIGHT <= {3}", strTVRelation,leftoffset,edfright,tempedfromright);
                sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));
            }
            // Only the negated values fall in -edfright..-edfleft; negating them and adding
            // leftrowNum puts the subtree at its new position, so 2..3 with a shift of 3 becomes
            // 5..6.
            strSql = string.Format("UPDATE {0} SET FLEFT = 0 - FLEFT + {1} WHERE FLEFT >= {2} AND FLEFT <= {3}", strTVRelation,leftrowNum, -edfright, -edfleft);
            sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));
            
            strSql = string.Format("UPDATE {0} SET FRIGHT = 0 - FRIGHT + {1} WHERE FRIGHT >= {2} AND FRIGHT <= {3}", strTVRelation,leftrowNum, -edfright, -edfleft);
            sqlList.Add(new SqlObject(strSql, new List<SqlParam>()));

            DBUtils.ExecuteBatch(ctx, sqlList);
        }

        private static string EscapeSqlValue(string value)
        {
            // Single quotes are doubled so the value can sit inside the quoted SQL literals built
            // above; null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        private FunctionManage GetFunctionLib(Context ctx)
        {
            // Double-checked locking: the library is built once under the lock, using the ctx of
            // the first caller, and reused by every instance and every later context.
            if (_functionLib == null)
            {
                lock (_lockobject)
                {
                    if (_functionLib == null)
                    {
                        FunctionService functionService = new FunctionService();
                        _functionLib = functionService.GetFunctionLib(ctx);
                    }
                }
            }
            return _functionLib;
        }
        /// <summary>
        /// A static cache that is filled lazily by GetFunctionLib and is never cleared here.
        /// </summary>
        private static FunctionManage _functionLib;
        private static object _lockobject = new object();
    }
}
