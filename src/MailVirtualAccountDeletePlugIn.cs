/*
 * After a delete operation's transaction ends, removes mail send-account settings whose virtual
 * account no longer exists in T_BAS_MAILVIRTUALACCOUNT.
 */
using System.ComponentModel;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    ///     邮件虚拟帐户删除插件
    /// </summary>
    [HotUpdate]
    [Description("邮件虚拟帐户删除插件")]
    public class MailVirtualAccountDeletePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 操作事务提交，用于清理事务外产生的垃圾数据
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);

            //删除虚拟帐户，清除与虚拟帐户有对应关系的发件配置
            string sql = "DELETE FROM T_BAS_MAILSENDACCOUNT WHERE FWFSENDACCOUNT NOT IN(SELECT FID FROM T_BAS_MAILVIRTUALACCOUNT)";
            // The statement is not limited to the deleted records: it clears every orphaned
            // send-account row, including ones left by earlier operations.
            DBUtils.Execute(this.Context, sql);
        }
    }
}
