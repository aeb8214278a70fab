/*
 * Supplies the contact lists that warning messages send to. The factory maps a form id, matched
 * case-insensitively, to a customer or supplier provider, and returns null for any other form.
 * Both providers read common contact rows for one company in the user's locale, prefer the mobile
 * number over the telephone, and put default consignees at the head of the list.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 监控对象实体提供者工厂类
    /// </summary>
    public class ContractsProviderFactory
    {
        public static IContractsProvider Create(string formId)
        {
            // A null form id throws, while an unknown one returns null, so callers must check the
            // result.
            if (formId == null)
            {
                throw new ArgumentNullException("formId");
            }
            switch (formId.ToUpperInvariant())
            {
                case "BD_CUSTOMER":
                    return new CustomerContractsProvider();
                case "BD_SUPPLIER":
                    return new SupplierContractsProvider ();
                default:
                    return null;
            }
        }
    }
    /// <summary>
    /// 客户联系人提供者
    /// </summary>
    public class CustomerContractsProvider : IContractsProvider
    {
        public List<WarnContractsInfo> GetContractsList(Context ctx, object id)
        {
            // The id is converted through ToString and int.Parse, so a value that is not an
            // integer throws FormatException.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            var list = new List<WarnContractsInfo>();
            var icList = GetContractList(ctx, int.Parse(id.ToString()));
            if (icList != null)
            {
                foreach (DynamicObject ic in icList)
                {
                    // The default flag counts only when the column is not DBNull and its text is
                    // exactly "1". Any other value means a regular contact.
                    var isDefault = (ic["FISDEFAULTCONSIGNEE"] is DBNull ? 0 : (ic["FISDEFAULTCONSIGNEE"].ToString() == "1" ? 1 : 0)) == 1;

                    var name = ic["FNAME"].ToString();
                    var tel = ic["FTEL"].ToString();
                    var mobile = ic["FMOBILE"].ToString();
                    // A non-blank mobile number replaces the telephone, so Tel holds the mobile
                    // whenever one exists.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mobile))
                    {
                        tel = mobile;
                    }
                    if (isDefault)
                    {
                        // Defaults go to index 0. With several defaults, the one read last ends up
                        // first, and regular contacts keep their read order after them.
                        list.Insert(0, new WarnContractsInfo
                        {
                            Name = name,
                            Tel = tel
                        });
                    }
                    else
                    {
                        list.Add(new WarnContractsInfo
                        {
                            Name = name,
                            Tel = tel
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取客户联系人
        /// </summary>
        public DynamicObjectCollection GetContractList(Context ctx, int custId)
        {
            string sql = string.Format(@"SELECT C.FCONTACTID,C.FTEL,C.FMOBILE,C.FISDEFAULTCONSIGNEE,CL.FNAME
                FROM T_BD_COMMONCONTACT C
                INNER JOIN T_BD_COMMONCONTACT_L  CL ON  C.FCONTACTID = CL.FCONTACTID AND CL.FLOCALEID=@FLOCALEID
                WHERE C.FCOMPANYTYPE='BD_Customer' AND C.FCOMPANY=@FCOMPANY ");
            // With no user locale the query uses LCID 2052. Only contacts with a name row in that
            // locale are returned, because of the inner join.
            int localeId = 2052;
            if (ctx.UserLocale != null)
            {
                localeId = ctx.UserLocale.LCID;
            }
            // Locale and company id are passed as typed Int32 parameters, so the only fixed value
            // in the SQL text is the company type literal.
            var pars1 = new Kingdee.BOS.SqlParam("@FLOCALEID", Kingdee.BOS.KDDbType.Int32, localeId);
            var pars2 = new Kingdee.BOS.SqlParam("@FCOMPANY", Kingdee.BOS.KDDbType.Int32, custId);
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, pars1, pars2);
        }
    }
    /// <summary>
    /// 供应商联系人提供者
    /// </summary>
    public class SupplierContractsProvider : IContractsProvider
    {
        public List<WarnContractsInfo> GetContractsList(Context ctx, object id)
        {
            if (id == null)
            {
                // The same integer parsing and null check as the customer provider apply to the
                // supplier id.
                throw new ArgumentNullException("groupValue");
            }
            var list = new List<WarnContractsInfo>();
            var icList = GetContractList(ctx, int.Parse(id.ToString()));
            if (icList != null)
            {
                foreach (DynamicObject ic in icList)
                {
                    // The same default-consignee rule as for customers: DBNull or anything but "1"
                    // means not default.
                    var isDefault = (ic["FISDEFAULTCONSIGNEE"] is DBNull ? 0 : (ic["FISDEFAULTCONSIGNEE"].ToString() == "1" ? 1 : 0)) == 1;

                    var name = ic["FNAME"].ToString();
                    var tel = ic["FTEL"].ToString();
                    var mobile = ic["FMOBILE"].ToString();
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mobile))
                    {
                        tel = mobile;
                    }
                    if (isDefault)
                    {
                        // Default consignees are moved to the front in the same way as for
                        // customers.
                        list.Insert(0, new WarnContractsInfo
                        {
                            Name = name,
                            Tel = tel
                        });
                    }
                    else
                    {
                        list.Add(new WarnContractsInfo
                        {
                            Name = name,
                            Tel = tel
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取供应商联系人
        /// </summary>
        public DynamicObjectCollection GetContractList(Context ctx, int custId)
        {
            // The query matches the customer one except that the company type literal selects
            // supplier contacts.
            string sql = string.Format(@"SELECT C.FCONTACTID,C.FTEL,C.FMOBILE,C.FISDEFAULTCONSIGNEE,CL.FNAME
                FROM T_BD_COMMONCONTACT C
                INNER JOIN T_BD_COMMONCONTACT_L  CL ON  C.FCONTACTID = CL.FCONTACTID AND CL.FLOCALEID=@FLOCALEID
                WHERE C.FCOMPANYTYPE='BD_Supplier' AND C.FCOMPANY=@FCOMPANY ");
            int localeId = 2052;
            if (ctx.UserLocale != null)
            {
                localeId = ctx.UserLocale.LCID;
            }
            var pars1 = new Kingdee.BOS.SqlParam("@FLOCALEID", Kingdee.BOS.KDDbType.Int32, localeId);
            var pars2 = new Kingdee.BOS.SqlParam("@FCOMPANY", Kingdee.BOS.KDDbType.Int32, custId);
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, pars1, pars2);
        }
    }
}
