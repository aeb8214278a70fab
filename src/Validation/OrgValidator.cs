/*
 * Checks on save that the user holds a permission in the organization chosen on each data entity.
 * The org field key comes from the form metadata: UseOrgFieldKey for one element type,
 * MainOrgField for the other, and nothing otherwise, in which case no check runs. For each entity,
 * the org id and name are read from that field and the permitted orgs are fetched from
 * IPermissionService for this form. A SimpleWarning E1 error is added when the org is not among
 * them.
 */
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Validation
{
    public class OrgValidator : AbstractValidator
    {
        private const int FormElementType = 400;
        private const int ListElementType = 100;

        public OrgValidator()
        {
            // The constructor sets the timing point to "Save".
            TimingPointString = "Save";
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            string orgFieldKey = this.GetOrgFieldKey(validateContext.BusinessInfo);
            if (string.IsNullOrWhiteSpace(orgFieldKey))
            {
                return;
            }
            foreach (var dataEntitie in dataEntities)
            {
                // Entities for which ExceedErrorCount reports that the limit of 50 is reached are
                // skipped.
                if (validateContext.ExceedErrorCount(dataEntitie, 50))
                {
                    continue;
                }
                this.Validate(dataEntitie, validateContext, ctx, orgFieldKey);
            }
        }

        public void Validate(ExtendedDataEntity dataEntitie, ValidateContext validateContext, Context ctx, string orgFieldKey)
        {
            KeyValuePair<long, string> orgInfo = this.GetOrgInfo(orgFieldKey, dataEntitie);
            // A missing field, a missing value, or an id of zero or less skips the check.
            if (orgInfo.Key <= 0)
            {
                return;
            }
            // The permission list is fetched again for each entity.
            List<long> permissionOrgs = this.GetPermissionOrg(ctx, validateContext.BusinessInfo);
            if (!permissionOrgs.Contains(orgInfo.Key))
            {
                var emsg = ResManager.LoadKDString("当前用户在组织：{0}，下无新增权限，不能保存！", "002002030008206", SubSystemType.BASE);
                // The header key comes from the "Id" property, converted with ToString.
                var headKey = ((DynamicObject)dataEntitie.DataEntity)["Id"].ToString();
                validateContext.AddError(
                    dataEntitie.DataEntity,
                    new ValidationErrorInfo("", headKey, dataEntitie.DataEntityIndex, dataEntitie.RowIndex, "E1",
                        string.Format(emsg, orgInfo.Value), dataEntitie.BillNo, ErrorLevel.SimpleWarning));
            }
        }

        private string GetOrgFieldKey(BusinessInfo businessInfo)
        {
            string orgFieldKey = string.Empty;
            if (businessInfo.GetForm().ElementType == FormElementType)
            {
                orgFieldKey = businessInfo.GetForm().UseOrgFieldKey;
            }
            else if (businessInfo.GetForm().ElementType == ListElementType)
            {
                if (businessInfo.MainOrgField != null)
                {
                    orgFieldKey = businessInfo.MainOrgField.Key;
                }
            }
            return orgFieldKey;
        }
        private KeyValuePair<long, string> GetOrgInfo(string orgFieldKey, ExtendedDataEntity dataEntitie)
        {
            if (string.IsNullOrWhiteSpace(orgFieldKey))
            {
                return new KeyValuePair<long, string>();
            }
            // A key that starts with "F" loses that letter to form the property name, e.g.
            // "FOrgId" becomes "OrgId"; other keys are used unchanged.
            if (orgFieldKey.IndexOf("F") == 0)
            {
                orgFieldKey = orgFieldKey.Substring(1, orgFieldKey.Length - 1);
            }
            if (dataEntitie.DataEntity != null
                && dataEntitie.DataEntity.DynamicObjectType.Properties.ContainsKey(orgFieldKey))
            {
                DynamicObject mainOrg = (DynamicObject)dataEntitie.DataEntity[orgFieldKey];
                if (mainOrg != null)
                {
                    // The referenced org object supplies its "id" as the key and its "Name" as the
                    // display value.
                    return new KeyValuePair<long, string>(Convert.ToInt64(mainOrg["id"]), mainOrg["Name"].ToString());
                }
            }
            return new KeyValuePair<long, string>();
        }
        private List<long> GetPermissionOrg(Context ctx, BusinessInfo BusinessInfo)
        {
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            // Asks the permission service for the orgs in which the current context holds the
            // fixed permission item for this form id.
            return service.GetPermissionOrg(ctx, new BusinessObject { Id = BusinessInfo.GetForm().Id }, "fce8b1aca2144beeb3c6655eaf78bc34");
        }
    }


}
