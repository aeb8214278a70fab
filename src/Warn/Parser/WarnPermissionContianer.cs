/*
 * Caches, per organisation and user, whether a permission check passed, for one form id and
 * support-permission-control value fixed at construction. AddOrSet stores a result under a key
 * built from the two ids. TryGetPassed reports whether any result was stored and, if so, hands
 * back its value, so callers can tell a pair that was never checked from one that failed.
 */
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 预警权限校验结果容器
    /// </summary>
    public class WarnPermissionContianer
    {
        private int _supportPermissionControl;

        public string FormId
        {
            get
            {
                return _formId;
            }
        }

        public int SupportPermissionControl
        {
            get
            {
                return _supportPermissionControl;
            }
        }

        private string _formId = string.Empty;

        /// <summary>
        /// Results keyed by the string from GetFormatKey, so each org and user pair has at most one
        /// entry.
        /// </summary>
        private Dictionary<string, bool> _dict = new Dictionary<string, bool>();

        public WarnPermissionContianer(string formId, int supportPermissionControl)
        {
            _supportPermissionControl = supportPermissionControl;
            _formId = formId;
        }

        /// <summary>
        /// 添加或设置组织用户的权限校验结果
        /// </summary>
        public void AddOrSet(long orgId, long userId, bool isPassed)
        {
            // Indexer assignment overwrites an earlier result for the same pair instead of
            // throwing on the duplicate.
            _dict[GetFormatKey(orgId, userId)] = isPassed;
        }

        /// <summary>
        /// 获取组织用户的权限校验结果
        /// </summary>
        public bool TryGetPassed(long orgId, long userId, out bool isPassed)
        {
            // The out value stays false when no entry exists, so the return value, not isPassed,
            // tells whether the pair was checked.
            isPassed = false;
            string key = GetFormatKey(orgId, userId);
            bool passed = false;
            if (_dict.TryGetValue(key, out passed))
            {
                isPassed = passed;
                return true;
            }
            return false;
        }

        protected string GetFormatKey(long orgId, long userId)
        {
            // Joins the ids with an underscore, e.g. org 100 and user 7 give "100_7"; neither part
            // can contain an underscore, so each pair gets its own key.
            return string.Format("{0}_{1}", orgId, userId);
        }
    }
}
