/*
 * Checks each bill's entry rows for link generation from a source bill whenever the bill type's
 * parameters require it. Validate reads the bill type parameter form id and finds the form's link
 * entity once. For each bill it then asks GetCtrlType whether every row, at least one row, or no
 * row must be linked. The all-rows and one-row checks walk the rows from GetMainEntryEntity and
 * test the RuleId of each row's first link record; a form with no link entity is reported at once
 * by NoLinkValidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation
{
    public class BillLinkValidator : SingleFieldValidator
    {
        /// <summary>
        /// Set at the start of each Validate call, and every helper adds its errors through it, so
        /// the helpers must only run after that assignment.
        /// </summary>
        private ValidateContext _validateContext;
        /// <summary>
        /// Loaded once per validator instance; message_one and message_all also open the longer
        /// text that NoLinkValidate builds.
        /// </summary>
        private string message_one = ResManager.LoadKDString("单据至少要有一行分录是关联生成。", "002002030018100", SubSystemType.BOS);
        private string message_all = ResManager.LoadKDString("单据的所有分录必须关联生成。", "002002030018094", SubSystemType.BOS);
        private string message_title = ResManager.LoadKDString("关联生成校验","002002030018097", SubSystemType.BOS);
        /// <summary>
        /// Not means no check, All means every main row must be linked, and One means at least one
        /// row must be.
        /// </summary>
        private enum CtrlType { Not, All, One }
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            _validateContext = validateContext;

            BusinessInfo businessInfo = validateContext.BusinessInfo;
            string billTypeParaFormId = businessInfo.GetForm().BillTypePara;
            // Without a bill type parameter form there is nowhere to read IsLink or LinkCtrl from,
            // so no bill is checked.
            if (string.IsNullOrWhiteSpace(billTypeParaFormId))
            {
                return;
            }
            // Looked up once for all bills, and null when the form defines no link entity.
            Entity linkEntity = businessInfo.Entrys.FirstOrDefault(t => t.EntityType == EntityType.LinkEntity);

            CtrlType ctrlType;
            foreach (ExtendedDataEntity extDataEntity in dataEntities)
            {
                ctrlType = GetCtrlType(businessInfo, extDataEntity.DataEntity, billTypeParaFormId);
                if (ctrlType == CtrlType.Not)
                {
                    continue;
                }
                if (linkEntity == null)
                {
                    NoLinkValidate(extDataEntity, ctrlType);
                    // Leaves the loop after the first bill that needs a check, so later bills in
                    // the same call are neither checked nor reported.
                    break;
                }
                if (ctrlType == CtrlType.All)
                {
                    AllLinkValidate(extDataEntity, linkEntity);
                }
                if (ctrlType == CtrlType.One)
                {
                    OneLinkValidate(extDataEntity, linkEntity);
                }
            }
        }

        /// <summary>
        /// Puts the All or One message in front of a note that no link relation is configured, then
        /// reports it against the whole bill with row index 0.
        /// </summary>
        private void NoLinkValidate(ExtendedDataEntity extDataEntity, CtrlType ctrlType)
        {
            string message = ResManager.LoadKDString("且未配置关联关系。", "002002030022577", SubSystemType.BOS);
            if (ctrlType == CtrlType.All)
            {
                message = message_all + message;
            }
            else if (ctrlType == CtrlType.One)
            {
                message = message_one + message;
            }
            _validateContext.AddError(extDataEntity.DataEntity
                    , new ValidationErrorInfo(
                        ""
                        , extDataEntity.DataEntity["Id"].ToString()
                        , extDataEntity.DataEntityIndex
                        , 0
                        , "E5"
                        , message
                        , message_title
                        , ErrorLevel.Error));
        }
        /// <summary>
        /// Reads the bill type id from the field named by the validation's FieldKey, loads that
        /// bill type's parameter object and maps it: IsLink true with LinkCtrl "1" gives All and
        /// "2" gives One. Every other case, including a non bill type field, no parameter object or
        /// no IsLink property, gives Not.
        /// </summary>
        private CtrlType GetCtrlType(BusinessInfo businessInfo, DynamicObject dataEntity, string billTypeParaFormId)
        {
            BillTypeField field = businessInfo.GetField(this.Validation.FieldKey) as BillTypeField;
            if (field == null)
            {
                return CtrlType.Not;
            }
            string billTypeId = Convert.ToString(field.RefIDDynamicProperty.GetValue(dataEntity));
            IBusinessDataService bdService = ServiceHelper.GetService<IBusinessDataService>();
            DynamicObject btp = bdService.LoadBillTypePara(this.Context, billTypeParaFormId, billTypeId, true) as DynamicObject;
            if (btp == null)
            {
                return CtrlType.Not;
            }
            if (!btp.DynamicObjectType.Properties.ContainsKey("IsLink"))
            {
                return CtrlType.Not;
            }
            if ((bool)btp["IsLink"])
            {
                string linkCtrl = Convert.ToString(btp["LinkCtrl"]);
                if (linkCtrl == "1")
                {
                    return CtrlType.All;
                }
                if (linkCtrl == "2")
                {
                    return CtrlType.One;
                }
            }
            return CtrlType.Not;
        }

        /// <summary>
        /// Stops at the first main row whose link records are empty or whose first record has a
        /// blank RuleId, and reports only that row; with rows 0 and 1 linked and row 2 not, one
        /// error with row index 2 is added.
        /// </summary>
        private void AllLinkValidate(ExtendedDataEntity extDataEntity, Entity linkEntity)
        {
            List<DynamicObject> lstEntityData = GetMainEntryEntity(extDataEntity.DataEntity, linkEntity);
            int rowIndex = 0;
            foreach (DynamicObject dataRow in lstEntityData)
            {
                DynamicObjectCollection linkEntryEntity = linkEntity.DynamicProperty.GetValue(dataRow) as DynamicObjectCollection;
                if (linkEntryEntity.Count == 0 || ObjectUtils.IsNullOrEmptyOrWhiteSpace(linkEntryEntity[0]["RuleId"]))
                {
                    _validateContext.AddError(dataRow
                    , new ValidationErrorInfo(
                        ""
                        , dataRow["Id"].ToString()
                        , extDataEntity.DataEntityIndex
                        , rowIndex
                        , "E5"
                        , message_all
                        , message_title, ErrorLevel.Error));
                    break;
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// Returns as soon as one row's first link record has a RuleId. Otherwise it reports the
        /// whole bill with a row index equal to the number of rows checked, so three unlinked rows
        /// give 3, and an empty entry gives 0 and still fails.
        /// </summary>
        private void OneLinkValidate(ExtendedDataEntity extDataEntity, Entity linkEntity)
        {
            List<DynamicObject> lstEntityData = GetMainEntryEntity(extDataEntity.DataEntity, linkEntity);
            int rowIndex = 0;
            foreach (DynamicObject dataRow in lstEntityData)
            {
                DynamicObjectCollection linkEntryEntity = linkEntity.DynamicProperty.GetValue(dataRow) as DynamicObjectCollection;
                if (linkEntryEntity.Count > 0 && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(linkEntryEntity[0]["RuleId"]))
                {
                    return;
                }
                rowIndex++;
            }
            _validateContext.AddError(extDataEntity.DataEntity
                    , new ValidationErrorInfo(
                        ""
                        , extDataEntity.DataEntity["Id"].ToString()
                        , extDataEntity.DataEntityIndex
                        , rowIndex
                        , "E5"
                        , message_one
                        , message_title
                        , ErrorLevel.Error));
        }

        /// <summary>
        /// When the link entity is a sub-entry, its records hang off each row of the parent entry,
        /// so those parent rows are returned; otherwise the bill object itself is the single row
        /// that holds the link records.
        /// </summary>
        private List<DynamicObject> GetMainEntryEntity(DynamicObject dataEntity, Entity linkEntity)
        {
            List<DynamicObject> lstEntityData = new List<DynamicObject>();
            if (linkEntity is SubEntryEntity)
            {
                DynamicObjectCollection entryDatas = ((SubEntryEntity)linkEntity).ParentEntity.DynamicProperty.GetValue(dataEntity) as DynamicObjectCollection;
                lstEntityData.AddRange(entryDatas);
            }
            else
            {
                lstEntityData.Add(dataEntity);
            }
            return lstEntityData;
        }
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            // Binds the validator to the header entity key, so each data entity handed to Validate
            // is a bill header object.
            this.EntityKey = "FBillHead";
        }
    }
}
