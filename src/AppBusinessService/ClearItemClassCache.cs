/*
 * When a base-data record changes, its cached entity is removed from each item-class cache that
 * can reference it. DoAction reads the reference object types configured on the business-service
 * metadata and loads each referenced form's metadata. From those forms it collects distinct pairs
 * of view name and dynamic object type, taken from item-class fields whose control field lists the
 * current form among its referenced base data. It then opens a cache manager for each collected
 * type and evicts the entry keyed by the record's primary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.AppBusinessService
{
    /// <summary>
    /// 清除基础资料缓存
    /// </summary>
    public class ClearItemClassCache : AbstractAppBusinessService
    {
        public override void DoAction(AppBusinessServiceArgs e)
        {
            base.DoAction(e);
            // The first element of DataEntity is treated as the primary key of the changed record,
            // and its string form is the cache key for every eviction below.
            var primaryKeyValue = e.DataEntity[0].ToString();

            // 已经处理的基础资料,有个表名和DynamicObjectType的唯一控制
            var itemClasses = new List<ItemClassInfo>();
            var formId = e.FullBusinessInfo.GetForm().Id;

            var cc = e.FormBusinessService as ClearItemClassCacheBusinessServiceMeta;
            // Missing configuration is not an error: a null meta, a null list or an empty list
            // each end the action without touching any cache.
            if (cc == null || cc.ReferenceObjectTypes == null || cc.ReferenceObjectTypes.Count == 0)
            {
                return;
            }

            // 相关业务对象需要自清理缓存
            var referenceFormIds = cc.ReferenceObjectTypes.Select(r => r.ObjectTypeId).ToList();
            foreach (var referenceFormId in referenceFormIds)
            {
                // Each referenced form is loaded by id, and an id that yields no FormMetadata is
                // skipped silently.
                var mf = ServiceHelper.GetService<IMetaDataService>().Load(this.Context, referenceFormId, true) as FormMetadata;
                if (mf != null)
                {
                    var itemClassFields = mf.BusinessInfo.GetFieldList().Select(f => f as ItemClassField).Where(f => f != null).ToList();
                    foreach (var fld in itemClassFields)
                    {
                        ItemClassTypeField ctlField = fld.ControlField as ItemClassTypeField;
                        // Only item-class fields whose control field has a non-blank view name and
                        // a reference list can match; all other fields are ignored.
                        if (ctlField != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(ctlField.ViewName) && ctlField.RefBaseDataList != null)
                        {
                            {
                                var lst = ctlField.RefBaseDataList;
                                // A pair is added only when the current form id appears in the
                                // reference list, compared case-insensitively, and the same view
                                // name with the same object type is not already collected. Two
                                // referencing forms that share a view therefore cause one
                                // eviction, not two.
                                if (lst.Exists(r => StringUtils.EqualsIgnoreCase(r.FormId, formId)) &&
                                itemClasses.Exists(t => StringUtils.EqualsIgnoreCase(t.TableName, ctlField.ViewName) && t.Type.Equals(fld.RefFormDynamicObjectType)) == false)
                                {
                                    itemClasses.Add(new ItemClassInfo(ctlField.ViewName, fld.RefFormDynamicObjectType));
                                }
                            }
                        }
                    }
                }
            }

            foreach (var itemClass in itemClasses)
            {
                // The using block disposes each cache manager right after its single eviction.
                using (var cacheManager = new DataEntityCacheManager(this.Context, itemClass.Type))
                {
                    cacheManager.RemoveCacheByPrimaryKey(primaryKeyValue);
                }
            }
        }

        private class ItemClassInfo
        {
            public string TableName { get; set; }

            public DynamicObjectType Type { get; set; }

            public ItemClassInfo(string tableName, DynamicObjectType type)
            {
                TableName = tableName;
                Type = type;
            }
        }
    }
}
