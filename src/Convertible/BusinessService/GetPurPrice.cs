/*
 * Push-conversion business service configured with a ';'-separated list of comma-separated field
 * groups. GetLoopEntity decides which entity's rows the service iterates, using the first field
 * key of the first group. SetValue stores a value on whichever row owns a given field, which may
 * be a head object or an entry row.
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

using Kingdee.BOS.Core.BusinessFlow.DataEntity;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;


namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    public class GetPurPrice : PushFormBusinessService
    {
        /// <summary>
        /// 对参数配置中的字段集合进行处理
        /// </summary>
        public override void DoAction(PushBusinessServiceArgs e)
        {
            string[] paras = e.FormBusinessService.GetParameters();
            if (paras.Length <= 0)
            {
                return;
            }
            string[] mulitFormulas = paras[0].Split(';');
            foreach (string formula in mulitFormulas)
            {
                formula.Split(',');
            }


        }
        /// <summary>
        /// Only the first group's first key decides the entity, because the loop returns
        /// immediately. With no parameters, the first entry entity is used.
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
        /// The value is written as given, with no conversion to the field's property type;
        /// FindFieldDataEntity decides which row receives it.
        /// </summary>
        private void SetValue(BusinessInfo info, ExtendedDataEntitySet dataEntitySet, ExtendedDataEntity fireDataEntity, Entity fireEntity, string resultFieldKey, Object value)
        {
            
            Field fR = info.GetField(resultFieldKey);
            DynamicObject rowDataEntity = FindFieldDataEntity(info, dataEntitySet, fireDataEntity, fireEntity, fR);
            fR.DynamicProperty.SetValue(rowDataEntity, value);
        }

    }
}
