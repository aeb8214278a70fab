/*
 * Hands out and updates the robot message tasks that belong to the current user. GetRobotNextTask
 * takes the user's first task in the prepare state and marks it as being worked, holding a
 * per-user lock row in T_BAS_UserParameter inside one transaction. GetCurrentUserWatingTask reads
 * the user's first waiting task without changing it. Both load the task row through
 * GetTaskByStatus and fill in its full keyword record through BuildTaskKeyWord.
 * UptateRobotTaskStatus sets a task's status directly by id.
 */
using System.Collections.Generic;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.BusinessEntity.Robot;
using Kingdee.BOS.Orm.DataEntity;
using System.Text;
using Kingdee.BOS.Core.Metadata;
using System;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Enums;
using System.Transactions;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 机器人针对本体的服务逻辑
    /// </summary>
    public class RobotService : IRobotService
    {
        /// <summary>
        /// 取下一个机器人任务。无则返回null。取回的数据进入处理中状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public RobotTask GetRobotNextTask(Context ctx)
        {
            RobotTask taskObj = null;
            try
            {
                // The lock write, status read, status change and keyword load all share this
                // transaction; leaving before Complete rolls back all of them.
                using (KDTransactionScope ts = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    StringBuilder strSql = new StringBuilder();
                    // Inserts the user's LockRobotTask row if it is missing and otherwise rewrites
                    // it unchanged. Either way this transaction writes the row, so under the
                    // database's row locking a second call for the same user in its own
                    // transaction waits at this step until the first one ends.
                    strSql.AppendFormat(" IF not  Exists(select 1 from T_BAS_UserParameter  WHERE FKEY = 'LockRobotTask' AND FParameterObjId='BAS_ROBOTMSGTASK' AND FUserId={0}) ", ctx.UserId);
                    strSql.AppendFormat("  INSERT into T_BAS_UserParameter(FID,FKEY,FUserID,FParameterObjId) values('{0}','LockRobotTask',{1},'BAS_ROBOTMSGTASK')",
                        SequentialGuid.NewGuid().ToString(), ctx.UserId);
                    strSql.AppendLine(" else ");
                    strSql.AppendFormat("    UPDATE T_BAS_UserParameter SET FParameters=FParameters WHERE  FKEY = 'LockRobotTask' AND FParameterObjId='BAS_ROBOTMSGTASK' AND FUserId={0}", ctx.UserId);
                    DBUtils.Execute(ctx, strSql.ToString());

                    DynamicObject taskHeader = GetTaskByStatus(ctx, BOSEnums.Enu_RobotTaskStatus.BFH_Prepare);
                    if (taskHeader == null)
                    {
                        // Returns null without calling Complete, so the lock-row write is rolled
                        // back.
                        return taskObj;
                    }
                    strSql.Clear();
                    strSql.Append("UPDATE T_BAS_ROBOTMSGTASK set FStatus=@FStatus WHERE FID=@FID");
                    var paremaster = new List<SqlParam>();
                    // Status is stored as the enum's integer written as text; for example, the
                    // Doing value becomes its number as a string.
                    paremaster.Add(new SqlParam("@FStatus", KDDbType.AnsiString, ((int)BOSEnums.Enu_RobotTaskStatus.Doing).ToString()));
                    paremaster.Add(new SqlParam("@FID", KDDbType.Int64, taskHeader.GetDataEntityType().PrimaryKey.GetValue(taskHeader)));
                    DBUtils.Execute(ctx, strSql.ToString(), paremaster);

                    taskObj = new RobotTask(taskHeader);
                    BuildTaskKeyWord(ctx, taskObj);
                    // Only reached after the keyword is loaded; errors are logged below and not
                    // rethrown.
                    ts.Complete();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Robot", "获取机器人任务失败。", ex);
            }
            return taskObj;
        }

        /// <summary>
        /// Reads at most one task row for the context user with the given status; no ordering is
        /// set, so the row returned among several matches is whatever the query yields first.
        /// Returns null when none match.
        /// </summary>
        private DynamicObject GetTaskByStatus(Context ctx, BOSEnums.Enu_RobotTaskStatus status)
        {
            MetaDataService mtService = new MetaDataService();
            FormMetadata meta = mtService.Load(ctx, "BAS_ROBOTMSGTASK", true) as FormMetadata;
            QueryBuilderParemeter queryParam = new QueryBuilderParemeter();
            queryParam.FormId = "BAS_ROBOTMSGTASK";
            queryParam.TopRowCount = 1;
            queryParam.SqlParams.Add(new SqlParam("@FUserId", KDDbType.Int64, ctx.UserId));
            queryParam.SqlParams.Add(new SqlParam("@FStatus", KDDbType.AnsiString, ((int)status).ToString()));
            queryParam.FilterClauseWihtKey = " FUserId=@FUserId AND FStatus=@FStatus";

            ViewService viewService = new ViewService();
            DynamicObject[] objs = viewService.Load(ctx, meta.BusinessInfo.GetDynamicObjectType(), queryParam);
            if (objs.Length == 0)
            {
                return null;
            }
            else
            {
                return objs[0];
            }
        }

        /// <summary>
        /// 取到当前用户预设等待的最近一个任务。
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public RobotTask GetCurrentUserWatingTask(Context ctx)
        {
            // Only reads the waiting task; unlike GetRobotNextTask it takes no lock and changes no
            // status.
            RobotTask taksObj = null;
            DynamicObject taskhead = GetTaskByStatus(ctx, BOSEnums.Enu_RobotTaskStatus.Watting);
            if (taskhead == null)
            {
                return taksObj;
            }
            taksObj = new RobotTask(taskhead);
            BuildTaskKeyWord(ctx, taksObj);
            return taksObj;
        }

        private void BuildTaskKeyWord(Context ctx, RobotTask taskObj)
        {
            // A task with no keyword, or a keyword without a service, keeps its keyword value
            // unchanged.
            if (taskObj.KeyWordId == null || taskObj.KeyWordId.Service == null)
            {
                return;
            }
            MetaDataService mtService = new MetaDataService();
            ViewService viewService = new ViewService();
            FormMetadata formMeta = mtService.Load(ctx, "BAS_ROBOTKEYWORDBD", true) as FormMetadata;
            // Loads the full keyword record by the id the task holds and puts the built
            // RobotKeyWord in its place.
            DynamicObject keyWordObj = viewService.LoadSingle(ctx, taskObj.KeyWordId.Id, formMeta.BusinessInfo.GetDynamicObjectType());
            RobotKeyWord keyObj = new RobotKeyWord(keyWordObj);
            taskObj.KeyWordId = keyObj;
        }

        /// <summary>
        /// 更新任务状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="taskId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UptateRobotTaskStatus(Context ctx, long taskId, BOSEnums.Enu_RobotTaskStatus status)
        {
            try
            {
                StringBuilder strSql = new StringBuilder();
                strSql.Append("UPDATE T_BAS_ROBOTMSGTASK set FStatus=@FStatus WHERE FID=@FID");
                var paremaster = new List<SqlParam>();
                paremaster.Add(new SqlParam("@FStatus", KDDbType.AnsiString, ((int)status).ToString()));
                paremaster.Add(new SqlParam("@FID", KDDbType.Int64, taskId));
                DBUtils.Execute(ctx, strSql.ToString(), paremaster);
                // True means the statement ran without error, even if no task has that id; any
                // exception is logged and gives false.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Robot", "更新机器人任务状态失败。", ex);
                return false;
            }
        }
    }
}
