/*
 * Blocks the deletion of tree nodes that still have child nodes. Validate runs one SQL query that
 * joins the header table to itself, matching each row's FParentID column to the keys of the nodes
 * being deleted, and fetches the parent's localized name. Every node that turns up as a parent
 * gets an E1 error naming it.
 */
using System;
using System.Linq;
using System.Text;

using System.Reflection;


using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FormValidationElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>
    /// 高级树型数据删除校验器。
    /// 作用：防止在树形结构中直接删除带有下级的节点。
    /// 
    /// </summary>
    public class CheckCanDeleteTVRelationValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            var bi = validateContext.BusinessInfo;
            // Entity 0's table serves as both the child side a and the parent side b of the self
            // join.
            var eNo = bi.GetEntity(0).TableName;

            var pkFieldName = bi.GetForm().PkFieldName;
            var parenFieldtName = bi.GetField("FParentID").FieldName;

            string ids = "";
            foreach (var item in dataEntities)
            {
                if (ids != "")
                {
                    ids += ",";
                }
                // Each Id is quoted with any inner quotes doubled, building a list such as
                // '10','11' for the IN clause.
                ids += string.Format("'{0}'", item["Id"].ToString().Replace("'", "''"));
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("SELECT a.{0}, c.FName ", parenFieldtName));
            sb.AppendLine(string.Format("FROM {0} a ", eNo));

            sb.AppendLine(string.Format("Inner join {0}  b on (a.{1} = b.{2} ) ", eNo, parenFieldtName, pkFieldName));
            // The name shown is the parent's (b), from the _L table in the user's locale. A parent
            // with no name in that locale is still kept, so it still fails this check.
            sb.AppendLine(string.Format("Left join {0}_L c on (b.{1} = c.{1} AND c.FLocaleID = {2}) ", eNo,
                pkFieldName,
                ctx.UserLocale.LCID));
            sb.AppendLine(string.Format(" WHERE b.{0} IN (", pkFieldName) + ids + ")");

            // Holds one element per child row, so a parent with two children appears twice, each
            // time with the parent's id and name.
            var recordObj = DBUtils.ExecuteEnumerable(ctx, sb.ToString())
            .Select(p => new
            {
                ParentID = DBReaderUtils.GetValue<object>(p, 0),
                Name = DBReaderUtils.GetValue<string>(p, 1)
            }).ToList();

            var field = validateContext.BusinessInfo.GetBillNoField();
            foreach (ExtendedDataEntity row in dataEntities)
            {
                // Only the first child row is needed, because its Name is the parent's name and is
                // the same for every child of that parent.
                var d = recordObj.Where(p =>
                    p.ParentID.Equals(row["Id"]))
                    .FirstOrDefault();
                if (d != null)
                {
                    // The bill number becomes the error title; it stays empty when the form has no
                    // bill number field, the entity lacks that property, or the value is null or
                    // DBNull.
                    string strBillNo = string.Empty;
                        if (field != null && row.DataEntity.DynamicObjectType.Properties.ContainsKey(field.PropertyName))
                        {
                        if (row.DataEntity[field.PropertyName] == null
                                || row.DataEntity[field.PropertyName] is DBNull)
                            {
                                strBillNo = string.Empty;
                            }
                            else
                            {
                            strBillNo = row.DataEntity[field.PropertyName].ToString();
                            }
                        }
                    // The error is keyed to the bill number field when one exists and carries the
                    // validator's configured Level.
                    validateContext.AddError(row.DataEntity, new ValidationErrorInfo(
                    field != null ? field.Key : "", row.DataEntity["Id"].ToString(),
                         row.DataEntityIndex, row.RowIndex,
                         "E1",
                         string.Format(ResManager.LoadKDString("'{0}'具有下级节点, 禁止删除;", "002002030002068", SubSystemType.BOS), d.Name),
                         strBillNo,
                         Level));
                }
            }
        }
    }
}
