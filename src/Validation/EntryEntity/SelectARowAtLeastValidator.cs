/*
 * Requires that, within each data entity, exactly one row has a boolean field set.
 * InitializeConfiguration reads the entity key and field key from the first "entity:field" pair in
 * Validation.Express. Validate then groups the incoming rows by DataEntityIndex and counts the
 * checked rows in each group. It records error E10 against the whole group when the count is not
 * one, and clears E10 otherwise.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Validation.EntryEntity
{
    public class SelectARowAtLeastValidator : SingleFieldValidator
    {
        public override void InitializeConfiguration(ValidateContext validateContext, Context ctx)
        {
            base.InitializeConfiguration(validateContext, ctx);
            // Express needs at least one colon somewhere; a null, empty or colon-free expression
            // stops configuration with an exception.
            if (String.IsNullOrEmpty(Validation.Express)
                || Validation.Express.IndexOf(':') < 0)
            {
                throw new ApplicationException(ResManager.LoadKDString("未配置要进行检查的字段，请先设置检查字段！", "002002030002332", SubSystemType.BASE, new object[0]));
            }
            string[] ValidationKeys = Validation.Express.Split(';');
            if (ValidationKeys.Length > 0)
            {
                // Only the first ';' segment is read, so "FEntity:FIsMain;FOther:FX" gives
                // EntityKey "FEntity" and FieldKey "FIsMain"; if that segment starts with ':' both
                // keys keep their earlier values.
                string keys = ValidationKeys[0];
                if (keys.Length > 0 && keys.IndexOf(':') > 0)
                {
                    EntityKey = keys.Split(':')[0];
                    Validation.FieldKey = keys.Split(':')[1];
                }
            }
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // A warning-level rule does nothing while the context is ignoring warnings.
            if (Validation.LevelId == (int)ErrorLevel.Warning && validateContext.IgnoreWarning)
            {
                return;
            }
            if (dataEntities == null || dataEntities.Length <= 0)
            {
                return;
            }
            Field validateField = GetField(EntityKey, Validation.FieldKey, validateContext.BusinessInfo);

            // Rows that share a DataEntityIndex belong to the same data entity, so each group is
            // checked on its own.
            var groupEntity = dataEntities.GroupBy(p => p.DataEntityIndex).ToList();
            foreach (var items in groupEntity)
            {
                ExtendedDataEntity[] itemArray = items.ToArray();
                // The field value is cast to bool; zero checked rows and two or more both fail,
                // e.g. three rows holding true, false, true give a count of 2.
                if (itemArray.Count(o => (bool)o.DataEntity[validateField.DynamicProperty]) != 1)
                {
                    string headKeyFieldValue = GetHeadPkValue((items.ToArray())[0].DataEntity);
                    validateContext.AddError(
                        itemArray,
                        new ValidationErrorInfo(
                            Validation.DisplayToFieldKey,
                            headKeyFieldValue,
                            items.Key,
                            0,
                            "E10",
                            string.Format(ResManager.LoadKDString("字段[{0}]的值有且只能有一个处于选中状态。", "002002030002359", SubSystemType.BASE), validateField.Name),
                            validateField.Name, Level));
                }
                else
                {
                    // A group that passes has any E10 error on this display field removed from its
                    // rows.
                    validateContext.RemoveError(itemArray, Validation.DisplayToFieldKey, 0, "E10");
                }
            }
        }
    }
}
