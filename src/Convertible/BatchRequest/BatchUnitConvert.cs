/*
 * Converts quantities between units in a batch. Each UnitConvertRequest wraps its own
 * UnitConvertObject, and its material, source unit, source quantity, target unit and result
 * properties read and write that object directly. UnitConvert loads UnitConvertService by type
 * name through reflection and passes every object to GetUnitQtyBatch in a single call. After that
 * call, each request writes its Qty, the object's DestQty, into its QtyField on DataEntity.
 * UnitConvert_Bak instead makes one reflective GetUnitTransQty call per request and stores the
 * result in Qty before writing it.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Kingdee.BOS.App.Core.Convertible.BatchRequest
{
    public class BatchUnitConvert
    {
        private  List<UnitConvertRequest> _requests;
        public BusinessInfo BusinessInfo { get; set; }

        public BatchUnitConvert()
        {
            this._requests = new List<UnitConvertRequest>();
        }

        public void RegisterUnitConvertRequest(UnitConvertRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            this._requests.Add(request);
        }

        /// <summary>
        /// 批量从辅助单位换算到基本单位(反之亦然)
        /// </summary>
        /// <param name="context"></param>
        public void UnitConvert(Context context)
        {
            // An empty batch returns before the service type is loaded.
            if (_requests.Count == 0)
            {
                return;
            }
            var unitConvertServiceTypeName = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
            Type type = TypesContainer.GetOrRegister(unitConvertServiceTypeName);
            // The runtime type of context is used for the lookup, and GetMethod only matches an
            // exact parameter list.
            Type serviceType = context.GetType();
            MethodInfo methodInfo = type.GetMethod("GetUnitQtyBatch", new Type[] { serviceType, typeof(List<Kingdee.BOS.Core.UnitConvertObject>) });
            // A new service instance per call; Activator.CreateInstance needs a public
            // parameterless constructor.
            var instance = Activator.CreateInstance(type);
            // 批量调用辅助单位换算接口
            var unitConvertObjs = _requests.Select(t => t.UnitConvertObject).ToList();
            methodInfo.Invoke(instance, new Object[] { context, unitConvertObjs });
            // Must follow the batch call, since SetValue writes the Qty currently held in the
            // wrapped object.
            foreach (var item in this._requests)
            {
                item.SetValue();
            }
        }

        /// <summary>
        /// 批量从辅助单位换算到基本单位(反之亦然)
        /// </summary>
        /// <param name="context"></param>
        public void UnitConvert_Bak(Context context)
        {
            if (_requests.Count == 0)
            {
                return;
            }

            var unitConvertServiceTypeName = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
            Type type = TypesContainer.GetOrRegister(unitConvertServiceTypeName);
            Type serviceType = context.GetType();
            MethodInfo methodInfo = type.GetMethod("GetUnitTransQty", new Type[] {serviceType,
                typeof(List<Kingdee.BOS.Core.UnitConvertObject>), typeof(long), typeof(long), typeof(decimal) });
            var instance = Activator.CreateInstance(type);

            // One reflective call per request instead of one for the whole batch.
            foreach (var item in this._requests)
            {
                // 数量处理
                var result = methodInfo.Invoke(instance, new Object[] {
                    context, item.MaterialId, item.BaseUnitId, item.UnitId, item.BaseQty});
                item.Qty = Convert.ToDecimal(result);
                item.SetValue();
            }
        }

    }

    /// <summary>
    /// 设置数量类型字段的值
    /// </summary>
    public class UnitConvertRequest
    {
        /// <summary>
        /// 数量字段
        /// </summary>
        public QtyField QtyField { get; set; }

        #region 依据UnitConvertObject属性构建
        /// <summary>
        /// 产品内码
        /// </summary>
        public long MaterialId {
            // These properties have no storage of their own; each forwards to the wrapped
            // UnitConvertObject.
            get { return _unitConvertObject.MaterialId; } 
            set { _unitConvertObject.MaterialId = value; } 
        }
         
        /// <summary>
        /// 源单位的单位内码
        /// </summary>
        public long BaseUnitId
        {
            // BaseUnitId maps to CurUnitId and holds the unit being converted from.
            get { return _unitConvertObject.CurUnitId; }
            set { _unitConvertObject.CurUnitId = value; }
        }

        /// <summary>
        /// 源单位的数量
        /// </summary>
        public decimal BaseQty
        {
            get { return _unitConvertObject.CurQty; }
            set { _unitConvertObject.CurQty = value; }
        }

        /// <summary>
        /// 目标单位的单位内码
        /// </summary>
        public long UnitId
        {
            get { return _unitConvertObject.DestUnitId; }
            set { _unitConvertObject.DestUnitId = value; }
        }

        /// <summary>
        /// 要设置的目标单位结果值
        /// </summary>
        public decimal Qty
        {
            get { return _unitConvertObject.DestQty; }
            set { _unitConvertObject.DestQty = value; }
        }

        /// <summary>
        /// 动态实体对象
        /// </summary>
        public DynamicObject DataEntity { get; set; }
        #endregion


        /// <summary>
        /// Created with the request, so each request owns a separate object in the batch list.
        /// </summary>
        Kingdee.BOS.Core.UnitConvertObject _unitConvertObject= new Kingdee.BOS.Core.UnitConvertObject();
        /// <summary>
        /// 对应的结构
        /// </summary>
        public Kingdee.BOS.Core.UnitConvertObject UnitConvertObject
        {
            get
            {
                return this._unitConvertObject;
            }
        }

        /// <summary>
        /// 设置数量
        /// </summary>
        public void SetValue()
        {
            // QtyField and DataEntity must be set, or the write fails.
            this.QtyField.DynamicProperty.SetValue(this.DataEntity, this.Qty);
        }
    }

}
