// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.YunZhiJiaHelper: calls to the mobile chat platform's cloud, which no machine here reaches; every call answers unreachable.
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.YunZhiJia
{
    public static class YunZhiJiaHelper
    {
        private const string Unreachable = "mobile chat platform unreachable";

        public static ResultInfo<ForumTopicResult> SendTips(Context ctx, ForumTopicInfo topicInfo)
        {
            return new ResultInfo<ForumTopicResult>(Unreachable, null, false);
        }

        public static ResultInfo<ForumTopicResult> UpdateTopicState(Context ctx, ForumTopicList topicList)
        {
            return new ResultInfo<ForumTopicResult>(Unreachable, null, false);
        }

        public static ResultInfo<ForumTopicResult> ReadTips(Context ctx, IDynamicFormView view, string authCode, string tid)
        {
            return new ResultInfo<ForumTopicResult>(Unreachable, null, false);
        }

        public static ResultInfo<ForumTopicResult> ReadAllTips(Context ctx, IDynamicFormView view, string authCode, string redirectUrl)
        {
            return new ResultInfo<ForumTopicResult>(Unreachable, null, false);
        }

        public static ResultInfo<YunZhiJiaAuthResult> Authentication(Context ctx, string prodInstCode, string uid)
        {
            return new ResultInfo<YunZhiJiaAuthResult>(Unreachable, null, false);
        }
    }
}
