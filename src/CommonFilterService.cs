/*
 * Implements the filter-scheme service contract by forwarding reads to CommonFilterReadercs and
 * writes to CommonFilterWriter, creating a fresh instance with the caller's context on every call.
 * Only deletion and publishing carry their own logic. DeleteScheme removes quick-view records that
 * point at a scheme and then the scheme itself, both inside one transaction. PublishScheme checks
 * the scheme name, the user's existing quick-view records and a per-user cap, then saves a new
 * BOS_QuickViewScheme record with a computed sequence number. The cap is the constant returned by
 * GetMaxSchemeShowCount.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Contracts;
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Linq;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
    public class CommonFilterService : ICommonFilterService
    {
        /// <summary>
        /// Caps how many schemes a user may publish outside the data-card pool; it is also used as
        /// the starting Seq when nothing has been published yet.
        /// </summary>
        private const int C_MAX_PUBLISHSCHEME_COUNT = 3;

        public FilterMetaData GetFilterMetaData(Context ctx)
        {
            // An empty filter leaves only the reader's built-in input-control-type condition in
            // the WHERE clause.
            return GetFilterMetaData(ctx,"");
        }

        /// <summary>
        /// 根据过滤条件获取过滤元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public FilterMetaData GetFilterMetaData(Context ctx,string filter)
        {
            // A new reader per call means nothing is cached between calls; every call queries the
            // database again.
            CommonFilterReadercs readerService = new CommonFilterReadercs(ctx);
            return readerService.GetFilterMetaData(ctx,filter);
        }

        /// <summary>
        /// 获取指定表单ID的查询方案列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formID"></param>
        /// <returns></returns>
        public List<SchemeEntity> GetSchemeList(Context ctx, string formID)
        {
            CommonFilterReadercs readerService = new CommonFilterReadercs(ctx);
            return readerService.GetSchemeList(ctx, formID);
        }

        /// <summary>
        /// 获取表单查询方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schemeID"></param>
        /// <returns></returns>
        public SchemeEntity GetSchemeData(Context ctx,string schemeID)
        {
            CommonFilterReadercs readerService = new CommonFilterReadercs(ctx);
            return readerService.GetSchemeData(ctx,schemeID);
        }

        /// <summary>
        /// 保存新方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="scheme"></param>
        /// <returns></returns>
        public string SaveScheme(Context ctx, SchemeEntity scheme)
        {
            CommonFilterWriter writerService = new CommonFilterWriter(ctx);
            return writerService.SaveScheme(ctx, scheme);
        }

        /// <summary>
        /// 更新原有方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="scheme"></param>
        /// <returns></returns>
        public string UpdateScheme(Context ctx, SchemeEntity scheme)
        {
            CommonFilterWriter writerService = new CommonFilterWriter(ctx);
            return writerService.UpdateScheme(ctx, scheme);
        }

       
        /// <summary>
        /// 删除方案
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schemeID"></param>
        /// <returns></returns>
        public bool DeleteScheme(Context ctx, string schemeID)
        {
            // Required joins an ambient transaction or starts a new one; if Complete is not
            // reached because a delete throws, both deletions are rolled back together.
            using (KDTransactionScope transaction = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                ViewService viewService = new ViewService();
                DeleteService deleteService = new DeleteService();
                // 删除快捷方案
                var filter = OQLFilter.CreateHeadEntityFilter($"FSchemeID='{(schemeID ?? string.Empty).Replace("'", "''")}'");
                var quickScheme = viewService.Load(ctx, "BOS_QuickViewScheme", SelectorItemInfo.CreateItems("FID"), filter);
                // Deletion is skipped when no quick-view record refers to the scheme; the type of
                // the first loaded record is used for all of them because they come from the same
                // form.
                if (!ListUtils.IsEmpty(quickScheme))
                {
                    deleteService.Delete(ctx, quickScheme.Select(dyn => dyn["Id"]).ToArray(), quickScheme[0].DynamicObjectType);
                }

                // 再删除查询方案
                deleteService.Delete(ctx, "BOS_FilterScheme", new Object[] { schemeID }, null, "");
                transaction.Complete();
            }
            // Returns true whenever no exception was thrown; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// 更新方案自动过滤
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formID"></param>
        /// <param name="schemeId"></param>
        public void UpdateSchemeAutoFilterIn(Context ctx, string formID, string schemeId, bool bAutoFilterIn)
        {
            CommonFilterWriter writerService = new CommonFilterWriter(ctx);
            writerService.UpdateSchemeAutoFilterIn(ctx, formID, schemeId, bAutoFilterIn);
        }

        /// <summary>
        /// 更新方案序号
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strFormId"></param>
        /// <param name="strSchemeId"></param>
        public void UpdateFilterSchemeSeq(Context ctx, string strFormId, string strSchemeId)
        {
            CommonFilterWriter writerService = new CommonFilterWriter(ctx);
            writerService.UpdateFilterSchemeSeq(ctx, strFormId, strSchemeId);
        }
        
        /// <summary>
        /// 发布快捷查询方案
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="schemeEntity">方案实体</param>
        /// <param name="IsH5DataCard">是否发布到数据卡片池标志，默认false</param>
        public void PublishScheme(Context ctx, SchemeEntity schemeEntity, bool IsH5DataCard)
        {
            // 校验是否为默认方案
            if (schemeEntity.Name.Equals(SchemeEntity.DEFAULT_SCHEME_NAME, StringComparison.OrdinalIgnoreCase))
            {
                // The name check ignores case, so any capitalization of the built-in default name
                // is rejected before any record is loaded.
                throw new KDExceptionValidate(string.Empty, 
                    ResManager.LoadKDString("默认方案", "002130000004902", SubSystemType.BOS), 
                    ResManager.LoadKDString("不允许发布默认方案", "002002030032233", SubSystemType.BOS));
            }
            ViewService viewService = new ViewService();
            // 先判断当前用户发布数量是否达到限制
            string dataCardFilter = IsH5DataCard ? "FISH5DataCard='1'" : "(FISH5DataCard<>'1' OR FISH5DataCard IS NULL)";
            // The count covers the current user's records plus those stored with user ID -1,
            // restricted to the same pool as the request and to records that are enabled or have
            // no enable flag.
            var filter = OQLFilter.CreateHeadEntityFilter($"(FUserID={ctx.UserId} OR FUSERID=-1) AND {dataCardFilter} AND (FENABLE='1' OR FENABLE IS NULL)");
            var quickScheme = viewService.Load(ctx, "BOS_QuickViewScheme", SelectorItemInfo.CreateItems("FFORMID", "FSeq"),filter);
            // 发布到IPaaS开发平台时，校验发布数量
            if (!IsH5DataCard)
            {
                // 校验相同业务对象时，不允许重复发布
                if (quickScheme.Any(o => o["FormId_Id"].Equals(schemeEntity.FormID)))
                {
                    // This branch compares form IDs with Equals, which is case-sensitive, while
                    // the data-card branch below ignores case.
                    throw new KDExceptionValidate(string.Empty, ResManager.LoadKDString("业务对象已发布", "002002030037364", SubSystemType.BOS)
                        , ResManager.LoadKDString("该业务对象已发布，不能重复发布。", "002002030037365", SubSystemType.BOS));
                }

                // Example: with three matching records already loaded, 3 >= 3 and publishing
                // fails; records stored with user ID -1 count toward this total as well.
                if (quickScheme.Length >= GetMaxSchemeShowCount())
                {
                    throw new KDExceptionValidate(string.Empty, ResManager.LoadKDString("发布超过限制", "002002030032236", SubSystemType.BOS)
                        , string.Format(ResManager.LoadKDString("每个用户最多可以发布 {0} 个方案。", "002002030033302", SubSystemType.BOS), GetMaxSchemeShowCount()));
                }
            }
            // 发布到数据卡片池时，只校验相同业务对象时不允许重复发布
            else
            {
                // 校验相同业务对象时，不允许重复发布
                if (quickScheme.Any(o =>StringUtils.EqualsIgnoreCase(o["FormId_Id"].ToString(), schemeEntity.FormID)))
                {
                    // Publishing to the data-card pool has no count limit; only a duplicate form
                    // is rejected.
                    throw new KDExceptionValidate(string.Empty, ResManager.LoadKDString("业务对象已发布到数据卡片池", "002002030037366", SubSystemType.BOS)
                        , ResManager.LoadKDString("该业务对象已发布到数据卡片池，不能重复发布。", "002002030037367", SubSystemType.BOS));
                }
            }
            
            MetaDataService metaDataService = new MetaDataService();
            // The form metadata supplies the dynamic object type, so the new record has the same
            // shape as records saved through the form itself.
            FormMetadata metadata = (FormMetadata)metaDataService.Load(ctx, "BOS_QuickViewScheme", true);

            DynamicObjectType dyType = metadata.BusinessInfo.GetDynamicObjectType();
            DynamicObject newScheme = new DynamicObject(dyType);

            newScheme["FormId_Id"] = schemeEntity.FormID;
            newScheme["UserID_Id"] = ctx.UserId;
            newScheme["Name"] = schemeEntity.Name;
            newScheme["SchemeId"] = schemeEntity.SchemeID;
            // With no existing records, Seq starts at the cap (3); otherwise it is one more than
            // the highest loaded Seq, e.g. Seq values 3 and 5 give 6.
            newScheme["Seq"] = quickScheme.Length == 0 ? GetMaxSchemeShowCount() : Convert.ToInt32(quickScheme.Max(d => d["Seq"])) + 1;

            // 标志发布到卡片池
            if (IsH5DataCard)
            {
                // The data-card flag is set only for pool publishing; other records keep the
                // type's default value, which the load filter above treats like a non-pool record.
                newScheme["FISH5DataCard"] = 1;
            }

            SaveService saveService = new SaveService();
            saveService.Save(ctx, new DynamicObject[] { newScheme });
        }

        /// <summary>
        /// 获取界面最大方案显示数量
        /// </summary>
        public int GetMaxSchemeShowCount()
        {
            // Also used in the limit message and as the initial Seq, so changing the constant
            // changes all three.
            return C_MAX_PUBLISHSCHEME_COUNT;
        }
    }
}
