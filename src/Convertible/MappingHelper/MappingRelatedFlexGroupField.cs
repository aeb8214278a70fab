/*
 * Maps an id onto a related flexible-group field. It loads the referenced object through the view
 * service cache and writes both the object and its Id into DataEntity. Empty ids leave the target
 * untouched, and missing types or objects raise exceptions with localized messages.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Core.Convertible.BatchRequest;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    /// <summary>
    /// 关联辅助资料属性值映射转换
    /// </summary>
    class MappingRelatedFlexGroupField : MappingField, IMappingBaseDataField
    {
        /// <summary>
        /// The caller sets these members. Context is the one read here, and it is used for the
        /// cache load.
        /// </summary>
        public Kingdee.BOS.Context Context { protected get; set; }
        public BusinessInfo SourceBusinessInfo { protected get; set;}
        public BusinessInfo TargetBusinessInfo { protected get; set; }
        public object SourceDataEntities { protected get; set; }
        public object SourceOrgBDId { get; set; }
        public Dictionary<String, String> DicFieldAlias { get; set; }
        public BatchOrgSeprFieldSetValue batchRequest { protected get; set; }

        public override void MappingValue()
        {
            // Null, blank text and the text "0" all skip the mapping, leaving the target
            // properties as they were.
            if (MapValue == null || MapValue.ToString().Equals("0") || string.IsNullOrWhiteSpace(MapValue.ToString()))
            {
                return;
            }
            var tagettField = TargetField as RelatedFlexGroupField;
            Orm.Metadata.DataEntity.DynamicObjectType refFormDynamicObjectType = tagettField.RefFormDynamicObjectType;
            if (refFormDynamicObjectType == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("动态实体类型为空。", "002002030001813", SubSystemType.BOS));
            }

            // The object property is set before the id property, both on the same DataEntity. The
            // id is taken from the loaded object's "Id" value, not from MapValue.
            DynamicObject dataObj = LoadDataObject(refFormDynamicObjectType, MapValue);
            //设置辅助资料值
            TargetField.DynamicProperty.SetValue(this.DataEntity, dataObj);
            //设置辅助资料ID
            tagettField.RefIDDynamicProperty.SetValue(this.DataEntity, dataObj["Id"]);
        }

        private DynamicObject LoadDataObject(Orm.Metadata.DataEntity.DynamicObjectType objType, object id)
        {
            if (objType == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("动态实体类型为空。", "002002030001813", SubSystemType.BOS));
            }
            if (id == null)
            {
                throw new ApplicationException(ResManager.LoadKDString("Id为空。", "002002030001816", SubSystemType.BOS));
            }
            IViewService service = ServiceHelper.GetService<IViewService>();
            // Only the first loaded object is used. A null or empty result falls through to the
            // exception.
            DynamicObject[] dataObjects = service.LoadFromCache(Context, new object[] { id }, objType);
            if ((dataObjects != null) && (dataObjects.Length > 0))
            {
                return dataObjects[0];
            }
            //内码="0001"的"币别"不存在。
            var msg = string.Format(ResManager.LoadKDString("内码=“{0}”的“{1}”不存在。", "002002030001819", SubSystemType.BOS), MapValue, TargetField.Name);
            // The message quotes MapValue and the target field's name. In MappingValue, that
            // MapValue is the same id that was requested.
            throw new KDException("###", msg);
        }
    }

}
