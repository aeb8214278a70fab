/*
 * Runs one assignment formula from the service's first parameter against each row of the target
 * bill during push conversion. GetLoopEntity reads the formula's left-hand field to decide which
 * entity's rows are looped. DoAction parses the formula once per formula text into a cached
 * BOSExpression. It then wraps the current row in a BOSDynamicRow, whose get and set hooks the
 * evaluator uses for every field read and write. Keys of the form Key.Sub are split by
 * ParseFieldAndSubField, and only the Key part is looked up.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    /// <summary>
    /// 计算服务
    /// </summary>
    /// <remarks>服务参数：计算公式</remarks>
    public class Calculate : PushFormBusinessService 
    {
        /// <summary>
        /// Returns the entity that owns the assigned field. For "FAmount = FQty * FPrice" that is
        /// the entity of FAmount. With no parameter, or no '=' in the formula, it falls back to the
        /// first entry entity.
        /// </summary>
        public override Entity GetLoopEntity(BusinessInfo info, FormBusinessService serviceElement)
        {
            string[] paras = serviceElement.GetParameters();
            if (paras.Length <= 0)
            {
                return info.Entrys[0];
            }
            string formula = paras[0];
            // '='构造： Field.Entity= Entity
            string[] sFields = formula.Split('=');
            if (sFields.Length < 2)
            {
                return info.Entrys[0];
            }
            // A bracketed left side such as "[FQty] " is trimmed first, so its first and last
            // characters are the brackets that are removed.
            if (sFields[0].TrimStart().StartsWith("["))
            {
                sFields[0] = sFields[0].Trim();
                sFields[0] = sFields[0].Substring(1, sFields[0].Length - 2);
            }
            string sRFieldKey = sFields[0].Trim();
            string sRfield;
            string sRSubfield;
            // For "FMaterialId.FName" the sub part FName is dropped and FMaterialId is the key
            // looked up.
            ParseFieldAndSubField(sRFieldKey, out sRfield, out sRSubfield);
            sRFieldKey = sRfield;
            Field ff = info.GetField(sRFieldKey);
            // An unknown result field is a configuration error, so the message carries the
            // formula, the key and the form name.
            if (ff == null)
            {
                var message = string.Format(ResManager.LoadKDString("转换规则中的自定义公式【{0}】中的Key为[{0}]的字段在单据[{1}]中不存在",
                                  "002002030036079", SubSystemType.BD, new object[0])
                    , formula, sRFieldKey, info.GetForm().Name);

                throw new KDBusinessException("KDBusinessException-ConvertLibService", message);
            }
            return ff.Entity;
            
        }

        /// <summary>
        /// Does nothing when there is no parameter or the formula is blank; otherwise it evaluates
        /// the formula for the current row.
        /// </summary>
        public override void DoAction(PushBusinessServiceArgs e)
        {
            string[] paras = e.FormBusinessService.GetParameters();
            if (paras.Length <= 0)
            {
                return;
            }

            string formula = paras[0];
            if (string.IsNullOrWhiteSpace(formula))
            {
                return;
            }

            // The key is built from the full formula text, so every row using the same formula
            // reuses one parsed expression held on the service element.
            string cacheKey = "BOSExpression_" + formula;
            //公式做缓存处理
            BOSExpression expression;
            if (!e.FormBusinessService.TryGetCacheData(cacheKey, out expression))
            {
                expression = new BOSExpression(formula, ExpressionKind.AssignBill);
                e.FormBusinessService.SetCacheData(cacheKey, expression);
            }

            string sEntryKey = e.Entity.Key;
            DynamicObject selBillDataObject = e.DataEntity.DataEntity;
            IDynamicFormModel view = e.Model;
            // The model's data object is set to the root of the row's parent chain before the row
            // wrapper is built, so head fields resolve through the model.
            view.DataObject = GetHeadDataObject(selBillDataObject);
            // A sub-head entity has no row object of its own here, so the head object itself
            // becomes the row data.
            if (e.Entity is SubHeadEntity)
            {
                selBillDataObject = view.DataObject;
            }
            BOSDynamicRow dRow = new BOSDynamicRow(selBillDataObject, sEntryKey, view, e.DataEntity.DataEntityIndex);

            // Functions in the formula reach the business info and the current row through the
            // ActiveInfo and ActiveObject members of this object.
            dynamic local_ActiveInfo = new System.Dynamic.ExpandoObject();
            (local_ActiveInfo as System.Collections.Generic.IDictionary<string, object>)["ActiveInfo"] = e.BusinessInfo;
            (local_ActiveInfo as System.Collections.Generic.IDictionary<string, object>)["ActiveObject"] = dRow;

            ExpressionContext eval = new BOSFuncExpressionContext(base.Context, local_ActiveInfo, e.FuncLib)
                .BindGetField(dRow.TryGetMember)
                .BindSetField(dRow.TrySetMember);

            try
            {
                // A DivideByZeroException ends the action for this row without an error; any other
                // exception from evaluation propagates.
                CalcExprParser.DefaultEvaluator.Run((Kingdee.BOS.Scripting.Expression)expression, eval);
            }
            catch (DivideByZeroException)
            {
                return;
            }
        }

        /// <summary>
        /// Follows Parent links until an object with no parent is reached. A head object returns
        /// itself, and null input returns null.
        /// </summary>
        private DynamicObject GetHeadDataObject(DynamicObject entityRowData)
        {
            DynamicObject dataObject = entityRowData;
            while (dataObject != null && dataObject.Parent != null)
            {
                dataObject = dataObject.Parent as DynamicObject;
            }
            return dataObject;
        }

        /// <summary>
        /// 解析Key.Key间的Key与SubKey
        /// </summary>
        private void ParseFieldAndSubField(string key, out string sField, out string subField)
        {
            // Only a key with exactly one dot is split. "A.B.C" is kept whole as the field key,
            // with an empty sub key.
            string sKey = key.Trim();
            string[] fields = sKey.Split('.');
            sField = sKey;
            subField = "";
            if (fields.Length == 2)
            {
                sField = fields[0];
                subField = fields[1];
            }
        }


    }
}
