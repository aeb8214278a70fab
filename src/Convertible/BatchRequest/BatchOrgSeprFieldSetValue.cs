/*
 * Maps base-data references in a batch from source ids to the ids that belong to a use
 * organization. Requests are grouped first by field and then by the use organization read from the
 * request's row or its parent, and each group resolves all its source ids with one SQL query. The
 * query self-joins the base-data table on the master id column and keeps target rows of that
 * organization whose FDocumentStatus is 'C' and FFORBIDSTATUS is 'A'. The matched id is written
 * into the field's ref id property, and a source id without a match raises a KDBusinessException
 * naming the record and organization. The file also defines the request types used here and by the
 * decimal rounding batch.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Kingdee.BOS.App.Core.Convertible.BatchRequest
{
    public class BatchOrgSeprFieldSetValue
    {
        private List<OrgSeprFieldSetValueRequest> _requests;

        public BusinessInfo BusinessInfo { get; set; }

        public BatchOrgSeprFieldSetValue()
        {
            this._requests = new List<OrgSeprFieldSetValueRequest>();
        }

        public void RegisterSetValueRequest(OrgSeprFieldSetValueRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            this._requests.Add(request);
        }

        public void SetRefIdValue(Context context)
        {
            //会是一个，也可能有多个，要看转换规则中的设置
            //属于同一个资料类 + 目标对象结构 + 组织的分组
            OrgSeprFieldSetValueRequest[] gArr;
            // Groups by the BaseDataField instance, one group per registered field; the Select is
            // an identity projection.
            var groups = this._requests.ToLookup((r) => r.Field).Select(g => g);
            List<BaseDataIdRelation> ids;
            BaseDataIdRelation relation = null;
            long useOrgId = 0;
            long[] sourceIds;
            var lookupObject = default(LookUpObject);
            foreach (var group in groups)
            {
                lookupObject = group.Key.LookUpObject;
                // GetUserOrgId throws when the organization field is missing or its value is 0.
                // Groups handled earlier in the loop may already have been written when that
                // happens.
                foreach (var g in group.ToLookup((t) => this.GetUserOrgId(this.BusinessInfo,t)))
                {
                    useOrgId = g.Key;
                    sourceIds = g.Select((t) => t.SourceRefId).ToArray();
                    //再获取源映射到指定组织对应的内码
                    ids = this.GetIdOfTargetOrg(context, lookupObject, useOrgId, sourceIds);
                    foreach (var request in g)
                    {
                        //找到
                        relation = ids.Where((t) => request.SourceRefId == t.SId).FirstOrDefault();
                        if (relation == null)
                        {
                            // ShowMessage throws in both of its branches, so the assignment below
                            // runs only when a relation was found.
                            ShowMessage(context, this.BusinessInfo, request.Field, useOrgId, request.SourceRefId);
                        }
                        request.TargetRefId = relation.TId;
                        request.SetRefIdValue();
                    }
                }
            }
        }

        private List<BaseDataIdRelation> GetIdOfTargetOrg(Context context, LookUpObject lookUpObject, long useOrgId, long[] ids)
        {
            // Table and column names come from the lookup metadata of the referenced base data.
            var tableName = lookUpObject.TableName;
            var primaryKeyField = lookUpObject.PkFieldName;
            var masterKeyField = lookUpObject.MasterIdFieldName;
            var orgfield = lookUpObject.OrgFieldName;

            // Alias a is the source row and b is a row with the same master id in the target
            // organization. The group by removes duplicate SId/TId pairs.
            var sql = @"select a.{1} SId, b.{1} TId from {0} a 
	                        inner join {0} b on a.{2} = b.{2}
	                        where b.FDocumentStatus='C' and b.FFORBIDSTATUS='A' and b.{3} = {4} and a.{1} in ({5})
                            group by a.{1}, b.{1}";
            // Ids are joined with commas; the list is never empty, because every lookup group
            // holds at least one request.
            sql = string.Format(sql, tableName, primaryKeyField, masterKeyField, orgfield, useOrgId, string.Join(",",ids));
            var rows = DBUtils.ExecuteDynamicObject(context, sql, null, null, CommandType.Text);
            return rows.Select((t) => new BaseDataIdRelation(t)).ToList();
        }


        private static void ShowMessage(Context context, BusinessInfo businessInfo,BaseDataField targetField, long orgId, object sid)
        {
            // Loads the source record only to build a readable message; every path through this
            // method throws.
            var svc = ServiceHelper.GetService<IViewService>();
            //对应的特殊组织对应数据禁用、未审核或不存在
            var targetData = svc.LoadSingle(context,sid,targetField.RefFormDynamicObjectType);
            var orgField = businessInfo.MainOrgField;
            // A field-specific OrgFieldKey overrides the form's main organization field, the same
            // rule GetUserOrgId applies.
            if (!string.IsNullOrWhiteSpace(targetField.OrgFieldKey))
            {
                orgField = businessInfo.GetField(targetField.OrgFieldKey) as OrgField;
            }
            var objOrg = svc.LoadSingle(context, orgId, orgField.RefFormDynamicObjectType);

            // When the source record itself cannot be loaded, the message shows the raw id.
            if (targetData == null)
            {
                var msg = ResManager.LoadKDString("{0}内码=“{1}”,在组织({2})中禁用、未审核或不存在。", "002002030007702", SubSystemType.BASE);
                throw new KDBusinessException("###",
                    string.Format(msg,
                        targetField.Name, sid,
                        objOrg["Name"]));
            }
            else
            {
                var msg = ResManager.LoadKDString("{0}:{1},在{2}中禁用、未审核或不存在。", "002002030007705", SubSystemType.BASE);
                var objName = targetData["Name"].ToString();
                // A blank name falls back to Number. Otherwise a differing number is appended, so
                // Name "Steel" and Number "M01" give "Steel(M01)".
                if (string.IsNullOrWhiteSpace(objName) && targetData.DynamicObjectType.Properties.ContainsKey("Number"))
                {
                    objName = targetData["Number"].ToString();
                }
                else if (targetData.DynamicObjectType.Properties.ContainsKey("Number") && !ObjectUtils.IsNullOrEmpty(targetData["Number"]) 
                    && !targetData["Name"].ToString().Equals(targetData["Number"].ToString()))
                {
                    objName = string.Format("{0}({1})", objName, targetData["Number"]);
                }
                throw new KDBusinessException("###",
                    string.Format(msg,
                        targetField.Name,
                        objName,
                        objOrg["Name"]));
            }
            
        }

        private long GetUserOrgId(BusinessInfo businessInfo,OrgSeprFieldSetValueRequest request)
        {
            var idVal = (object)0;
            var field = request.Field;
            var orgField = businessInfo.MainOrgField;
            if (!string.IsNullOrWhiteSpace(field.OrgFieldKey))
            {
                orgField = businessInfo.GetField(field.OrgFieldKey) as OrgField;
            }
            if (orgField == null)
            {
                throw new KDBusinessException("###",
                    string.Format(
                        ResManager.LoadKDString("“{0}”的没有指定使用组织，请修改设计器。",
                        "002002030007708", SubSystemType.BASE),
                    field.Name));
            }

            // If the organization field is on the same entity, it is read from the request's row;
            // otherwise it is read from the row's parent object.
            if (orgField.Entity == field.Entity)
            {
                idVal = orgField.RefIDDynamicProperty.GetValue(request.EntityObject);
            }
            else
            {
                idVal = orgField.RefIDDynamicProperty.GetValue(request.EntityObject.Parent as DynamicObject);
            }
            // 0 means the organization has not been filled yet; the message suggests giving it an
            // initial value or mapping it before this field.
            if (Convert.ToInt64(idVal) == 0)
            {
                throw new KDBusinessException("###",
                    string.Format(
                        ResManager.LoadKDString("“{0}”的使用组织“{1}”为空，请赋“{1}”初始值，或调整“{0}”与“{1}”的映射顺序。", "002002030007711", SubSystemType.BASE),
                        field.Name, orgField.Name)); 
            }
            return Convert.ToInt64(idVal);
        }

        /// <summary>
        /// 基础资料内码对应关系结构
        /// </summary>
        private class BaseDataIdRelation
        {
            /// <summary>
            /// Expects the SId and TId column aliases produced by the query in GetIdOfTargetOrg.
            /// </summary>
            public BaseDataIdRelation(DynamicObject obj)
            {
                this.SId = Convert.ToInt64(obj["SId"]);
                this.TId = Convert.ToInt64(obj["TId"]);
            }
            public long SId { get; private set;}

            public long TId { get; private set; }
        }
    }


    /// <summary>
    /// 设置值的参数
    /// </summary>
    public class SetValueRequest
    {
        /// <summary>
        /// 要设置的元数据属性
        /// </summary>
        public DynamicProperty property { get; set; }

        /// <summary>
        /// 宿主动态对象
        /// </summary>
        public DynamicObject DataObject { get; set; }
        /// <summary>
        /// 新值
        /// </summary>
        public object NewValue { get; set; }

        

        /// <summary>
        /// Writes NewValue into DataObject through property; both must be set before the call.
        /// </summary>
        public void SetValue()
        {
            this.property.SetValue(this.DataObject, this.NewValue);
        }
    }

    /// <summary>
    /// 批量设置数量类型字段的值结构
    /// int decimal
    /// </summary>
    internal class DecimalFieldSetValueRequest : SetValueRequest
    {
        /// <summary>
        /// 数量，金额，
        /// </summary>
        public DecimalField DecimalField { get; set; }
 
        /// <summary>
        /// 原来的值
        /// </summary>
        public decimal OldValue { get; set; }

        /// <summary>
        /// 对应的Entity
        /// </summary>
        public ExtendedDataEntity ExtEntity { get; set; }

    }

    /// <summary>
    /// 批量设置 BaseData 性质的内码待结构
    /// </summary>
    public class OrgSeprFieldSetValueRequest
    {
        /// <summary>
        /// 对于的字段
        /// </summary>
        public BaseDataField Field { get; set; }

        /// <summary>
        /// 源单的内码
        /// </summary>
        public long SourceRefId { get; set; }

        /// <summary>
        /// 目标单的内码
        /// </summary>
        public long TargetRefId { get; set; }

        /// <summary>
        /// 对应的动态数据体
        /// </summary>
        public DynamicObject EntityObject { get; set; }

        /// <summary>
        /// Called by the batch only after TargetRefId has been resolved for the request's
        /// organization.
        /// </summary>
        public void SetRefIdValue()
        {
            this.Field.RefIDDynamicProperty.SetValue(this.EntityObject, this.TargetRefId);
        }
    }
}
