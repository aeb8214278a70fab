/*
 * Gives a read-only service over bill data. Each public method creates a new BusinessDataReader
 * for the caller's context and forwards to it, so no state is shared between calls. The overloads
 * differ in how rows are chosen (primary keys, a selector list with an OQL filter, or a
 * query-builder parameter) and in whether the reader's cached path is used. A private helper walks
 * loaded entities and batch-loads the objects that flexible properties refer to.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Collections.Generic;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// 查看服务
	/// </summary>
	public class ViewService : OperationService, IViewService
	{

		#region IViewService 成员

		public virtual DynamicObject LoadSingleNoDirty(Context ctx, object pk, DynamicObjectType type, OperateOption option)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			return reader.LoadSingleNoDirty(pk, type, option);
		}

		/// <summary>
		/// 对应一个页面的数据人口，指定主键、元数据信息，加载单据数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="pk">数据主键</param>
		/// <param name="type">包含单据体，附件等信息</param>
		/// <returns></returns>
		public virtual DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
            // Passes true and a null option; the next overload is identical except that it
            // forwards the caller's option.
            return reader.LoadSingle(pk, type, true, null);
		}

        /// <summary>
        /// 对应一个页面的数据人口，指定主键、元数据信息，加载单据数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="pk">数据主键</param>
        /// <param name="type">可包含单据体，附件等信息</param>
        /// <param name="option">操作选项</param>
        /// <returns></returns>
        public virtual DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, OperateOption option)
        {
            BusinessDataReader reader = new BusinessDataReader(ctx);
            return reader.LoadSingle(pk, type, true, option);
        }

		/// <summary>
		/// Loads one bill by key with the filter applied, using the full BusinessInfo rather than
		/// only a data type.
		/// </summary>
		public virtual DynamicObject LoadSingle(Context ctx, object pk, BusinessInfo businessInfo, OQLFilter ofilter)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			return reader.LoadSingle(pk, businessInfo, ofilter, true);
		}

		/// <summary>
		/// 批量获取DynamicObject
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="pkArray"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public virtual DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			return reader.Load(pkArray, type, true);
		}

		/// <summary>
		/// 批量获取DynamicObject,直接从数据库拿数据
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="pkArray"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public virtual DynamicObject[] Load4Private(Context ctx, object[] pkArray, DynamicObjectType type)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
            // Same arguments as Load but routed to the reader's Load4Private method.
            return reader.Load4Private(pkArray, type, true);
		}

		/// <summary>
		/// 批量获取DynamicObject
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="pkArray"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public virtual DynamicObject[] LoadFromCache(Context ctx, object[] pkArray, DynamicObjectType type)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
            // Always asks for reference data with no option; LoadWithCache below lets the caller
            // choose both, with reference data off by default.
            return reader.LoadWithCache(pkArray, type, true, null);
		}

		/// <summary>
		/// 批量获取DynamicObject
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="formid"></param>
		/// <param name="selector"></param>
		/// <param name="ofilter"></param>
		/// <returns></returns>
		public virtual DynamicObject[] LoadFromCache(Context ctx, string formid, List<SelectorItemInfo> selector, OQLFilter ofilter)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			// Cached counterpart of the Load overload taking a form id, selector list and filter.
			return reader.LoadWithCache(formid, selector, ofilter);
		}

		public virtual DynamicObject[] Load(Context ctx, string formid, List<SelectorItemInfo> selector, OQLFilter ofilter)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			return reader.Load(formid, selector, ofilter);
		}

		/// <summary>
		/// Same as the form-id overload, but with metadata the caller already holds.
		/// </summary>
		public virtual DynamicObject[] Load(Context ctx, BusinessInfo businessInfo, List<SelectorItemInfo> selector, OQLFilter ofilter)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			return reader.Load(businessInfo, selector, ofilter);
		}

		[Obsolete("建议尽可能使用SelectorItemInfo集合参数，以提高sql查询速度")]
		public virtual DynamicObject[] Load(Context ctx, DynamicObjectType type, QueryBuilderParemeter queryParemeter)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			return reader.Load(type, queryParemeter, true);
		}

		[Obsolete("建议尽可能使用SelectorItemInfo集合参数，以提高sql查询速度")]
		public virtual DynamicObject[] LoadFromCache(Context ctx, DynamicObjectType type, QueryBuilderParemeter queryParemeter)
		{
			BusinessDataReader reader = new BusinessDataReader(ctx);
			// Cached counterpart of the obsolete query-builder Load.
			return reader.LoadFromCache(type, queryParemeter, true);
		}
        #endregion

        #region 附属资料处理

        /// <summary>
        /// Expects a non-empty array, since the walker is seeded with the first entity's type. At
        /// each entity level it visits, every flexible property gathers the non-null reference ids
        /// from that level's entities and loads their target objects in one batch.
        /// </summary>
        private void FillFlexFieldValueWhenRead(Context ctx, BusinessInfo info, DynamicObject[] dataEntities)
        {
            // Declared outside the lambda and reassigned for each flexible property, so no ids
            // carry over from one property to the next.
            ForWriteList<Object> ids;
            IDataEntityType flexCpxType = null;
            OrmUtils.DataEntityWalker(dataEntities, dataEntities[0].DynamicObjectType, e =>
            {
                foreach (var flexProperty in GetFlexProperties((DynamicObjectType)e.DataEntityType))
                {
                    ids = new ForWriteList<object>();
                    // Item2.ReferenceTo names the sibling property that holds the reference; that
                    // property is complex, and its ComplexPropertyType is the type to load.
                    IDataEntityProperty hiterEntityProperty = e.DataEntityType.Properties[flexProperty.Item2.ReferenceTo];
                    flexCpxType = ((IComplexProperty)hiterEntityProperty).ComplexPropertyType;
                    foreach (var dataEntity in e.DataEntities)
                    {
                        object referenceId = hiterEntityProperty.GetValue(dataEntity);
                        // Entities with no reference add nothing, so three entities with one null
                        // value give two ids.
                        if(referenceId!=null)
                            ids.Add(referenceId);
                    }

                    // When no entity has a value, no driver is created and no load is issued.
                    if(ids.Count>0)
                    {
                        OLEDbDriver driver = new OLEDbDriver(ctx);
                        CachedLoadReferenceObjectManager referenceObjectManager = new CachedLoadReferenceObjectManager(ctx, flexCpxType, driver, false);
                        referenceObjectManager.Load(ids.ToArray());
                    }

                }
            }, false);
        }

        /// <summary>
        /// Unlike LoadFromCache, the caller decides whether reference data is loaded (off by
        /// default) and may pass an option, which is otherwise null.
        /// </summary>
        public virtual DynamicObject[] LoadWithCache(Context ctx, object[] pkArray, DynamicObjectType dt, bool loadReferenceData = false, OperateOption option = null)
        {
            BusinessDataReader reader = new BusinessDataReader(ctx);
            return reader.LoadWithCache(pkArray, dt, loadReferenceData, option);
        }

        #endregion
    }
}
