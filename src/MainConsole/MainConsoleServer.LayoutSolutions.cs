/*
 * Builds H5 card layout solution objects from stored rows, checks and updates their per-locale
 * names in T_BAS_H5CARDLAYOUTSOLUTION_L, and saves a user's card layout. CheckLayoutSolutionName
 * compares a name only with the current user's other solutions, which it gets from
 * GetCurrentUserLayoutSolution. UpdateLayoutSolutionName compares it with every other solution and
 * writes each locale inside one transaction. Both return an empty string unless a clash is found
 * in a locale that the context lists in UseLanguages; then they return a message naming that
 * locale and the name. The public save overload passes its work to a longer overload.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.DataEntity.KDH5Card;
using Kingdee.BOS.IBPM.Contracts;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Contracts;

namespace Kingdee.BOS.App.Core.MainConsole
{
	/// <summary>
	/// 主控台服务
	/// </summary>
    public partial class MainConsoleServer: IMainConsoleServer
    {
        /// <summary>
        /// 创建H5布局方案（桌面首页内部使用）
        /// </summary>
        /// <param name="ctx">用户上下文</param>
        /// <param name="dy">动态实体对象</param>
        /// <param name="isCopyNew">用于区分是否新增</param>
        /// <returns>H5布局方案</returns>
        private H5LayoutSolution CreateH5LayoutSolution(Context ctx, DynamicObject dy, bool isCopyNew = false)
        {
            // Copies the row's fields onto a new solution; dy must carry every column read here,
            // and IsFromCopy just records the caller's flag.
            H5LayoutSolution solution = new H5LayoutSolution();
            solution.SoultionID = Convert.ToInt32(dy["Id"]);
            solution.CreateTime = Convert.ToDateTime(dy["FCreateDate"]);
            solution.BillStatus = ObjectUtils.GetString(dy["DocumentStatus"]);
            // ForbidStatus is true only when the stored status equals "B"; any other value,
            // including empty, counts as not forbidden.
            solution.ForbidStatus = ObjectUtils.GetString(dy["FForbidStatus"]) == "B";
            // When FModifyDate is null, ModifyTime is left at its default value instead of being
            // converted.
            if (dy["FModifyDate"] != null)
            {
                solution.ModifyTime = Convert.ToDateTime(dy["FModifyDate"]);
            }
            solution.WorkNames = dy["FLayoutName"] as LocaleValue;
            // WorkName is the name text for the user's LCID; if that is blank, the text stored
            // under locale 2052 is used instead.
            solution.WorkName = new LocaleValue(ObjectUtils.GetString(dy["FLayoutName"]), ctx.UserLocale.LCID).ToString();
            if (string.IsNullOrWhiteSpace(solution.WorkName))
            {
                solution.WorkName = new LocaleValue(ObjectUtils.GetString(dy["FLayoutName"]), 2052).ToString();
            }
            solution.IsDefaultLayout = ObjectUtils.GetString(dy["FIsDefaultLayout"]) == "1";
            solution.DynamicObjct = dy;
            solution.IsFromCopy = isCopyNew;
            // Either "1" or a case-insensitive "true" marks a standard console solution, so both
            // numeric and boolean storage are accepted.
            solution.IsStdConsole = ObjectUtils.GetString(dy["FIsStdConsole"]) == "1" || dy["FIsStdConsole"].ToString().EqualsIgnoreCase("true");
            solution.StdConsoleFormId = ObjectUtils.GetString(dy["FSTDCONSOLEFORMID"]);
            solution.PermissionId = ObjectUtils.GetString(dy["FPERMISSIONID"]);
            return solution;
        }

        /// <summary>
        /// 初始化个人语言值
        /// </summary>
        private void initPersonalLocalValue()
        {
            // Each call replaces _personalLocalValue with a new instance holding the same three
            // locale texts, so earlier additions to the field are discarded.
            _personalLocalValue = new LocaleValue();
            _personalLocalValue.Add(new KeyValuePair<int, string>(2052, "个人"));
            _personalLocalValue.Add(new KeyValuePair<int, string>(3076, "個人"));
            _personalLocalValue.Add(new KeyValuePair<int, string>(1033, "Personal"));
        }

        private string CheckLayoutSolutionName(Context ctx, LocaleValue layoutName, long fid)
        {
            // A null or blank name is never checked and yields an empty result.
            if (layoutName == null || string.IsNullOrWhiteSpace(layoutName.ToString()))
            {
                return "";
            }
            // 如果编辑场景下，获取当前用户所属的方案
            if (fid > 0)
            {
                // A clash is only possible while editing (fid > 0); for new solutions the method
                // falls through to the empty result.
                string solutionids = string.Empty;
                H5LayoutSolution defaultSolution;
                // The edited solution is removed from the user's list and the remaining IDs are
                // joined for the IN clause; for example, solutions 5, 7 and 9 with fid 7 give
                // "5,9".
                var solutionlist = GetCurrentUserLayoutSolution(ctx, out defaultSolution);
                if (solutionlist != null)
                {
                    solutionlist.RemoveAll(t => t.SoultionID == fid);
                    solutionids = string.Join(",", solutionlist.Select(t => t.SoultionID));
                }
                // If the user has no other solutions, no name can clash.
                if (string.IsNullOrEmpty(solutionids))
                {
                    // 该用户不存在相应的方案
                    return string.Empty;
                }
                foreach (KeyValuePair<int, string> layoutNamePair in layoutName)
                {
                    // Entries with a non-positive locale key or blank text are skipped, so only
                    // real translations are compared.
                    if (layoutNamePair.Key <= 0 || string.IsNullOrWhiteSpace(layoutNamePair.Value))
                    {
                        continue;
                    }
                    var sqlSelStr = "SELECT FID,FLAYOUTNAME,FLOCALEID FROM T_BAS_H5CARDLAYOUTSOLUTION_L WHERE FLAYOUTNAME=@FName AND FLOCALEID=@FLOCALEID AND FID<>@FID";
                    // The IDs are integers from the solution list, appended directly into the SQL
                    // text to limit the match to the user's own solutions.
                    sqlSelStr += string.Format(" AND FID IN ({0})", solutionids);
                    List<SqlParam> parms = new List<SqlParam>();
                    parms.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, layoutNamePair.Key));
                    parms.Add(new SqlParam("@FNAME", KDDbType.String, layoutNamePair.Value));
                    parms.Add(new SqlParam("@FID", KDDbType.Int64, fid));
                    using (var reader = DBUtils.ExecuteReader(ctx, sqlSelStr, parms))
                    {
                        // The first matching locale ends the whole check; later locales are not
                        // examined even if the message cannot be built.
                        if (reader.Read())
                        {
                            var locale = ctx.UseLanguages.FirstOrDefault(t => t.LocaleId == layoutNamePair.Key);
                            if (locale != null)
                            {
                                return string.Format("[{0}]环境下存在相同的方案名称[{1}]", locale.LocaleName, layoutNamePair.Value);
                            }
                            // A clash in a locale missing from ctx.UseLanguages still returns an
                            // empty string, which looks the same as no clash.
                            return "";
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 更新方案名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="layoutName"></param>
        /// <param name="fid"></param>
        /// <returns></returns>
        public string UpdateLayoutSolutionName(Context ctx, LocaleValue layoutName, long fid)
        {
            // Same empty-name rule as CheckLayoutSolutionName: nothing is checked or written.
            if (layoutName == null || string.IsNullOrWhiteSpace(layoutName.ToString()))
            {
                return "";
            }
            // 如果编辑场景下
            if (fid > 0)
            {
                // All locale updates share one Required scope, so they join any ambient
                // transaction and commit only if Complete is reached.
                using (KDTransactionScope trans = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    foreach (KeyValuePair<int, string> layoutNamePair in layoutName)
                    {
                        if (layoutNamePair.Key <= 0 || string.IsNullOrWhiteSpace(layoutNamePair.Value))
                        {
                            continue;
                        }
                        // Unlike CheckLayoutSolutionName, this query has no IN filter, so a name
                        // used by any other solution in the same locale counts as a clash.
                        var sqlSelStr = "SELECT FID,FLAYOUTNAME,FLOCALEID FROM T_BAS_H5CARDLAYOUTSOLUTION_L WHERE FLAYOUTNAME=@FName AND FLOCALEID=@FLOCALEID AND FID<>@FID";
                        List<SqlParam> parms = new List<SqlParam>();
                        parms.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, layoutNamePair.Key));
                        parms.Add(new SqlParam("@FNAME", KDDbType.String, layoutNamePair.Value));
                        parms.Add(new SqlParam("@FID", KDDbType.Int64, fid));
                        using (var reader = DBUtils.ExecuteReader(ctx, sqlSelStr, parms))
                        {
                            if (reader.Read())
                            {
                                var locale = ctx.UseLanguages.FirstOrDefault(t => t.LocaleId == layoutNamePair.Key);
                                if (locale != null)
                                {
                                    return string.Format("[{0}]环境下存在相同的方案名称[{1}]", locale.LocaleName, layoutNamePair.Value);
                                }
                                // Leaving here also skips Complete, so earlier locale updates are
                                // rolled back even though the caller receives an empty string.
                                return "";
                            }
                        }

                        // Each locale is checked and then written before the next locale is read; a
                        // clash found in a later locale returns before the scope completes, so the
                        // earlier locales' updates are rolled back.
                        sqlSelStr = "UPDATE T_BAS_H5CARDLAYOUTSOLUTION_L SET FLAYOUTNAME=@FNAME WHERE FID=@FID AND FLOCALEID=@FLOCALEID";
                        parms.Clear();
                        parms.Add(new SqlParam("@FNAME", KDDbType.String, layoutNamePair.Value));
                        parms.Add(new SqlParam("@FID", KDDbType.Int64, fid));
                        parms.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, layoutNamePair.Key));
                        DBUtils.Execute(ctx, sqlSelStr, parms);
                    }
                    // Reached only after every locale has passed its check and been written.
                    trans.Complete();
                }
            }
            // With fid <= 0 nothing is written, and the result is empty.
            return "";
        }

        /// <summary>
        /// 保存个人桌面布局数据
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="solutionid">布局方案ID</param>
        /// <param name="newcardlist">新卡片布局信息</param>
        /// <param name="layoutcols">布局列数</param>
        /// <returns>H5布局方案</returns>
        public H5LayoutSolution SaveUserCardLayoutData(Context ctx, long solutionid,
            Dictionary<int, List<H5LayoutCadDetail>> newcardlist, int layoutcols)
        {
            // Receives the out value that the longer overload requires; it is then discarded.
            string layoutnames;
            // Forwards to the full overload with null and false for the extra arguments and
            // returns its solution unchanged.
            return SaveUserCardLayoutData(ctx, solutionid, newcardlist, layoutcols, null, out layoutnames, false);
        }
    }
}
