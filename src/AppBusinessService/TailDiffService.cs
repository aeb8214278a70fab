/*
 * Before a Save runs its transaction, corrects tail differences between the saved target bills and
 * the source bills they were converted from, and rejects any other operation with an exception.
 * CorrectTailDiff works only when the system parameter FEnableTailDiff is on. It groups the rows
 * of the form's first link entity by conversion rule, and for each usable rule it queries the
 * linked source entry rows and maps every target entry row to its distinct source rows. It then
 * passes that map and the target bill heads to TailDiffHelper.HandlerTailDiff. GetSourceObjs and
 * AddQueryField fill dicFieldAlias, which CorrectTailDiff reads right after them. Problems found
 * for a rule are collected as messages and the next rule is tried.
 */
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Core.Convertible.TailDiffPolicy;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.AppBusinessService
{
    /// <summary>
    /// 尾差服务
    /// </summary>
    public class TailDiffService : AbstractAppBusinessService
    {
        /// <summary>
        /// Receives the service metadata in DoActionBeforeTransaction; it is null when the
        /// configured service is not a TailDiffServiceMeta.
        /// </summary>
        private TailDiffServiceMeta _diffMeta;

        /// <summary>
        /// Maps a source entity or field key to its column alias in the source query. It is rebuilt
        /// for each rule, filled by AddQueryField, and then read by CorrectTailDiff to find the
        /// source entry id column.
        /// </summary>
        private Dictionary<string, string> dicFieldAlias;
        /// <summary>
        /// Set at the start of CorrectTailDiff and used by the private helpers, so those helpers
        /// depend on that call having run first.
        /// </summary>
        private Context _ctx;

        //保存操作之前执行
        public override void DoActionBeforeTransaction(AppServiceNoTransArgs e)
        {
            base.DoActionBeforeTransaction(e);

            _diffMeta = this.FormBusinessService as TailDiffServiceMeta;
            if (StringUtils.EqualsIgnoreCase(this.FormOperation.Operation, "Save"))
            {
                // CorrectTailDiff reports the problems it detects only through its returned
                // result, which is not read here, so those problems do not stop the save.
                this.CorrectTailDiff(this.Context, TailDiffType.AllocDiff, e.DataEntities, this.BusinessInfo);
                return;
            }

            // Any operation other than Save, compared without regard to case, is refused with an
            // exception.
            throw new KDException("TailDiffService", ResManager.LoadKDString("尾差服务只支持保存操作", "00215132030031919", SubSystemType.BASE));
           
        }

      
        /// <summary>
        /// 尾差矫正。入口方法
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="diffType"></param>
        /// <param name="dataEntitis"></param>
        /// <param name="bInfo"></param>
        /// <returns></returns>
        public IOperationResult CorrectTailDiff(Context ctx, TailDiffType diffType, DynamicObject[] dataEntitis, BusinessInfo bInfo)
        {
            _ctx = ctx;
            OperationResult opResult = new OperationResult(dataEntitis);

            StringBuilder errInfo = new StringBuilder();

            // The whole correction is skipped, with a single message, unless this system parameter
            // converts to true.
            object paramValue = SystemParameterService.GetParamterValue(_ctx, 0, 0, "BF_SystemParameter", "FEnableTailDiff", 0);
            if (ObjectUtils.Object2Bool(paramValue))
            {
                //先转换成强类型
                var edSet1 = new ExtendedDataEntitySet();
                edSet1.Parse(dataEntitis, bInfo);

                // Only the form's first link entity is used; its rows carry the rule id and, in
                // SId, the source entry id.
                LinkEntity linkEntity = bInfo.GetForm().LinkSet.LinkEntitys[0];

  
                // 没有关联数据时不需要尾差矫正
                var findLinkEntitys = edSet1.FindByEntityKey(linkEntity.Key);
                if (findLinkEntitys == null || findLinkEntitys.Count() == 0)
                {
                    errInfo.AppendLine(ResManager.LoadKDString("没有关联数据不需要尾差矫正", "00215132030031920", SubSystemType.BASE));
                }
                else
                {
                    ConvertMetaDataService metaDataService = new ConvertMetaDataService(_ctx);

                    // Link rows are grouped by conversion rule because each rule has its own
                    // source form, policies and field maps.
                    var group = findLinkEntitys.GroupBy(x => x.DataEntity["RuleId"]);//先对转换规则Id 分组

               
                    foreach (var item in group)//遍历转换规则
                    {
                        ConvertRuleElement rule = this.GetConvertRule(ObjectUtils.Object2String(item.Key));
                        if (rule == null)
                        {
                            errInfo.AppendFormat(ResManager.LoadKDString("内码为{0}的转换规则不存在", "00215132030031913", SubSystemType.BASE), item.Key).AppendLine();
                            continue;
                        }
                        //第一条记录做为转换默认策略 
                        DefaultConvertPolicyElement defaultPolicy = rule.Policies.First(x => x is DefaultConvertPolicyElement) as DefaultConvertPolicyElement;
                        //默认策略映射的目标单据体要跟关联实体一致
                        if (StringUtils.EqualsIgnoreCase(defaultPolicy.TargetEntryKey, linkEntity.ParentEntityKey) == false)
                        {
                            errInfo.AppendFormat(ResManager.LoadKDString("名称为{0}的转换规则映射的目标单据实体跟关联主实体不一致。", "00215132030031914", SubSystemType.BASE), rule.Name.ToString()).AppendLine();
                            continue;
                        }

                        ConvertTailDiffPolicyElement tailDiffPolicy = rule.Policies.FirstOrDefault(x =>
                        {
                            return x is ConvertTailDiffPolicyElement;
                        }) as ConvertTailDiffPolicyElement;

                        if (tailDiffPolicy == null)
                        {
                            errInfo.AppendFormat(ResManager.LoadKDString("名称为{0}的转换规则没有配置尾差策略", "00215132030031915", SubSystemType.BASE), rule.Name.ToString()).AppendLine();
                            continue;
                        }

                    
                        // Cleared for each rule, so aliases from one source form never carry over
                        // into the next rule's lookups.
                        dicFieldAlias = new Dictionary<string, string>();
                        BusinessInfo sInfo = this.GetBusinessInfo(rule.SourceFormId);

                        IEnumerable<DynamicObject> linkObjs = item.Select(x => x.DataEntity);
                        DynamicObjectCollection sourceObjs = this.GetSourceObjs(sInfo, linkObjs, defaultPolicy, tailDiffPolicy);

                        #region 整合拓展数据
                        // Parents of link rows are target entry rows. A target row with several
                        // link rows appears several times, which only repeats the same dictionary
                        // assignment below.
                        IEnumerable<DynamicObject> linkParentDyns = item.Select(x => x.DataEntity.Parent as DynamicObject);

                        Dictionary<DynamicObject, IEnumerable<DynamicObject>> dic = new Dictionary<DynamicObject, IEnumerable<DynamicObject>>();
                        // The source entry alias is registered only when the default policy names
                        // a source entry, so a rule that maps from the bill head alone is rejected
                        // here.
                        if (dicFieldAlias.ContainsKey(defaultPolicy.SourceEntryKey) == false)
                        {
                            errInfo.AppendLine(ResManager.LoadKDString("只支持单据体尾差矫正", "00215132030031916", SubSystemType.BASE));
                            continue;
                        }
                        string srcEntryPkPropertyName = dicFieldAlias[defaultPolicy.SourceEntryKey];

                        List<DynamicObject> linkParentObjs = new List<DynamicObject>();//关联对象的父对象
                        foreach (var childDyn in linkParentDyns)//就是目标单对象
                        {
                            DynamicObjectCollection coll = childDyn[linkEntity.Key] as DynamicObjectCollection;//获取关联对象

                            // Example: a target row whose link rows have SId 101 and 102 is mapped
                            // to the source rows with entry id 101 or 102, and DistinctBy keeps
                            // one row for each id.
                            IEnumerable<long> srcPkIds = coll.Select(x => ObjectUtils.Object2Int64(x["SId"]));//获取关联对象的上游实体主键
                            IEnumerable<DynamicObject> srcEntryObjs = sourceObjs.Where(x => srcPkIds.Contains(ObjectUtils.Object2Int64(x[srcEntryPkPropertyName])));
                            var dataSource = srcEntryObjs.DistinctBy(x => ObjectUtils.Object2Int64(x[srcEntryPkPropertyName])).ToList();
                            dic[childDyn] = dataSource;

                            //添加父对象
                            DynamicObject parentObject = childDyn.Parent as DynamicObject;
                            if (parentObject != null && linkParentObjs.Contains(parentObject) == false)
                            {
                                linkParentObjs.Add(parentObject);
                            }
                        }
                        #endregion

                        TailDiffHelper tailDiffHelper = new TailDiffHelper();
                        // A false result means nothing under this rule needed correction, and it
                        // is recorded as a message like the other failures.
                        bool ret = tailDiffHelper.HandlerTailDiff(_ctx, diffType, bInfo, sInfo, dic, linkParentObjs, tailDiffPolicy, srcEntryPkPropertyName);//单据体尾差处理特殊处理
                        if (ret == false)
                        {
                            errInfo.AppendFormat(ResManager.LoadKDString("名称为{0}的转换规则下没有需要矫正的数据", "00215132030031917", SubSystemType.BASE), rule.Name.ToString()).AppendLine();
                            continue;
                        }
                    }
                }
            }
            else
            {
                errInfo.AppendLine(ResManager.LoadKDString("需要在参数设置中启用尾差服务", "00215132030031918", SubSystemType.BASE));
            }

            // Any collected message, including the disabled or no-link notices, marks the whole
            // result unsuccessful, with all messages joined in one entry. For example, one missing
            // rule out of two fails the result even if the other rule was corrected.
            if (errInfo.ToString().Length > 0)
            {
                opResult.IsSuccess = false;
                opResult.OperateResult.Add(new OperateResult()
                {
                    Name = ResManager.LoadKDString("尾差处理", "00215132030031921", SubSystemType.BASE),
                    SuccessStatus = false,
                    Message = errInfo.ToString()
                });
            }
            else
            {
                opResult.IsSuccess = true;
            }
            return opResult;
        }

        private DynamicObjectCollection GetSourceObjs(BusinessInfo bInfo, IEnumerable<DynamicObject> linkObjs, DefaultConvertPolicyElement defaultPolicy, ConvertTailDiffPolicyElement tailDiffPolicy)
        {
            // 1、组装查询条件
            List<long> ids = new List<long>();
            foreach (var dyn in linkObjs)
            {
                // SId on each link row holds the source entry primary key, which becomes the query
                // filter.
                long sid = ObjectUtils.Object2Int64(dyn["SId"]);//关联实体的上游实体主键
                ids.Add(sid);
            }

            QueryBuilderParemeter paramter = new QueryBuilderParemeter();
            paramter.FormId = bInfo.GetForm().Id;
            paramter.BusinessInfo = bInfo;
            this.AddQueryField(bInfo, paramter, defaultPolicy, tailDiffPolicy);

            // A source entry key that the source form does not define yields null instead of a
            // query.
            Entity entity = bInfo.GetEntryEntity(defaultPolicy.SourceEntryKey);
            if (entity == null)
            {
                return null;
            }
            // The filter column is the entry key joined to the entry's primary key field name by
            // an underscore, the same alias that AddQueryField selects.
            string field = entity.Key + "_" + entity.EntryPkFieldName;
            Kingdee.BOS.Core.Util.QueryUtil.AddFilter(paramter, field, ids);

            QueryService service = new QueryService();
            var objs = service.GetDynamicObjectCollection(_ctx, paramter);
            return objs;
        }


        private void AddQueryField(BusinessInfo sInfo, QueryBuilderParemeter queryParam, DefaultConvertPolicyElement defaultPolicy, ConvertTailDiffPolicyElement tailDiffPolicy)
        {
            // 添加单据头主键
            Form iForm = sInfo.GetForm();
            string headIdKey = iForm.PkFieldName;
            queryParam.SelectItems.Add(ConvertHelper.CreateSelectItem(headIdKey));
            // The head primary key is registered under the fixed key FBillHead rather than the
            // head entity's key.
            dicFieldAlias["FBillHead"] = headIdKey;

            // 添加单据头单据编号 
            Field numberB = sInfo.GetBillNoField();
            string numberKey;
            // Forms without a bill number field simply leave that column out.
            if (numberB != null)
            {
                numberKey = numberB.Key;
                queryParam.SelectItems.Add(ConvertHelper.CreateSelectItem(numberKey));
                dicFieldAlias[numberKey] = numberKey;
            }

            // 添加单据体主键 
            Entity entity;
            string detailIdkey;
            // This is the only place where the source entry key is recorded in dicFieldAlias, and
            // CorrectTailDiff depends on it.
            if (!string.IsNullOrWhiteSpace(defaultPolicy.SourceEntryKey))
            {
                entity = sInfo.GetEntryEntity(defaultPolicy.SourceEntryKey);
                detailIdkey = entity.Key + "_" + entity.EntryPkFieldName;
                queryParam.SelectItems.Add(ConvertHelper.CreateSelectItem(detailIdkey));
                dicFieldAlias[entity.Key] = detailIdkey;
            }


            // 添加分母因子字段
            bool hasBaseFactor = false;
            foreach (var tailDiffMap in tailDiffPolicy.FieldMaps)
            {

                // Maps that fail ValidFactorConfig add no columns. The dictionary check stops a
                // field shared by several maps from being selected twice, so two maps using the
                // same factor field add it once.
                if (TailDiffHelper.ValidFactorConfig(tailDiffMap))
                {

                    Field tailField = sInfo.GetField(tailDiffMap.SourceTailFieldKey);
                    if (tailField != null && dicFieldAlias.ContainsKey(tailField.Key) == false)
                    {

                        queryParam.SelectItems.Add(ConvertHelper.CreateSelectItem(tailField.Key));
                        dicFieldAlias[tailField.Key] = tailField.Key;
                    }


                    Field factorField = sInfo.GetField(tailDiffMap.SourceFactorFieldKey);
                    if (factorField != null && dicFieldAlias.ContainsKey(factorField.Key) == false)
                    {
                        queryParam.SelectItems.Add(ConvertHelper.CreateSelectItem(factorField.Key));
                        dicFieldAlias[factorField.Key] = factorField.Key;
                    }

                    hasBaseFactor = true;
                }
            }


            // 添加总数量
            if (hasBaseFactor)
            {
                // Base fields are queried only when at least one factor map was valid, and each
                // base map must also pass ValidBaseFatctorConfig.
                foreach (var tailDiffMap in tailDiffPolicy.BaseFieldMaps)
                {
                    if (TailDiffHelper.ValidBaseFatctorConfig(tailDiffMap))
                    {
                        Field factorField = sInfo.GetField(tailDiffMap.SourceFieldKey);
                        if (factorField != null && dicFieldAlias.ContainsKey(factorField.Key) == false)
                        {
                            queryParam.SelectItems.Add(ConvertHelper.CreateSelectItem(factorField.Key));
                            dicFieldAlias[factorField.Key] = factorField.Key;
                        }
                    }
                }
            }

        }



        //获取转换规则
        private ConvertRuleElement GetConvertRule(string ruleId)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(_ctx);
            // A missing rule yields null, which the caller reports as a rule that does not exist.
            ConvertRuleMetaData ruleMetaData = service.GetConvertRule(ruleId, true);
            if (ruleMetaData != null)
            {
                return ruleMetaData.Rule;
            }
            return null;
        }

        private BusinessInfo GetBusinessInfo(string formId)
        {
            var service = new MetaDataService();
            // The loaded metadata is cast directly to FormMetadata before its business info is
            // returned.
            FormMetadata formMetaData = (FormMetadata)service.Load(_ctx, formId, true);
            var iInfo = formMetaData.BusinessInfo;
            return iInfo;
        }
    }

   
}
