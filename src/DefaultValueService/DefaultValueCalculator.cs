/*
 * Supplies the default-value calculator used by the application layer and a bill-type variant of
 * it. DefaultValueCalculator plugs FunctionLoader into the abstract calculator and answers current
 * user and server time through ITimeService, using the model's context. BillTypeDefaultValue
 * forces every bill type field's default to BillTypeId, and during Initialize it tries to resolve
 * that id to a BillType from the form's first bill type field. BillTypeId must be assigned before
 * Initialize runs for that lookup to see it.
 */
using System;
using Kingdee.BOS.App.Core.DefaultValueService.Function;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Expression;
using Kingdee.BOS.Core.DynamicForm.Function;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Util;
using Kingdee.BOS.BusinessEntity.BillType;
using Kingdee.BOS.Core.Bill;

namespace Kingdee.BOS.App.Core.DefaultValueService
{
    /// <summary>
    /// 默认值计算器实现类。
    /// </summary>
    public class DefaultValueCalculator : AbstractDefaultValueCalculator
    {
        /// <summary>
        /// A new FunctionLoader is returned on each call, giving expressions the GETBILLNUMBER,
        /// GETDATE, GETTIME and GETBUSINESSFLOW functions.
        /// </summary>
        protected override IFunctionLoader GetFunctionLoader()
        {
            return new FunctionLoader();
        }

        /// <summary>
        /// Always returns null, so this calculator supplies no lookup object for base data fields.
        /// </summary>
        protected override DynamicObject GetLookUpObjectInfo(Context ctx, BaseDataField field, string formId)
        {
            return null;
        }

        /// <summary>
        /// 当前用户时间
        /// </summary>
        /// <returns></returns>
        public override DateTime GetCurrentUserTime()
        {
            // User time comes from ITimeService for the model's context; GetCurrentSystemTime
            // below uses the same service for server time.
            ITimeService _svc = ServiceHelper.GetService<ITimeService>();
            return _svc.GetUserDateTime(this.Model.Context);
        }

        /// <summary>
        /// 当前服务器时间
        /// </summary>
        /// <returns></returns>
        public override DateTime GetCurrentSystemTime()
        {
            ITimeService _svc = ServiceHelper.GetService<ITimeService>();
            return _svc.GetSystemDateTime(this.Model.Context);
        }
    }


    /// <summary>
    /// 用于列表单据类型字段默认值计算的默认值计算器。
    /// </summary>
    public class BillTypeDefaultValue : DefaultValueCalculator
    {
        /// <summary>
        /// 业务单据类型的ID。
        /// </summary>
        public string BillTypeId
        {
            get;
            set;
        }
        private BillTypeField _billTypeField;
        private BillType _curBillType;

        /// <summary>
        /// Runs the base initialisation first so that model state is available, then picks the
        /// first BillTypeField in the form's field list.
        /// </summary>
        public override void Initialize(IDynamicFormModel model)
        {
            base.Initialize(model);

            // 初始化单据类型字段
            _billTypeField = model.BusinessInfo.GetFieldList()
                .Find((Field p) => { return p is BillTypeField; }) as BillTypeField;

            // A blank BillTypeId, or a form without a bill type field, leaves no current bill
            // type.
            if (string.IsNullOrWhiteSpace(BillTypeId))
            {
                _curBillType = null;
                return;
            }

            if (_billTypeField == null)
            {
                _curBillType = null;
                return;
            }

            // 获取当前的单据类型实体
            var tempBillType = _billTypeField.BillTypeInfo.Find(p => p["Id"].ToString().Equals(BillTypeId.Trim()));
            // The lookup compares each entry's "Id" with the trimmed BillTypeId using ordinal
            // equality, so " A01 " matches "A01" but "a01" does not.
            if (tempBillType != null)
            {
                _curBillType = (BillType)tempBillType;
            }
        }

        /// <summary>
        /// 取得字段的默认值。
        /// </summary>
        /// <param name="field">要取得默认值的字段。</param>
        /// <returns>字段的默认值。</returns>
        public override Kingdee.BOS.Core.Metadata.DefaultValue GetDefaltValue(Field field)
        {
            // Any bill type field gets BillTypeId as given, untrimmed and even when no matching
            // BillType was found; all other fields use the base calculation.
            if (field is BillTypeField)
            {
                return new Kingdee.BOS.Core.Metadata.DefaultValue() { Value = BillTypeId };
            }

            return base.GetDefaltValue(field);
        }
    }
}
