/*
 * Converts quantities between units during push conversion. The parameter has the form
 * "dest,src[,material];...|round", and DoAction hands each ';' group to SetDestQtyPropertyData.
 * For each group, the unit fields that control the destination and source quantity fields supply
 * unit ids, and an optional material field supplies a material id. ConvertHelper.GetUnitTransQty
 * converts the source quantity, and SetValue writes the result into the destination field.
 */
using System;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Expression;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Msg;
using System.Data;

using Kingdee.BOS.Core.BusinessFlow.DataEntity;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;
using System.Reflection;

namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    public class QTYConversion : PushFormBusinessService
    {
        /// <summary>
        /// 数量转换
        /// </summary>
        public override void DoAction(PushBusinessServiceArgs e)
        {
            string[] paras = e.FormBusinessService.GetParameters();
            if (paras.Length <= 0)
            {
                return;
            }
            // Text after '|' is taken as the round-type setting. "FBaseQty,FQty,FMaterialId|1"
            // gives one group, "FBaseQty,FQty,FMaterialId", and round type "1".
            string[] mulitFormulas = paras[0].Split('|');
            string roundTypeParam = "";
            if (mulitFormulas.Length > 1)
            {
                roundTypeParam = mulitFormulas[1];
            }
            string[] destToRrc = mulitFormulas[0].Split(';');
            foreach (string fields in destToRrc)
            {
                string[] parameters = fields.Split(',');
                SetDestQtyPropertyData(parameters, roundTypeParam, e);
            }
        }
        private void SetDestQtyPropertyData(string[] parameters, string roundTypeParam, PushBusinessServiceArgs e)
        {
            // parameters[0] must name a QtyField whose ControlFieldKey names a BaseDataField, and
            // parameters[1] must do the same; a field of another type makes the casts throw.
            QtyField field = (QtyField)e.BusinessInfo.GetField(parameters[0]);
            BaseDataField baseField = (BaseDataField)e.BusinessInfo.GetField(field.ControlFieldKey.ToString());

            QtyField srcField = (QtyField)e.BusinessInfo.GetField(parameters[1]);
            BaseDataField srcBaseField = (BaseDataField)e.BusinessInfo.GetField(srcField.ControlFieldKey.ToString());

            if (baseField != null && srcBaseField != null)
            {
                // Both unit ids are read from the current row's data entity through the unit
                // fields' reference-id properties.
                long solUnitId = srcBaseField.RefIDDynamicProperty.GetValue<long>(e.DataEntity.DataEntity);
                long destUnitId = baseField.RefIDDynamicProperty.GetValue<long>(e.DataEntity.DataEntity);
                long materialId = 0;
                // A material is read only when the group has exactly three parts; otherwise
                // materialId stays 0 when the conversion is called.
                if (parameters.Length == 3)
                {
                    BaseDataField materialField = (BaseDataField)e.BusinessInfo.GetField(parameters[2]);
                    DynamicObject materialDataEntity = FindFieldDataEntity(e.BusinessInfo, e.DataEntitySet, e.DataEntity, e.Entity, materialField);
                    materialId = materialField.RefIDDynamicProperty.GetValue<long>(materialDataEntity);
                }
                // If either unit id is 0, the destination quantity is left untouched.
                if (solUnitId != 0 && destUnitId != 0)
                {
                    // The source quantity is read from the current row by property name and
                    // converted to decimal before the unit conversion.
                    decimal qty = Convert.ToDecimal(e.DataEntity[srcField.PropertyName]);
                    decimal destQty = ConvertHelper.GetUnitTransQty(e.Context, materialId, solUnitId, destUnitId, qty);
                    SetValue(e.BusinessInfo, e.DataEntitySet, e.DataEntity, e.Entity, parameters[0], destQty);
                }
            }
        }
        /// <summary>
        /// Splits on ';' only, so the first key of the first group decides the entity; a trailing
        /// "|round" does not affect that key.
        /// </summary>
        public override Entity GetLoopEntity(BusinessInfo info, FormBusinessService serviceElement)
        {
            string[] paras = serviceElement.GetParameters();
            if (paras.Length <= 0)
            {
                return info.Entrys[0];
            }
            string formula = paras[0];
            string[] mulitFormulas = formula.Split(';');
            foreach (string singleFormula in mulitFormulas)
            {
                string[] sFields = singleFormula.Split(',');
                Field ff = info.GetField(sFields[0]);
                return ff.Entity;
            }
            return info.Entrys[0];
        }
        /// <summary>
        /// Writes the converted quantity into the row that owns the destination field, found
        /// through FindFieldDataEntity, without further conversion.
        /// </summary>
        private void SetValue(BusinessInfo info, ExtendedDataEntitySet dataEntitySet, ExtendedDataEntity fireDataEntity, Entity fireEntity, string resultFieldKey, Object value)
        {

            Field fR = info.GetField(resultFieldKey);
            DynamicObject rowDataEntity = FindFieldDataEntity(info, dataEntitySet, fireDataEntity, fireEntity, fR);
            fR.DynamicProperty.SetValue(rowDataEntity, value);
        }

    }
}
