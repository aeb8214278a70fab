/*
 * Blocks saving or deleting a bill when rows it still holds have already been pushed to downstream
 * bills. InitializeConfiguration runs first: it reloads the form metadata into _businessInfo and
 * records whether the operation is a save, a delete or something else, and Validate does nothing
 * without both. Validate collects the distinct nonzero bill ids, then checks the first link
 * table's entity, then every other head and entry entity, through ValidateIsPush. ValidateIsPush
 * reports pushed bills and removes them from the shared id dictionary, so each bill is reported at
 * most once and the scan stops once none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 是否已经被下推
    /// </summary>
    public class IsPushValidator: AbstractValidator
    {
        /// <summary>
        /// Operation resolved from the validate context; its name is used as the prefix of each
        /// error's bill text.
        /// </summary>
        private FormOperation _formOperation = null;
        /// <summary>
        /// Left at its default, Other, unless the operation is a save or a delete, and Validate
        /// skips every other case.
        /// </summary>
        private IsPushValidator.OpType _opType;
        /// <summary>
        /// Metadata loaded through IMetaDataService in InitializeConfiguration rather than taken
        /// from the context as given; Validate returns at once while it is null.
        /// </summary>
        private BusinessInfo _businessInfo;

        public override void Initialize(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            base.Initialize(dataEntities, validateContext, ctx);
        }

        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);
            if (validateContext.BusinessInfo != null)
            {
                //带有客户化扩展的业务对象，无法在这获取对应的客户化扩展表单的信息
                this.EntityKey = validateContext.BusinessInfo.GetEntity(0).Key;
                IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
                // The form's first entity is taken as the validator's entity, and the full
                // metadata is loaded again by form id.
                _businessInfo = ((FormMetadata)service.Load(ctx, validateContext.BusinessInfo.GetForm().Id, true)).BusinessInfo;
            }

            // With no business info, no operation is resolved and _opType stays Other.
            _formOperation = validateContext.BusinessInfo?.GetForm().GetOperation(validateContext.OperationNumber);
            if (_formOperation != null)
            {
                //这里只针对删除和保存操作处理
                if (_formOperation.OperationId == FormOperation.Operation_Save)
                {
                    //保存：单据体的任何修改
                    _opType = OpType.Save;
                    // Returning here keeps a save from also being tested against the delete id.
                    return;
                }

                if (_formOperation.OperationId == FormOperation.Operation_Delete)
                {
                    //删除整行
                    _opType = OpType.Delete;
                }
            }
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // The checks below need metadata and a save or delete operation.
            if (this._businessInfo == null)
                return;

            if (this._opType == OpType.Other)
                return;

            if (this._businessInfo.GetForm().PkFieldType == EnumPkFieldType.ZFC)
            {
                return;
            }

            if (dataEntities == null || dataEntities.Length == 0)
                return;

            string errMessage = ResManager.LoadKDString("不允许删除已经下推的数据行", "002002030029043", SubSystemType.BOS);

            //提取数据包中的内码
            var dctDataEntities = new System.Collections.Generic.Dictionary<long, ExtendedDataEntity>();
            foreach (var dataEntity in dataEntities)
            {
                // The first property of each data entity is read as the bill id; an id of 0 is
                // skipped, and for a duplicate id the first data entity wins.
                long id=Convert.ToInt64(dataEntity.DataEntity[0]);
                if(id==0)
                    continue;

                if (!dctDataEntities.ContainsKey(id))
                {
                    dctDataEntities[id] = dataEntity;
                }
            }

            if (dctDataEntities.Count == 0)
                return;

            // The first link table's parent entity is checked before the others because, if it
            // finds all bills pushed, the per-entry queries below are never run.
            LinkTableSet linkEntitys = _businessInfo.GetForm().LinkSet;

            //先看第一关联表有没有被下推，如果直接被下推了，则重复判断反而会有性能问题
            var firstLinkTabelKey=string.Empty;
            if (linkEntitys != null && linkEntitys.LinkEntitys != null && linkEntitys.LinkEntitys.Count > 0)
            {
                firstLinkTabelKey = linkEntitys.LinkEntitys[0].ParentEntityKey;
                var firstTableEntity = _businessInfo.GetEntity(firstLinkTabelKey);
                if (firstTableEntity != null)
                {
                    ValidateIsPush(validateContext, errMessage, firstTableEntity, dctDataEntities);
                    if (dctDataEntities.Count == 0)
                        return;
                }
            }

            //对除关联表之外的其他表进行分析
            foreach (var entity in _businessInfo.Entrys)
            {
                // Sub-heads and sub-entries are not checked, and the first link entity is skipped
                // because it was checked above.
                if(entity is SubHeadEntity || entity is SubEntryEntity)
                    continue;
                if(entity.Key == firstLinkTabelKey)
                    continue;

                ValidateIsPush(validateContext, errMessage, entity, dctDataEntities);
                if(dctDataEntities.Count==0)
                    break;
            }
        }

        /// <summary>
        /// 检查单据/分录 的下推关系
        /// </summary>
        private void ValidateIsPush(ValidateContext validateContext, string errMessage, Entity entity,
            Dictionary<long, ExtendedDataEntity> dctDataEntities)
        {
            // Each returned id is used as a key of dctDataEntities, so the repository must return
            // ids from the bill-id keys of the list it receives.
            var rows = EntityRowsIsPush(this._businessInfo, entity,dctDataEntities);
            if (rows != null && rows.Count > 0)
            {
                foreach (var row in rows)
                {
                    var dataEntity = dctDataEntities[row];
                    string billInfo =$"{_formOperation.OperationName}：{dataEntity.BillNo}";

                    validateContext.AddError(dataEntity, new ValidationErrorInfo("", row.ToString(), dataEntity.DataEntityIndex, dataEntity.RowIndex,
                        "E5", errMessage, billInfo, ErrorLevel.Error));
                }

                // Removing reported bills means later entities do not query or report them again.
                rows.ForEach(x => dctDataEntities.Remove(x));
            }
        }

        /// <summary>
        /// 检查单据/分录 的下推关系
        /// </summary>
        /// <param name="info">业务对象</param>
        /// <param name="entity">单据头或分录</param>
        /// <param name="dctDataEntities">要检查的内码集合</param>
        /// <returns>被下推的单据或分录内码</returns>
        private List<long> EntityRowsIsPush(BusinessInfo info, Entity entity, Dictionary<long, ExtendedDataEntity> dctDataEntities)
        {
            // Returns the ids the push-history repository reports as pushed for this entity, or an
            // empty list when there is nothing to check.
            var IsPushRows = new List<long>();

            //KEY=单据或分录内码, VALUE=单据内码
            var dctPkSrc = new Dictionary<long, long>();

            // For a head entity, each bill id maps to itself. A save never changes push links at
            // the head level, so it is skipped.
            if (entity is HeadEntity)
            {
                //只支持删除判断，数据保存不判断
                if (this._opType == OpType.Save)
                    return IsPushRows;

                foreach (var id in dctDataEntities.Keys)
                {
                    if (!dctPkSrc.ContainsKey(id))
                        dctPkSrc.Add(id,id);
                }
            }
            else
            {
                // On delete, every entry row stored in the database for these bills is checked. On
                // save, only the rows removed from the collection in this save are checked.
                if (this._opType == OpType.Delete)
                {
                    //查看目标数据包中指定的分录的所有关联ID
                    dctPkSrc = LoadEntityIds(info, entity, dctDataEntities.Keys.ToList());
                }
                else if (this._opType == OpType.Save)
                {
                    //查看目标数据包中指定的分录删除行
                    var document = dctDataEntities.ElementAt(0).Value.DataEntity.DynamicObjectType;
                    // Only the first data entity's type is checked for the entry property; all
                    // bills in the batch are assumed to share that type.
                    var properties = document.Properties.ContainsKey(entity.DynamicProperty.Name);
                    if (!properties)
                    {
                        return IsPushRows;
                    }
                    foreach (var dataItem in dctDataEntities)
                    {
                        var rows = entity.DynamicProperty.GetValue(dataItem.Value.DataEntity) as DynamicObjectCollection;
                        foreach (var row in rows.DeleteRows)
                        {
                            var id = Convert.ToInt64(row[0]);
                            if (id > 0)
                            {
                                //检查此删除的分录行是否已经被下推了
                                if (!dctPkSrc.ContainsKey(id))
                                    dctPkSrc.Add(id, dataItem.Key);

                            }
                        }
                    }
                }
            }

            // Entry-to-bill pairs are regrouped by bill, e.g. {101→1, 102→1, 201→2} becomes
            // {1:[101,102], 2:[201]}.
            if (dctPkSrc.Count == 0)
                return IsPushRows;
            //将内码集合变为跟DB服务交换的格式
            var list = dctPkSrc.GroupBy(x => x.Value)
                .ToDictionary(x => x.Key, x => x.Select(v => v.Key).ToList());

            var bllPush = new BFHisDataRepository(this.Context);

            IsPushRows = bllPush.BillIsPush(
                info.GetForm().Id,
                entity.Key,
                list,
                null);

            return IsPushRows;
        }

        /// <summary>
        /// Queries the bill primary key and this entity's entry key for the given bill ids and
        /// returns a map from entry id to bill id.
        /// </summary>
        private Dictionary<long, long> LoadEntityIds(BusinessInfo info, Entity entity, IEnumerable<long> ids)
        {
            var allIds = new Dictionary<long, long>();

            //单据头/分录没有设置表名，就没有任何意义
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(entity.TableName))
            {
                return allIds;
            }

            QueryBuilderParemeter qparams = new QueryBuilderParemeter();

            //主键
            qparams.FormId = info.GetForm().Id;
            qparams.BusinessInfo = info;
            string pkName = info.GetForm().PkFieldName;
            qparams.SelectItems.Add(new SelectorItemInfo(pkName));

            //分录内码
            string epkName = $"{entity.Key}_{entity.EntryPkFieldName}";
            // The entry key is selected as "<entity key>_<entry pk field>", e.g.
            // "FEntity_FEntryID", and the result property name is cut to its first 29 characters.
            var epkItem = new SelectorItemInfo(epkName);
            //特殊处理原属性名称太长的问题
            if (epkName.Length > 29)
            {
                epkName = epkName.Substring(0, 29);
            }
            epkItem.PropertyName = epkName;
            qparams.SelectItems.Add(epkItem);

            // One id is matched with =, up to ten ids use an inline IN list, and more than ten are
            // passed as the @PKValue table parameter.
            if (ids.Count() == 1)
            {
                qparams.FilterClauseWihtKey = $" {pkName} = {ids.ElementAt(0)} ";
            }
            else if (ids.Count() <= 10)
            {
                qparams.FilterClauseWihtKey = $" {pkName} IN ({string.Join(",", ids)}) ";
            }
            else
            {
                var tmpCardinalityWhere = StringUtils.GetSqlWithCardinality(ids.Distinct().Count(), "@PKValue", 1, true);
                qparams.FilterClauseWihtKey = $" {pkName} IN  " + tmpCardinalityWhere;
                qparams.SqlParams.Add(new SqlParam("@PKValue", KDDbType.udt_inttable, ids.ToArray()));
            }

            QueryService query = new QueryService();
            var dynamicObjectCollection = query.GetDynamicObjectCollection(this.Context, qparams, null);
            foreach (var obj in dynamicObjectCollection)
            {
                // Columns are read by position, bill key first and entry key second. Rows whose
                // entry id is 0 or less are dropped.
                var pkValue = Convert.ToInt64(obj[0]);
                var epkValue = Convert.ToInt64(obj[1]);

                if(epkValue>0)
                    allIds[epkValue] = pkValue;
            }

            return allIds;
        }

        private enum OpType
        {
            Other = 0,

            Save = 1,

            Delete = 2,
        }
    }
}
