/*
 * Base push service that checks an optional pre-condition expression for the current row. It also
 * helps subclasses find the data object holding a given field, relative to the row that fired the
 * service. ValidateExpression defers to the base class when no expression is set.
 * FindFieldDataEntity walks between head, entry and sub-entry rows within one
 * ExtendedDataEntitySet.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.Orm;
using EntityElement = Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    /// <summary>
    /// 表单服务,要运用要注册服务插件
    /// </summary>
    public class PushFormBusinessService : AbstractPushBusinessService
    {
        /// <summary>
        /// 表单服务可以重载,验证
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool ValidateExpression(PushBusinessServiceArgs e)
        {
            if (e.PreConditionExpression == null)
            {
                return base.ValidateExpression(e);
            }

            bool result = true;
            if (e.DynamicRowModel != null)
            {
                // The row model is pointed at the current data entity first, so the expression
                // reads that row.
                e.DynamicRowModel.SetRowContext(e.DataEntity.DataEntity, -1);
                result = ConditionParser.VerifyExpression(e.PreConditionExpression, e.DynamicRowModel, e.FuncLib);
            }
            else
            {
                // Without a row model, the expression is checked directly against the business
                // info, the current entity key and the data entity.
                result = ConditionParser.VerifyExpression(e.PreConditionExpression, e.BusinessInfo, e.Entity.Key, e.Context, e.DataEntity.DataEntity, e.FuncLib);
            }
            return result;
        }

        /// <summary>
        /// 寻找字段实体对应的数据对象
        /// </summary>
        /// <param name="info"></param>
        /// <param name="dataEntitySet"></param>
        /// <param name="fireDataEntity"></param>
        /// <param name="fireEntity"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        protected DynamicObject FindFieldDataEntity(BusinessInfo info, ExtendedDataEntitySet dataEntitySet, ExtendedDataEntity fireDataEntity, EntityElement.Entity fireEntity, Field field)
        {
            DynamicObject fieldDataEntity = null;

            // A field on the firing entity is read from the firing row itself.
            if (StringUtils.EqualsIgnoreCase(field.EntityKey, fireEntity.Key))
            {
                fieldDataEntity = fireDataEntity.DataEntity;
            }
            else
            {
                if (field.Entity is EntityElement.HeadEntity || field.Entity is EntityElement.SubHeadEntity)
                {
                    // Head and sub-head fields are taken from that entity's row at the firing
                    // row's DataEntityIndex.
                    fieldDataEntity = dataEntitySet.FindByEntityKey(field.EntityKey)[fireDataEntity.DataEntityIndex].DataEntity;
                }
                else
                {
                    if (fireEntity is EntityElement.HeadEntity || fireEntity is EntityElement.SubHeadEntity)
                    {
                        // When a head row fires and the field is on an entry, the row of the first
                        // entity in info.Entrys at the same index is read. Its first row in that
                        // entry collection is returned, or null if the collection is empty, and
                        // this path returns early.
                        if (field.Entity is EntityElement.EntryEntity) //头单据向下反关联分录
                        {
                            DynamicObject headDataEntity = dataEntitySet.FindByEntityKey(info.Entrys[0].Key)[fireDataEntity.DataEntityIndex].DataEntity;
                            DynamicObjectCollection entryRows = headDataEntity[field.Entity.EntryName] as DynamicObjectCollection;

                            if (entryRows != null && entryRows.Count > 0)
                            {
                                fieldDataEntity = entryRows[0];
                            }
                            return fieldDataEntity;
                        }
                    }

                    // Going from an entry row to one of its own sub-entries, the first sub-entry
                    // row is used.
                    if (fireEntity is EntityElement.EntryEntity && field.Entity is EntityElement.SubEntryEntity && StringUtils.EqualsIgnoreCase(((EntityElement.SubEntryEntity)field.Entity).ParentEntityKey, fireEntity.Key))
                    {
                        DynamicObjectCollection rows = fireDataEntity.DataEntity[field.Entity.EntryName] as DynamicObjectCollection;
                        if (rows != null && rows.Count > 0)
                        {
                            fieldDataEntity = rows[0];
                        }
                    }
                    else if (fireEntity is EntityElement.SubEntryEntity && StringUtils.EqualsIgnoreCase(((EntityElement.SubEntryEntity)fireEntity).ParentEntityKey, field.EntityKey))
                    {
                        // Going from a sub-entry row to its parent entry, the parent object is
                        // used; any other pairing leaves the result null.
                        fieldDataEntity = fireDataEntity.DataEntity.Parent as DynamicObject;
                    }
                }

            }
            return fieldDataEntity;
        }
    }
}
