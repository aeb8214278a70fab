/*
 * Adjusts the mapped item-class value before the base-data mapping writes it. When a source
 * organization base-data id is present and differs from the mapped value, the mapped value is
 * replaced by that id. The exception is when the target's controlling item-class type resolves to
 * a multi-organization base-data lookup. The controlling type comes either from the target data
 * entity tree or from an optional ItemClassTypeMapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.App.Core.Convertible.MappingHelper;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 物料类型字段值转换
    /// </summary>
    internal class MappingItemClassField : MappingBaseDataField
    {
        /// <summary>
        /// 物料类型映射
        /// </summary>
        public IMappingField ItemClassTypeMapping { get; set; }

        public override void MappingValue()
        {
            // 判断目标组织是否需要记录对象权限或组织隔离
            if (!ValueIsNull(SourceOrgBDId))
            {
                if (ValueIsNull(MapValue) || MapValue.ToString().Trim() != SourceOrgBDId.ToString().Trim())
                {
                    //目标物料类型
                    ItemClassTypeField controlField = GetControlField();
                    if (controlField == null)
                    {
                        MapValue = SourceOrgBDId;
                    }
                    else
                    {
                        string itemClassType = GetControlFieldValue(controlField);
                        if (string.IsNullOrWhiteSpace(itemClassType))
                        {
                            MapValue = SourceOrgBDId;
                        }
                        else
                        {
                            LookUpObject lookUpObject = controlField.GetLookUpObject(itemClassType);
                            // For a multi-org lookup, the originally mapped value is kept. Every
                            // other resolved type takes SourceOrgBDId.
                            if (!IsMultiOrgBDField(lookUpObject))
                            {
                                MapValue = SourceOrgBDId;
                            }
                        }
                    }
                }
            }
            // The base class then performs the actual write, using whichever MapValue was settled
            // above.
            base.MappingValue();
        }
        /// <summary>
        /// 判断值是否为空
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ValueIsNull(object value)
        {
            // Null, blank text and text that trims to "0" all count as empty. For example, " 0 "
            // is empty.
            if (value == null)
            {
                return true;
            }
            string strValue = value.ToString();
            if (string.IsNullOrWhiteSpace(strValue))
            {
                return true;
            }
            if (strValue.Trim() == "0")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取控制物料类型的字段对象
        /// </summary>
        /// <returns></returns>
        private ItemClassTypeField GetControlField()
        {
            // The resolved ControlField reference is preferred. Otherwise the field is looked up
            // by ControlFieldKey in the target business info.
            ItemClassTypeField controlField = TargetField.ControlField as ItemClassTypeField;
            if (controlField == null)
            {
                controlField = TargetBusinessInfo.GetField(TargetField.ControlFieldKey) as ItemClassTypeField;
            }
            return controlField;
        }

        /// <summary>
        /// 获取控制物料列别的字段值
        /// </summary>
        /// <param name="controlField"></param>
        /// <returns></returns>
        private string GetControlFieldValue(ItemClassTypeField controlField)
        {
            string controlFieldValue = "";
            if (ItemClassTypeMapping == null)
            {
                // The loop walks from the current row up through its parents until one whose type
                // holds the control property is found, such as from an entry row to the bill head.
                // If none holds it, the value stays an empty string.
                DynamicObject dataEntityObj = this.DataEntity;
                while (dataEntityObj != null)
                {
                    if (dataEntityObj.DynamicObjectType.Properties.Contains(controlField.DynamicProperty))
                    {
                        break;
                    }
                    dataEntityObj = dataEntityObj.Parent as DynamicObject;
                }
                if (dataEntityObj != null)
                {
                    controlFieldValue = Convert.ToString(controlField.DynamicProperty.GetValue(dataEntityObj));
                }
            }
            else
            {
                //通过ItemClassTypeMapping获取映射后的物料类型值
                controlFieldValue = Convert.ToString(ItemClassTypeMapping.GetSourceValueFunc(ItemClassTypeMapping, ItemClassTypeMapping.FieldProperty, SourceDataEntities as List<DynamicObject>));
            }
            return controlFieldValue;
        }

        /// <summary>
        /// 是否多组织基础资料字段
        /// </summary>
        /// <param name="lookUpObject"></param>
        /// <returns></returns>
        private bool IsMultiOrgBDField(LookUpObject lookUpObject)
        {
            // All four conditions must hold: a multi-org context, a lookup, and non-blank
            // master-id and org field names. Only then does the lookup's strategy type decide the
            // result.
            if (!this.Context.IsMultiOrg)
            {
                return false;
            }
            if (lookUpObject == null)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(lookUpObject.MasterIdFieldName))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(lookUpObject.OrgFieldName))
            {
                return false;
            }
            return BaseDataField.CheckOrgSeprStrategyType(lookUpObject.StrategyType);
        }


    }

}
