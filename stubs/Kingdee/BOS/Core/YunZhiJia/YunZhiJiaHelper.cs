// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.YunZhiJiaHelper: calls to the mobile chat platform's cloud, which no machine here reaches; every call answers unreachable.
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.CloudPlatform;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.BusinessEntity.YunZhiJia.Access;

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

        public static ResultInfo<YunZhiJiaAuthResult> Authentication(string userName, string password)
        {
            return new ResultInfo<YunZhiJiaAuthResult>(Unreachable, null, false);
        }

        public static ResultInfo<YunZhiJiaUserExist> CheckUserExist(string phone, int type)
        {
            return new ResultInfo<YunZhiJiaUserExist>(Unreachable, null, false);
        }

        public static NormalResult<YZJCodeInfo> GetACQCode(string eid, string openId, string secret)
        {
            return new NormalResult<YZJCodeInfo> { success = false, error = Unreachable };
        }

        public static ResultInfo<AuthCodeResult> GetAuthCode(Context ctx, string accessToken, string targetId)
        {
            return new ResultInfo<AuthCodeResult>(Unreachable, null, false);
        }

        public static ResultInfo<AuthCodeResult> GetAuthCode(Context ctx, AuthCodeRequest request)
        {
            return new ResultInfo<AuthCodeResult>(Unreachable, null, false);
        }

        public static ResultInfo<CloudPassGetOrgsResult> GetKDCloudOrgs(Context ctx, string accessToken)
        {
            return new ResultInfo<CloudPassGetOrgsResult>(Unreachable, null, false);
        }

        public static ResultInfo<YunZhiJiaKeyResult> GetKey(Context ctx, string prodInstCode)
        {
            return new ResultInfo<YunZhiJiaKeyResult>(Unreachable, null, false);
        }

        public static ResultInfo<OpenIdResult> GetOpenIds(Context ctx, string tid, string[] uids)
        {
            return new ResultInfo<OpenIdResult>(Unreachable, null, false);
        }

        public static NormalResult<SSOToken> GetSSOToken(Context ctx, string accessToken, string eid, string openId, string secret)
        {
            return new NormalResult<SSOToken> { success = false, error = Unreachable };
        }

        public static NormalResult<Token> GetSysAccessToken(Context ctx, YunZhiJiaTeamInfo teamInfo)
        {
            return new NormalResult<Token> { success = false, error = Unreachable };
        }

        public static ResultInfo<ShowTeamResult> Show(string prodInstCode)
        {
            return new ResultInfo<ShowTeamResult>(Unreachable, null, false);
        }

        public static ResultInfo<AuthCodeValidationResult> ValidationAuthCode(Context ctx, string clientId, string clientSecret, string authCode)
        {
            return new ResultInfo<AuthCodeValidationResult>(Unreachable, null, false);
        }
    }
}
