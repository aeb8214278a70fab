using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using System;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// 第三方平台消息日志清理：在配置的清理时点删除超过保留期限的标准集成消息日志
    /// </summary>
    public class ThirdPlatformMsgLogClearService
    {
        public void ClearMessage(Context ctx)
        {
            try
            {
                if (DateTime.Now.Hour != KDConfiguration.Current.YunZhiJiaMsgClearTime)
                {
                    return;
                }
                SqlParam cutoff = new SqlParam("@FMSGTIME", KDDbType.DateTime, DateTime.Now.AddDays(-KDConfiguration.Current.YunZhiJiaMsgRetainLength));
                string logIds = "SELECT FID FROM T_MOB_STDINTMSGLOG WHERE FMSGTIME < @FMSGTIME";
                string entryIds = "SELECT FENTRYID FROM T_MOB_STDINTMSGLOGENTRY WHERE FID IN (" + logIds + ")";
                DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGRSNDLOG WHERE FENTRYID IN (" + entryIds + ")", cutoff);
                DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGLOGSUBENTRY WHERE FENTRYID IN (" + entryIds + ")", cutoff);
                DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGLOGENTRY WHERE FID IN (" + logIds + ")", cutoff);
                DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGLOG WHERE FMSGTIME < @FMSGTIME", cutoff);
            }
            catch (Exception ex)
            {
                Logger.Error("ThirdPlatformMsgLogClearService ClearMessage ", "error：" + ex.Message, ex);
            }
        }
    }
}
