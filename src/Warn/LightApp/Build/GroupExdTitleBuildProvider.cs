/*
 * Hands out the builders for group header info. GetBuilder returns a new ContactsGroupTitleBuilder
 * on every call, and DefaultProvier creates one shared provider on first access and returns it on
 * later calls.
 */
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.LightApp.Build
{
    public class GroupExdTitleBuildProvider:IGroupExdTitleBuildProvider
    {
        private static IGroupExdTitleBuildProvider _defaultProvier;

        #region IGroupExdTitleBuildProvider 成员

        public IGroupExtendTitleBuilder GetBuilder(int model = 1)
        {
            return new ContactsGroupTitleBuilder();
        }




        #endregion

        /// <summary>
        /// 默认告警规则分组 头部扩展信息 builder
        /// </summary>
        public static IGroupExdTitleBuildProvider DefaultProvier
        {
            get
            {
                // The check has no locking, so two threads reading the property for the first time
                // at once may each create an instance.
                if (_defaultProvier == null)
                {
                    _defaultProvier = new GroupExdTitleBuildProvider();
                }
                return _defaultProvier;
            }
        }
    }
}
