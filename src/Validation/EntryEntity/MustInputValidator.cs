/*
 * Checks that each bill (head row) has at least one row in the configured entry entity. If it does
 * not, an error is attached to that bill. If it does, any error this validator set earlier is
 * removed. Entry rows are matched to their bill by DataEntityIndex. Warning-level validations are
 * skipped once the user has chosen to ignore warnings.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation.EntryEntity
{
	/// <summary>
	/// 单据体必填校验
	/// </summary>
	public class MustInputValidator : EntryEntityValidatorBase<MustInputValidation>
	{
		/// <summary>
		/// 是否是实体类型校验
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsEntityValidator
		{
			// This is true only when a MustInputValidation is attached. CheckEntityMustInput does
			// nothing without one.
			get { return this.Validation != null; }
		}

        /// <summary>
        /// 校验当前分录数据包中数据
        /// </summary>
        /// <param name="dataEntities">当前数据包</param>
        /// <param name="validateContext">校验上下文</param>
        /// <param name="ctx">上下文</param>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
			if (Validation.LevelId == 1)
			{
				// 提示级校验，用户选择"忽略提示并保存"后不再执行
				if (validateContext.IgnoreWarning)
				{
					return;
				}
			}

			CheckEntityMustInput(dataEntities, validateContext, ctx);
		}

		/// <summary>
		/// 单据体必填校验
		/// </summary>
		/// <param name="dataEntities">当前数据包</param>
		/// <param name="validateContext">校验上下文</param>
		/// <param name="ctx">上下文</param>
		protected virtual void CheckEntityMustInput(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
		{
			if (!IsEntityValidator)
			{
				return;
			}

			// The entity named by EntityKey supplies the name that goes into the message and onto
			// each error.
			Entity entity = GetEntity(EntityKey, validateContext.BusinessInfo);
			BusinessInfo businessInfo = validateContext.BusinessInfo;
			// First throws if BusinessInfo has no HeadEntity, because every error is keyed to a
			// head row.
			Entity headEntity = businessInfo.Entrys.First((Entity o) => o is HeadEntity);
			// These head rows are the bills that get checked. dataEntities holds only the entry
			// rows being validated.
			ExtendedDataEntity[] headRows = base.ExtendedDataEntitySet.FindByEntityKey(headEntity.Key);
			// A null or empty entry array means every bill fails the check.
			bool hasNoRows = dataEntities == null || !(dataEntities.Length > 0);
			string message = string.Format(ResManager.LoadKDString("分录实体“{0}”是必填项", "002002030008191", SubSystemType.BOS), entity.Name);
			LocaleValue name = entity.Name;
			bool parentNotSet = false;
			// A sub-entry with no parent entity is a setup error. parentNotSet then fails every
			// bill and replaces the message.
			if (entity is SubEntryEntity)
			{
				SubEntryEntity subEntryEntity = (SubEntryEntity)entity;
				if (subEntryEntity.ParentEntity == null)
				{
					parentNotSet = true;
					message = string.Format(ResManager.LoadKDString("{0}的父单据体未设置!", "002002030008188", SubSystemType.BOS), entity.Name);
				}
			}
			foreach (ExtendedDataEntity headRow in headRows)
			{
				if (headRow.DataEntity == null)
				{
					continue;
				}
				string billId = Convert.ToString(headEntity.DynamicObjectType.PrimaryKey.GetValueFast(headRow.DataEntity));
				// Example: with head rows at index 0 and 1 and every entry row carrying
				// DataEntityIndex 0, bill 1 gets the error and bill 0 goes on to the removal.
				if (parentNotSet || hasNoRows || dataEntities.All((ExtendedDataEntity o) => o.DataEntityIndex != headRow.DataEntityIndex))
				{
					validateContext.AddError(headRow.DataEntity, new ValidationErrorInfo(Validation.DisplayToFieldKey, billId, headRow.DataEntityIndex, 0, "MustInputValidator", message, (string)name, Level));
					continue;
				}
				// The removal uses the same field key, row 0 and validator name as AddError, so it
				// clears an error left by an earlier run.
				validateContext.RemoveError(headRow.DataEntity, Validation.DisplayToFieldKey, 0, "MustInputValidator");
			}
		}
	}
}
