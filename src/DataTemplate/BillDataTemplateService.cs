/*
 * Stores and reads per-user bill data templates. Each template is a row in T_BAS_BillDataTemplate
 * keyed by FID, user and form, holding its serialized settings in FPARAMETERS and a FISDEFAULT
 * flag, with per-locale names in T_BAS_BillDataTemplate_L. Loading wraps the FPARAMETERS text in a
 * BillDataTemplate built on the form's dynamic type. Save runs in a transaction scope that clears
 * other defaults when needed, gives the template a key, rejects duplicate names and writes it.
 * SetDefaultDataTemplate clears and sets the default flag in one batch, and deletion throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Transactions;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.DataTemplate;
using Kingdee.BOS.Core.Bill.DataTemplate;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.DataTemplate
{
    public class BillDataTemplateService : IBillDataTemplateService
    {
        /// <summary>
        /// pkValue must parse as a 64-bit integer or Convert throws; the query also requires the
        /// current user and the form to match, so another user's template id yields no row.
        /// </summary>
        public DynamicObject LoadSingleDataTemplate(Context ctx, string pkValue, BusinessInfo info, string formId)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendFormat("SELECT FPARAMETERS FROM {0} WHERE FUSERID=@FUSERID AND FFORMID=@FFORMID AND FID=@FID", "T_BAS_BillDataTemplate");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            paramList.Add(new SqlParam("@FID", KDDbType.Int64, Convert.ToInt64(pkValue)));

            // The template is built before reading, so a missing row still returns a template,
            // with its Parameters left unset.
            DynamicObject parameters = new DynamicObject(info.GetDynamicObjectType());
            BillDataTemplate billDataTemplate = new BillDataTemplate(parameters);
            using (IDataReader idr = DBUtils.ExecuteReader(ctx, strSQL.ToString(), paramList))
            {
                if (idr.Read())
                {
                    billDataTemplate.Parameters = DBReaderUtils.GetString(idr, "FPARAMETERS");
                }
                idr.Close();
            }
            return billDataTemplate;
        }

        /// <summary>
        /// Unlike LoadSingleDataTemplate, this returns null when the user has no default template
        /// for the form; if several rows are flagged, only the first row read is used.
        /// </summary>
        public DynamicObject LoadDefaultDataTemplate(Context ctx, BusinessInfo info, string formId)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendFormat("SELECT FPARAMETERS FROM {0} WHERE FUSERID=@FUSERID AND FFORMID=@FFORMID AND FISDEFAULT='1'", "T_BAS_BillDataTemplate");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));

            DynamicObject paramNode = new DynamicObject(info.GetDynamicObjectType());
            BillDataTemplate parameters = null;
            using (IDataReader idr = DBUtils.ExecuteReader(ctx, strSQL.ToString(), paramList))
            {
                if (idr.Read())
                {
                    parameters = new BillDataTemplate(paramNode);
                    parameters.Parameters = DBReaderUtils.GetString(idr, "FPARAMETERS");
                }
                idr.Close();
            }
            return parameters;
        }

        public void Save(Context ctx, DynamicObject obj)
        {
            BillDataTemplate billDataTemplate = new BillDataTemplate(obj);
            // All steps share one Required transaction scope, so they join a transaction the
            // caller already has open; an exception from CheckName leaves the scope before
            // Complete is reached.
            using (KDTransactionScope ts = new KDTransactionScope(TransactionScopeOption.Required))
            {
                // Clearing the flag on the user's other templates for the form keeps a single
                // default. It runs before AutoSetPrimaryKey, so it compares against whatever Id
                // the template holds at that moment.
                if (billDataTemplate.IsDefault)
                {
                    StringBuilder strSQL = new StringBuilder();
                    strSQL.AppendFormat("UPDATE {0} SET FISDEFAULT='0' ", "T_BAS_BillDataTemplate");
                    strSQL.Append(" WHERE FFormID = @FFormID AND FUserId = @FUserId AND FID<>@FID");

                    List<SqlParam> paramList = new List<SqlParam>();
                    paramList.Add(new SqlParam("@FFormID", KDDbType.String, billDataTemplate.FormId));
                    paramList.Add(new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId));
                    paramList.Add(new SqlParam("@FID", KDDbType.String, billDataTemplate.Id));
                    DBUtils.Execute(ctx, strSQL.ToString(), paramList);
                }
                SequenceReader reader = new SequenceReader(ctx);
                reader.AutoSetPrimaryKey(new DynamicObject[] { billDataTemplate }, obj.DynamicObjectType);
                // The name check runs once every template, new or existing, has a key.
                CheckName(ctx, billDataTemplate);

                // The write happens only after the name check has passed.
                BusinessDataWriter writer = new BusinessDataWriter(ctx);
                writer.Save(new DynamicObject[] { billDataTemplate });

                // Marks the scope for commit, so the default clearing and the save take effect
                // together.
                ts.Complete();
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException unless obj is a BillDataTemplate instance; only
        /// FPARAMETERS is rewritten, matched by FID alone, with no user or form check.
        /// </summary>
        public void Update(Context ctx, DynamicObject obj)
        {
            BillDataTemplate billDataTemplate = (BillDataTemplate)obj;
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendFormat("UPDATE {0} SET FPARAMETERS=@FPARAMETERS ", "T_BAS_BillDataTemplate");
            strSQL.Append(" WHERE FID=@FID");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FPARAMETERS", KDDbType.String, billDataTemplate.Parameters));
            paramList.Add(new SqlParam("@FID", KDDbType.String, billDataTemplate.Id));
            DBUtils.Execute(ctx, strSQL.ToString(), paramList);
        }

        /// <summary>
        /// There is no FLOCALEID filter, so the new name replaces the name in every locale row of
        /// that template.
        /// </summary>
        public void UpdateTemplateName(Context ctx, string pkValue, string newName)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendFormat("UPDATE {0} SET FNAME=@FNAME WHERE FID=@FID", "T_BAS_BillDataTemplate_L");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FNAME", KDDbType.AnsiString, newName));
            paramList.Add(new SqlParam("@FID", KDDbType.Int64, Convert.ToInt64(pkValue)));
            DBUtils.Execute(ctx, strSQL.ToString(), paramList);
        }

        /// <summary>
        /// Both updates run as one batch: every template of the user for the form is cleared, then the chosen
        /// one is set.
        /// </summary>
        public void SetDefaultDataTemplate(Context ctx, string pkValue, string formId)
        {
            // 1. 全部置为非默认
            List<SqlObject> sqlList = new List<SqlObject>();
            // The clearing statement is scoped by form and current user and must run first, since
            // running it after the second statement would also clear the flag just set.
            sqlList.Add(
                new SqlObject(
                    string.Format("UPDATE {0} SET FISDEFAULT='0' WHERE FFORMID=@FFORMID AND FUSERID=@FUSERID;", "T_BAS_BillDataTemplate"),
                    new List<SqlParam> { new SqlParam("@FFORMID", KDDbType.AnsiString, formId), new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId) }));

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            paramList.Add(new SqlParam("@FID", KDDbType.Int64, Convert.ToInt64(pkValue)));

            // The setting statement matches by form and FID only.
            sqlList.Add(
                new SqlObject(
                    string.Format("UPDATE {0} SET FISDEFAULT='1' WHERE FFORMID=@FFORMID AND FID=@FID", "T_BAS_BillDataTemplate"),
                    paramList));

            DBUtils.ExecuteBatch(ctx, sqlList);
        }

        /// <summary>
        /// Looks for another template on the same form, owned by the current user or stored with
        /// user id -1, whose name in the user's locale equals this template's name. The B.FNAME
        /// condition in WHERE drops rows that have no name in that locale, so the LEFT JOIN acts as
        /// an inner join.
        /// </summary>
        private void CheckName(Context ctx, BillDataTemplate billDataTemplate)
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendFormat("SELECT A.FID "
                    + " FROM {0} A"
                    + " LEFT JOIN {0}_L B ON A.FID=B.FID AND B.FLOCALEID={1}",
                    "T_BAS_BillDataTemplate", ctx.UserLocale.LCID);
            strSQL.Append(" WHERE A.FFormID = @FFormID AND A.FID<>@FID AND (A.FUserId = @FUserId OR A.FUserId=-1) AND B.FNAME=@FNAME");
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FFormID", KDDbType.String, billDataTemplate.FormId));
            paramList.Add(new SqlParam("@FID", KDDbType.String, billDataTemplate.Id));
            paramList.Add(new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId));
            paramList.Add(new SqlParam("@FNAME", KDDbType.String, billDataTemplate.Name.ToString()));
            // An empty string is returned when no row matches, so any non-empty id means the name
            // is taken.
            string id = DBUtils.ExecuteScalar<string>(ctx, strSQL.ToString(), "", paramList.ToArray());
            if (!ObjectUtils.IsNullOrEmpty(id))
            {
                // 已经存在相同的模板名称，请使用其他名称。
                throw new KDBusinessException("", ResManager.LoadKDString("已经存在相同的模板名称，请使用其他名称。", "002002030032429", SubSystemType.BOS));
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, so templates cannot be deleted through this
        /// service.
        /// </summary>
        public void Delete(Context ctx, string Id, BusinessInfo info)
        {
            throw new NotSupportedException();
        }
    }
}
