/*
 * Copies a set of source rows into a target collection as new rows with freshly allocated primary
 * keys, recording one AllocateInfo per copied row and sub-row so each source-to-destination
 * pairing can be stored. Deal clones each row in ToDealObjs, assigns ids from a SequenceReader and
 * appends the clone to TargetCollection. When the current entity is an entry entity, Deal then
 * repeats the id assignment for each child sub-entity and lets CurSetter fill lookup fields.
 * Finally DealDetails reads the base data control policy for the destination's create and use
 * organizations and writes the configured fields on the new rows through CurSetter.
 * TargetCollection and Ctx must be set before Deal runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 实体新增反写信息
    /// </summary>
    internal class EntityAllcationAddInfo : EntityAllocationInfo
    {
        /// <summary>
        /// Number of entry ids to request; Deal adds the current ToDealObjs count to it, so the
        /// value builds up across repeated Deal calls on one instance.
        /// </summary>
        private int pkCount;

        /// <summary>
        /// 集合反写对象(新数据插入到Targetobjs中)
        /// </summary>
        public List<DynamicObject> ToDealObjs
        {
            get
            {
                return this._toDealObjs;
            }
        }

        /// <summary>
        /// 反写目标集合
        /// </summary>
        public DynamicObjectCollection TargetCollection
        {
            // Collection the clones are appended to; Deal uses it without a null check, and
            // DealDetails takes its item type from it.
            get;
            set;
        }

        /// <summary>
        /// Clones made by the latest Deal run; DealDetails applies policy values only to these
        /// rows, not to rows already in TargetCollection.
        /// </summary>
        private List<DynamicObject> NewTargetObjs
        {
            get;
            set;
        }

        /// <summary>
        /// 对应的EntryId
        /// </summary>
        public string EntryId
        {
            // Written as HeadSourceId on every AllocateInfo this instance creates, for main rows
            // and sub-rows alike.
            get;
            set;
        }

        private OrganizationService orgService = new OrganizationService();

        private List<DynamicObject> _toDealObjs = new List<DynamicObject>();

        public Context Ctx
        {
            get;
            set;
        }

        public override void ClearUselessFields()
        {
            base.ClearUselessFields();
        }

        /// <summary>
        /// Stops early, leaving the new rows as cloned, when there is no destination object, no new
        /// rows, no control policy for the create organization, or no policy entry for the use
        /// organization. Both organization ids are read from CurSetter.DestObj through the form's
        /// create-org and use-org fields.
        /// </summary>
        private void DealDetails()
        {
            if (CurSetter.DestObj == null)
            {
                return;
            }
            if(this.NewTargetObjs == null)
            {
                return;
            }
            if(this.NewTargetObjs.Count == 0)
            {
                return;
            }
            Form fromInfo = BusinessInfomation.GetForm();
            string createOrgFieldKey = fromInfo.CreateOrgFieldKey;
            OrgField createOrgField = BusinessInfomation.GetField(createOrgFieldKey) as OrgField;
            string useOrgFieldKey =fromInfo.UseOrgFieldKey;
            OrgField useOrgField = BusinessInfomation.GetField(useOrgFieldKey) as OrgField;
            long createOrgId = createOrgField.RefIDDynamicProperty.GetValue<long>(CurSetter.DestObj);
            long useOrgId =useOrgField.RefIDDynamicProperty.GetValue<long>(CurSetter.DestObj);
            // The returned policy is keyed by use organization id; each value holds rows naming a
            // field key and a control type for this form.
            Dictionary<long, DynamicObjectCollection> sourceOrgs = orgService.GetBaseDataControlPolicyDObj(this.Ctx, createOrgId, BusinessInfomation.GetForm().Id);
            if(sourceOrgs == null)
            {
                return;
            }
            DynamicObjectCollection basedataOrgEntry;
            if(!sourceOrgs.TryGetValue(useOrgId, out basedataOrgEntry))
            {
                return;
            }
            DealDetails(basedataOrgEntry, fromInfo);
        }

        /// <summary>
        /// Applies each policy row to every new row. A field is skipped when it is unknown to the
        /// business info, has no dynamic property, is the number, use-org or create-org field, or
        /// is not on the current entity (compared ignoring case). Control type 3 copies the value;
        /// type 2 uses FDEFAULTVALUE when it is non-empty and the value otherwise; any other type
        /// leaves the field unchanged.
        /// </summary>
        private void DealDetails(DynamicObjectCollection basedataOrgEntry, Form curFrom)
        {
            // The value written for types 3 and 2 is read from this freshly created row of the
            // target collection's item type, not from any source row.
            DynamicObject srcObj = new DynamicObject(this.TargetCollection.DynamicCollectionItemPropertyType);
            HashSet<string> fields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Field field in this.CurEntity.Fields)
            {
               fields.Add(field.Key);
            }
            foreach (DynamicObject entryRowObj in basedataOrgEntry)
            {
                string fKey = entryRowObj["FKEY"] as string;
                int fcontrollType = Convert.ToInt32(entryRowObj["FCONTROLTYPEID"]);
                Field curField = BusinessInfomation.GetField(fKey);
                if(curField == null || curField.DynamicProperty == null 
                    || curField.Key == curFrom.NumberFieldKey
                    || curField.Key == curFrom.UseOrgFieldKey
                    || curField.Key == curFrom.CreateOrgFieldKey
                    || !fields.Contains(fKey))
                {
                    continue;
                }
                object curValue = curField.DynamicProperty.GetValue(srcObj);
                foreach (DynamicObject targetObj in NewTargetObjs)
                {
                    switch (fcontrollType)
                    {
                        case 3: //同步
                            CurSetter.SetValue(targetObj, curValue, curField);
                            break;
                        case 2: //初始值
                            {
                                string defaultVal = entryRowObj["FDEFAULTVALUE"] as string;
                                // Example: an FDEFAULTVALUE of "A" writes "A" to every new row; a
                                // null or empty default falls back to the value read from srcObj.
                                if (ObjectUtils.IsNullOrEmpty(defaultVal))
                                {
                                    CurSetter.SetValue(targetObj, curValue, curField);
                                }
                                else
                                {
                                    CurSetter.SetValue(targetObj, defaultVal, curField);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            
        }

        /// <summary>
        /// 处理新数据
        /// </summary>
        public override void Deal()
        {
            SequenceReader entryPkCreater = new SequenceReader(Ctx);
            this.pkCount += this._toDealObjs.Count;
            // With nothing to copy, Deal returns before touching NewTargetObjs, the allocation
            // list or DealDetails.
            if (pkCount == 0)
            {
                return;
            }
            // Example: two rows in ToDealObjs request two ids; the first clone gets entryPkIds[0],
            // the second entryPkIds[1].
            object[] entryPkIds = AllocateUtils.GetEntrysPKIDs(entryPkCreater, this.CurEntity, this.pkCount);
            int index = 0;
            string formId = this.BusinessInfomation.GetForm().Id;
            Dictionary<object, DynamicObject> sourceObject2DestObjs = new Dictionary<object, DynamicObject>();
            this.NewTargetObjs = new List<DynamicObject>();
            foreach (DynamicObject sourceObj in this._toDealObjs)
            {
                // Overwriting Id gives the clone its own key; the AllocateInfo below pairs the
                // source Id with this new Id for the entity's table.
                DynamicObject newObj = OrmUtils.Clone(sourceObj,false, true) as DynamicObject;
                newObj["Id"] = entryPkIds[index++];
                sourceObject2DestObjs.Add(sourceObj, newObj);
                this.TargetCollection.Add(newObj);
                this.NewTargetObjs.Add(newObj);
                this._lstAllocateInfo.Add(new AllocateInfo()
                {
                    AllocateDate = DateTime.Now,
                    EntryId = SequentialGuid.NewGuid().ToString().Replace("-", ""),
                    AllocatorId = this.Ctx.UserId,
                    DestId = newObj["Id"].ToString(),
                    FormId = formId,
                    HeadSourceId = this.EntryId,
                    TableName = this.CurEntity.TableName,
                    SourceId = sourceObj["Id"].ToString()
                });
            }

            // For a non-entry entity Deal returns here, so lookup filling, sub-entry ids and
            // DealDetails do not run.
            EntryEntity entryEntity = this.CurEntity as EntryEntity;
            if (entryEntity == null)
            {
                return;
            }
            //反写关联字段的插补。
            CurSetter.DealILookUpField(CurEntity as EntryEntity, this.NewTargetObjs);
            // Each child sub-entity gets one batch of ids sized by the total sub-rows across all
            // source rows, and subIndex walks that batch across all parents. Example: source rows
            // with 2 and 3 sub-rows request 5 ids; the first clone's sub-rows take ids 0 and 1,
            // the second's take 2, 3 and 4.
            foreach (SubEntryEntity subEntryEntity in entryEntity.ChildEntitys)
            {
                //先判断总数
                int total = 0;
                int subIndex = 0;
                foreach (DynamicObject obj in this._toDealObjs)
                {
                    DynamicObjectCollection subEntrys = obj[subEntryEntity.DynamicProperty] as DynamicObjectCollection;
                    total += subEntrys.Count;
                }
                if (total == 0)
                {
                    continue;
                }
                object[] subEntryPkIds = AllocateUtils.GetEntrysPKIDs(entryPkCreater, subEntryEntity, total);
                index = 0;
                foreach (DynamicObject sourceObj in this._toDealObjs)
                {
                    DynamicObject targetObj = sourceObject2DestObjs[sourceObj];
                    DynamicObjectCollection sourceSubs = sourceObj[subEntryEntity.DynamicProperty] as DynamicObjectCollection;
                    DynamicObjectCollection targetSubs = targetObj[subEntryEntity.DynamicProperty] as DynamicObjectCollection;
                    foreach (var subEntryOfTargetObj in targetSubs)
                    {
                        subEntryOfTargetObj["Id"] = subEntryPkIds[subIndex++];
                        // Pairs a cloned sub-row with the source sub-row at the same position,
                        // which relies on the clone keeping the source's sub-row order and count.
                        DynamicObject sourceSubObj = sourceSubs[targetSubs.IndexOf(subEntryOfTargetObj)];
                        this._lstAllocateInfo.Add(new AllocateInfo()
                        {
                            AllocateDate = DateTime.Now,
                            EntryId = Guid.NewGuid().ToString(),
                            AllocatorId = this.Ctx.UserId,
                            DestId = subEntryOfTargetObj["Id"].ToString(),
                            FormId = formId,
                            HeadSourceId = this.EntryId,
                            TableName = subEntryEntity.TableName,
                            SourceId = sourceSubObj["Id"].ToString()
                        });
                    }
                    CurSetter.DealILookUpField(subEntryEntity, targetSubs.ToList());
                }
            }
            // Runs last, so the policy values are written after cloning and lookup filling.
            this.DealDetails();
            return;
        }
    }
}
