/*
 * Holds helper logic for a data-rule validator that runs at the Save timing point. The helpers
 * read the rule content stored for a role and object type in function-permission records, and turn
 * field values into plain comparable values. They also fold a list of rule results into one pass
 * or fail, and map field metadata keys to ORM property names. GetItemValue, GetItemsValue and
 * GetORMKey read shared state from the validateContext, _itemValues and _ctx fields, so those
 * fields must be set before these methods are called. GetRuleXML instead takes its context as a
 * parameter.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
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
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 数据规则校验
    /// </summary>
    public class DataRuleValidator : AbstractValidator
    {
        /// <summary>
        /// Supplies the BusinessInfo that GetORMKey resolves field keys against, so it must be
        /// assigned before that call.
        /// </summary>
        private ValidateContext validateContext;
        /// <summary>
        /// GetItemsValue returns this reference itself, so every caller shares and sees changes to
        /// the same dictionary instance.
        /// </summary>
        private Dictionary<string, object> _itemValues;
        /// <summary>
        /// Its LogLocale selects the language in which GetItemValue renders multilingual text.
        /// </summary>
        private Context _ctx;
        /// <summary>
        /// 构造函数
        /// </summary>
        public DataRuleValidator()
        {
            //单据Operation默认校验时机点
            base.TimingPointString = "Save";
        }
        /// <summary>
        /// 执行校验逻辑
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <param name="validateContext"></param>
        /// <param name="ctx"></param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
        }

        private void Verify()
        {
           
        }
        private Dictionary<string, object> GetItemsValue()
        {
            return _itemValues;
        }
        /// <summary>
        /// 获取当前字段的值
        /// </summary>
        /// <param name="dobj"></param>
        /// <returns></returns>
        private object GetItemValue(object dobj)
        {
            // Reference values are reduced to their Name property and passed back through this
            // method, so a Name held as a LocaleValue is then rendered as text.
            if (dobj is DynamicObject)
            {
                return GetItemValue(((DynamicObject)dobj)["Name"]);
            }
            else if (dobj is LocaleValue)
            {
                // Multilingual text is rendered in the log locale of _ctx, so _ctx must be set
                // before any LocaleValue reaches this branch.
                return ((LocaleValue)dobj).ToString(_ctx.LogLocale);
            }
            else
                return dobj;
        }
        /// <summary>
        /// 判断当前校验是否通过
        /// </summary>
        /// <param name="reValues"></param>
        /// <returns></returns>
        private bool GetVerifyReValue(List<object> reValues)
        {
            // With no results there is nothing that failed, so the rule counts as passed.
            if (reValues == null || reValues.Count <= 0)
                return true;
            bool reValue = false;
            bool b;
            foreach (object reValue1 in reValues)
            {
                if (bool.TryParse(reValue1.ToString(), out b))
                {
                    // Works as a logical OR: once any result is true the outcome stays true, e.g.
                    // [False, True, False] gives true while [False, False] gives false.
                    reValue = reValue ? true : b;
                }
                else {
                    // A result that does not parse as a boolean counts as a pass, so [False,
                    // "abc"] gives true.
                    reValue = true;
                }
            }
            return reValue;
        }
        private string GetRuleXML(long roleID, string objectTypeID, Context ctx)
        {
            // Single quotes in the object type id are doubled so the value stays inside the SQL
            // string literal, while the numeric role id is formatted in directly.
            OQLFilter filter = OQLFilter.CreateHeadEntityFilter(string.Format("FRoleId={0} and FOBJECTTYPEID='{1}' ", roleID, objectTypeID == null ? null : objectTypeID.Replace("'", "''")));
            BusinessDataReader reader = new BusinessDataReader(ctx);
            DynamicObject[] objs = reader.Load(FormIdConst.SEC_FuncPermissionInfo,null,filter);
            // Only the first permission record and only its first validation-rule entry row are
            // consulted, and any further rows are ignored.
            if (objs.Length > 0 && (DynamicObjectCollection)objs[0]["FPerValidationRuleENTRY"] != null && ((DynamicObjectCollection)objs[0]["FPerValidationRuleENTRY"]).Count > 0)
            {
                // FValidationRuleID holds the referenced rule object, and the text in its FContent
                // is what the method returns.
                var t = ((DynamicObjectCollection)objs[0]["FPerValidationRuleENTRY"])[0]["FValidationRuleID"];
                if (t != null && ((DynamicObject)t)["FContent"] != null)
                {
                    return ((DynamicObject)t)["FContent"].ToString();
                }
            }
            // An empty string tells the caller that no rule content was found for this role and
            // object type.
            return "";
        }
        private ConditionValidation ConditionValidation
        {
            // This is a plain cast, so it throws InvalidCastException when Validation is not a
            // ConditionValidation.
            get { return (ConditionValidation)Validation; }
        }

        #region 获取正确值
        /// <summary>
        /// 获取正确的唯一标识
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetORMKey(string key)
        {
            Field fieldInfo = validateContext.BusinessInfo.GetField(key);
            if (fieldInfo == null)
            {
                // Keys with no matching field in the business metadata are returned unchanged.
                return key;
            }
            // Otherwise the field's PropertyName is returned in place of the metadata key.
            return fieldInfo.PropertyName;
        }
        #endregion
    }
}
