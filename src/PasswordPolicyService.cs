/*
 * Enforces the password policy held in the "SEC_PasswordPolicy" system parameter. It checks new
 * passwords for length, character types and reuse against the T_SEC_PASSWORDHISTORY table. It
 * writes reset passwords into T_SEC_USER, clearing lock and counter columns and adding a history
 * row. It also runs login verification. Nearly every public method calls GetInitPolicy afresh, so
 * a saved policy change applies to the next call, and a null policy mostly means no rule applies.
 * VerifyPassword chains lock, hash, expiry, administrator, format and time-window checks over one
 * shared LoginResult, stopping at the first step that returns false. Error, lock and login counts
 * are kept both on the in-memory User and in T_SEC_USER, and the two are updated side by side.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Kingdee.BOS.App.Core.PasswordPolicer;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no state between calls apart from the special-character set. The policy is read from
    /// the system parameter on each call rather than cached, so concurrent callers see whatever is
    /// stored at that moment.
    /// </summary>
    public class PasswordPolicyService : IPasswordPolicyService
    {
        /// <summary>
        /// Used with Regex.IsMatch, so a single ASCII digit anywhere in the password satisfies the
        /// numeric requirement.
        /// </summary>
        private const string NUMBERSPATTERN = "[0-9]";

        /// <summary>
        /// Only ASCII letters count, so a password whose only letters are full-width or non-Latin
        /// fails the letter requirement.
        /// </summary>
        private const string CHARACTERSPATTERN = "[A-Za-z]";

        private const string SPECIALSPATTERN = @"[\:+!@#$%^&*()_-：;；?？/《》<>,，.。|]+";

        /// <summary>
        /// ^!@#$%^&*()_-+\:：;；?？/《》<>,，.。|$
        /// </summary>
        private const string SPECIALCHAR = @"^!@#$%^&*()_-+\:：;；?？/《》<>,，.。|$";

        /// <summary>
        /// Not a regex: CheckCharacter walks this string one char at a time and treats each char as
        /// a member of the allowed set. It includes full-width punctuation, the appended double
        /// quote and brackets. The doubled braces are literal in a verbatim string that is never
        /// formatted, so they only repeat a check.
        /// </summary>
        private string SPECIALCHARSPATTERN = @"!@#$%^&*()_-+\:：;；?？/《》<>,，.。|`~{{}}[【】]'‘”“" + '"';

        /// <summary>
        /// Returns null when the parameter has never been stored. Callers treat that null as "no
        /// policy", which mostly means every rule passes. VerifyPWPolity is the exception: it
        /// rejects the login.
        /// </summary>
        private PasswordPolicy GetInitPolicy(Context ctx)
        {
            PasswordPolicy _policy = null;
            SystemParameterService _para = new SystemParameterService();
            object val = _para.GetParamter(ctx, 0, 0, "SEC_PasswordPolicy", string.Empty, 0);
            if (val != null)
                _policy = new PasswordPolicy(val as DynamicObject);
            else
                _policy = null;

            return _policy;
        }

        /// <summary>
        /// 只获得密码策略的默认值，不体现存储的值
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public PasswordPolicy GetPWDPolicy(Context ctx)
        {
            // Returns the same stored parameter value that GetInitPolicy reads, so the result is
            // null when no policy has been saved.
            return GetInitPolicy(ctx);
        }

        /// <summary>
        /// Checks format only, with no reuse or administrator rules. A null policy accepts any
        /// password. A failed rule surfaces as a KDExceptionValidate thrown from CheckLength or
        /// CheckCharacter, not as a false return.
        /// </summary>
        public bool CheckPassword(Context ctx, string password)
        {
            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy == null)
                return true;

            return CheckFormat(_policy, password);
        }

        /// <summary>
        /// 验证超管密码
        /// </summary>
        /// <param name="ctx">当前环境变量</param>
        /// <param name="userId">要验证的用户</param>
        /// <param name="password">加密后的密码字符串</param>
        /// <returns></returns>
        public bool CheckAdminPassword(Context ctx, long userId, string password)
        {
            // Returns only the Successful flag. The ResultInfo message is dropped, so callers that
            // need the reason must call AdminPasswordPolicer directly.
            ResultInfo result = AdminPasswordPolicer.VerifyPassword(ctx, userId, password);
            return result.Successful;
        }

        /// <summary>
        /// Full check for a new password. The order is policy selection, then format or
        /// administrator rules, then hashing, then reuse against history. A null policy returns
        /// true before any check runs, including the administrator checks.
        /// </summary>
        public bool CheckPassword(Context ctx, long userId, string salt, string password, DynamicObject obj = null)
        {
            PasswordPolicy _policy = null;

            // A supplied DynamicObject lets a caller validate against policy data that differs
            // from the stored parameter, such as a policy being edited.
            if (obj != null)
                _policy = new PasswordPolicy(obj);
            else
                _policy = GetInitPolicy(ctx);

            if (_policy == null)
            {
                return true;
            }

            // The administrator skips the policy's own format rules and is judged only by
            // AdminPasswordPolicer. Both of its checks throw the same validation message rather
            // than returning false.
            if (userId != Kingdee.BOS.Core.FormConst.AdministratorID)
            {
                if (!CheckFormat(_policy, password))
                {
                    return false;
                }
            }
            else
            {
                // Both the forced check and the strength check must succeed. They run in this
                // order, so the first failure decides the exception.
                ResultInfo adminVerifyPasswordResult = AdminPasswordPolicer.ForceVerifyPassword(ctx, userId, password);
                if (!adminVerifyPasswordResult.Successful)
                {
                    throw new KDExceptionValidate("pwd", string.Empty, ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS));
                }

                ResultInfo verifyPasswordResult = AdminPasswordPolicer.VerifyPassword(ctx, userId, password);
                if (!verifyPasswordResult.Successful)
                {
                    throw new KDExceptionValidate("pwd", string.Empty, ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS));
                }
            }
            // An empty salt falls back to the current key, the same key SetUserValidDate uses when
            // it stores a password without a salt.
            if (StringUtils.IsEmpty(salt))
            {
                salt = ConfidentialDataSecurityUtil.ConfidentialDataSecurityKey;
            }
            // History rows hold the GenVSecurityPW output, not plain text, so the candidate must
            // be hashed with the matching salt before CheckIsNotRepeat compares the two as
            // strings.
            password = ConfidentialDataSecurityUtil.GenVSecurityPW(password, salt);
            return CheckIsNotRepeat(ctx, _policy, userId, password);
        }

        /// <summary>
        /// 密码格式校验
        /// </summary>
        /// <param name="_policy"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool CheckFormat(PasswordPolicy _policy, string password)
        {
            // CheckLength and CheckCharacter only return true or throw. This method therefore
            // returns true or propagates a KDExceptionValidate. It never yields false, and
            // VerifyPWPolity relies on its catch block for failures.
            return CheckLength(_policy, password) && CheckCharacter(_policy, password);
        }

        /// <summary>
        /// 密码长度校验
        /// </summary>
        /// <param name="_policy"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool CheckLength(PasswordPolicy _policy, string password)
        {
            // The upper bound of 20 is fixed whatever the policy says and is tested before the
            // minimum. With MinLength 25, any password fails one of the two checks. A null
            // password throws NullReferenceException here.
            if (password.Length > 20)
                throw new KDExceptionValidate("pwd", ResManager.LoadKDString("密码长度错误", "002002030002191", SubSystemType.BOS), ResManager.LoadKDString("密码长度不能大于20位！", "002002030002194", SubSystemType.BOS));
            // With MinLength 8, a six-character password such as "abc123" throws. A MinLength of 0
            // or less lets any length up to 20 through.
            if (password.Length < _policy.MinLength)
                throw new KDExceptionValidate("pwd", ResManager.LoadKDString("密码长度错误", "002002030002191", SubSystemType.BOS), ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS));
            return true;
        }

        /// <summary>
        /// 密码字符类型校验
        /// </summary>
        /// <param name="_policy"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool CheckCharacter(PasswordPolicy _policy, string password)
        {
            // A null CharTypes list means the policy names no required character classes.
            if (_policy.CharTypes == null)
                return true;

            bool numInList = false;
            bool charInList = false;
            bool specialInList = false;

            // Collapses the list into three flags, so a type listed twice counts once and any
            // other enum value is ignored.
            foreach (CharacterType _char in _policy.CharTypes)
            {
                if (_char == CharacterType.Numbers)
                    numInList = true;
                else if (_char == CharacterType.Chars)
                    charInList = true;
                else if (_char == CharacterType.Specials)
                    specialInList = true;
            }
            if (numInList)
            {
                // The flag is true inside this branch, so the comparison means "throw when no
                // digit is present".
                bool _numInPWD = Regex.IsMatch(password, NUMBERSPATTERN);
                if (_numInPWD != numInList)
                    throw new KDExceptionValidate("pwd", ResManager.LoadKDString("密码没有包含数字", "002002030002200", SubSystemType.BOS), ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS));
            }
            if (charInList)
            {
                // The same pattern as the digit test, applied to ASCII letters. For example,
                // "123456!" fails here when letters are required.
                bool _charInPWD = Regex.IsMatch(password, CHARACTERSPATTERN);
                if (_charInPWD != charInList)
                    throw new KDExceptionValidate("pwd", ResManager.LoadKDString("密码没有包含数字", "002002030002200", SubSystemType.BOS), ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS));
            }
            if (specialInList)
            {
                bool _specialInPWD = false;
                // Stops at the first set member found in the password. "abc#12" passes via '#',
                // while "abc 12" fails because a space is not in the set.
                foreach (var specialChar in SPECIALCHARSPATTERN)
                {
                    if (password.Contains(specialChar.ToString()))
                    {
                        _specialInPWD = true;
                        break;
                    }
                }
                // Reaching here means every required class was found. A policy whose list is
                // non-null but empty passes every password that fits the length bounds.
                if (_specialInPWD != specialInList)
                    throw new KDExceptionValidate("pwd", ResManager.LoadKDString("密码没有包含特殊字符", "002002030002203", SubSystemType.BOS), ResManager.LoadKDString("新密码不符合密码规则，请重新输入！", "002002030008092", SubSystemType.BOS));
            }
            return true;
        }

        /// <summary>
        /// 校验是否最近N天重复使用过的密码
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="_policy">密码策略</param>
        /// <param name="userId">用户</param>
        /// <param name="password">待校验的密码</param>
        /// <returns></returns>
        private bool CheckIsNotRepeat(Context ctx, PasswordPolicy _policy, long userId, string password)
        {
            //如果启用了密码策略，则查数据库表，是否重复使用过密码
            if (_policy.EnableNotRepeat)
            {
                // Runs only when reuse checking is enabled. A count above zero throws a validation
                // error naming the window in days rather than returning false.
                List<SqlParam> paras = new List<SqlParam>();
                // With NotRepeatDays 30, the cutoff is midnight 30 days back. The query uses a
                // strict ">", so only history rows created after that instant count as reuse.
                DateTime minDate = DateTime.Today.AddDays(0 - _policy.NotRepeatDays);
                string sqlStr = "SELECT COUNT(*) FROM T_SEC_PASSWORDHISTORY WHERE FUSERID=@FUSERID AND FPASSWORD=@FPASSWORD AND FCREATEDATE>@FCREATEDATE";
                paras.Add(new SqlParam("@FUSERID", DbType.Int64, userId));
                paras.Add(new SqlParam("@FPASSWORD", DbType.String, password));
                paras.Add(new SqlParam("@FCREATEDATE", DbType.DateTime, minDate));
                // ExecuteScalar's result goes through Convert.ToInt32, so a null scalar would
                // count as 0 and pass.
                object rstObj = DBUtils.ExecuteScalar(ctx, sqlStr, paras);
                if (System.Convert.ToInt32(rstObj) > 0)  //有密码重复使用
                {
                    throw new KDExceptionValidate("pwd", ResManager.LoadKDString("密码重复设置", "002002030002206", SubSystemType.BOS), string.Format(ResManager.LoadKDString("用户密码在{0}天内重复，请重新输入！", "002002030002209", SubSystemType.BOS), _policy.NotRepeatDays));
                }
            }
            return true;
        }

        /// <summary>
        /// AdminPasswordPolicer decides first. When it reports not Successful, its Message is
        /// returned as the label and the stored policy is never read. Otherwise the text is built
        /// exactly as GetPolicyLabel builds it.
        /// </summary>
        public string GetUserPolicyLabel(Context ctx, long userId)
        {
            ResultInfo result = AdminPasswordPolicer.GetPolicyLabel(userId);
            if (!result.Successful)
            {
                return result.Message;
            }
            else
            {
                PasswordPolicy _policy = GetInitPolicy(ctx);
                if (_policy == null)
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();

                // The value stays -1 when MinLength is 0 or less, which makes the later "length <
                // 20" test choose the range wording.
                int length = -1;
                if (_policy.MinLength > 0)
                {
                    length = _policy.MinLength;
                    if (length < 20)
                    {
                        // With MinLength 6, the range wording is filled with 6. A MinLength of 20
                        // or more switches to the fixed-length wording.
                        sb.Append(string.Format(ResManager.LoadKDString("请输入{0}-20位的密码", "002002030023007", SubSystemType.BOS), _policy.MinLength));
                    }
                    else
                    {
                        sb.Append(string.Format(ResManager.LoadKDString("请输入{0}位的密码", "002002030023008", SubSystemType.BOS), _policy.MinLength));
                    }

                }
                // The null test on _policy is redundant after the earlier early return. A null
                // CharTypes list returns only the length sentence.
                if (_policy == null || _policy.CharTypes == null)
                {
                    return sb.ToString();
                }
                // The length sentence is discarded because the character-type sentence restates
                // MinLength. If CharTypes is non-null but has no known type, the label ends up
                // empty.
                sb.Clear();

                List<string> charType = new List<string>();
                foreach (CharacterType _char in _policy.CharTypes)
                {
                    switch (_char)
                    {
                        case CharacterType.Numbers:
                            charType.Add(ResManager.LoadKDString("数字", "002002030002221", SubSystemType.BOS));
                            break;
                        case CharacterType.Chars:
                            charType.Add(ResManager.LoadKDString("字母", "002002030002224", SubSystemType.BOS));
                            break;
                        case CharacterType.Specials:
                            charType.Add(ResManager.LoadKDString("特殊字符", "002002030002227", SubSystemType.BOS));
                            break;
                        default:
                            break;
                    }
                }
                // With MinLength 8 and types Numbers and Chars, this yields the range template
                // filled with 8 and the two type names joined by the localized separator. When
                // MinLength is 0, length is -1 and the range still begins at 0.
                if (charType.Count > 0)
                {

                    if (length < 20)
                    {
                        // 请输入{0}-20位含{1}的密码
                        sb.Append(string.Format(ResManager.LoadKDString("请输入{0}-20位含{1}的密码", "002002030023009", SubSystemType.BOS), _policy.MinLength, string.Join(ResManager.LoadKDString("、", "002002030012367", SubSystemType.BOS), charType)));
                    }
                    else
                    {
                        // 请输入{0}位含{1}的密码
                        sb.Append(string.Format(ResManager.LoadKDString("请输入{0}位含{1}的密码", "002002030023010", SubSystemType.BOS), _policy.MinLength, string.Join(ResManager.LoadKDString("、", "002002030012367", SubSystemType.BOS), charType)));
                    }
                }

                return sb.ToString();
            }
        }

        public string GetPolicyLabel(Context ctx)
        {
            // Builds the same label as GetUserPolicyLabel without consulting AdminPasswordPolicer.
            // A missing policy gives an empty string.
            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            int length = -1;
            // A MinLength of 0 or less leaves length at -1 and appends nothing here.
            if (_policy.MinLength > 0)
            {
                length = _policy.MinLength;
                if (length < 20)
                {
                    sb.Append(string.Format(ResManager.LoadKDString("请输入{0}-20位的密码", "002002030023007", SubSystemType.BOS), _policy.MinLength));
                }
                else
                {
                    sb.Append(string.Format(ResManager.LoadKDString("请输入{0}位的密码", "002002030023008", SubSystemType.BOS), _policy.MinLength));
                }
            }
            if (_policy == null || _policy.CharTypes == null)
            {
                return sb.ToString();
            }
            // The length-only sentence is replaced by the combined sentence built below. A
            // CharTypes list with no recognised entries therefore produces an empty label.
            sb.Clear();

            List<string> charType = new List<string>();
            foreach (CharacterType _char in _policy.CharTypes)
            {
                switch (_char)
                {
                    case CharacterType.Numbers:
                        charType.Add(ResManager.LoadKDString("数字", "002002030002221", SubSystemType.BOS));
                        break;
                    case CharacterType.Chars:
                        charType.Add(ResManager.LoadKDString("字母", "002002030002224", SubSystemType.BOS));
                        break;
                    case CharacterType.Specials:
                        charType.Add(ResManager.LoadKDString("特殊字符", "002002030002227", SubSystemType.BOS));
                        break;
                    default:
                        break;
                }
            }
            if (charType.Count > 0)
            {
                // MinLength 19 gives the range wording and MinLength 20 the fixed wording, so the
                // label always keeps 20 as the ceiling that CheckLength enforces.
                if (length < 20)
                {
                    // 请输入{0}-20位含{1}的密码
                    sb.Append(string.Format(ResManager.LoadKDString("请输入{0}-20位含{1}的密码", "002002030023009", SubSystemType.BOS), _policy.MinLength, string.Join(ResManager.LoadKDString("、", "002002030012367", SubSystemType.BOS), charType)));
                }
                else
                {
                    // 请输入{0}位含{1}的密码
                    sb.Append(string.Format(ResManager.LoadKDString("请输入{0}位含{1}的密码", "002002030023010", SubSystemType.BOS), _policy.MinLength, string.Join(ResManager.LoadKDString("、", "002002030012367", SubSystemType.BOS), charType)));
                }
            }

            return sb.ToString();
        }

        public string GetPolicyDefaultPwd(Context ctx)
        {
            // This literal is returned when no policy exists or the policy's DefaultPWD is null or
            // converts to an empty string.
            string result = "888888";
            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy == null)
            {
                return result;
            }

            // DefaultPWD is compared through ToString, so any non-empty value is returned in its
            // string form.
            if (_policy.DefaultPWD != null && _policy.DefaultPWD.ToString() != "")
            {
                result = _policy.DefaultPWD.ToString();
            }

            return result;
        }

        /// <summary>
        /// Reset path. It hashes the plain password, rewrites the user row, clears lock and
        /// counters, refreshes the date columns for non-administrators, appends a history row and
        /// writes an audit log. CheckPassword, VerifyPassword and ResetPasswordValid depend on the
        /// columns written here.
        /// </summary>
        public void SetUserValidDate(Context ctx, long userId, string password, string isSystemGen, string salt)
        {
            // 重置用户帐号,将生成密码计入历史记录
            // 历史记录是为了重复密码检验，和用系统生成密码登陆控制
            // 兼容以前的未加盐时的密码记录
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(salt) || !ConfidentialDataSecurityUtil.IsCurVerConfidentialDataSecurityKey(salt))
            {
                // A missing or outdated salt is replaced with the current key before hashing. The
                // salt actually used is stored in FMemo, so later hashing can use the matching
                // salt.
                salt = ConfidentialDataSecurityUtil.ConfidentialDataSecurityKey;
            }
            password = ConfidentialDataSecurityUtil.GenVSecurityPW(password, salt);
            StringBuilder _sb = new StringBuilder();
            _sb.Append(string.Format("UPDATE {0} SET FPASSWORD = @FPASSWORD,  FISSYSTEMGEN = @FISSYSTEMGEN, FMemo = @FSalt", "T_SEC_USER"));
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FPASSWORD", DbType.String, password));
            sqlParams.Add(new SqlParam("@FISSYSTEMGEN", DbType.String, isSystemGen));
            sqlParams.Add(new SqlParam("@FSalt", DbType.String, salt));

            // Lock flag, unlock time, system-password login count and error count are all cleared,
            // so a reset also unlocks the account and restarts the TryUseSystemPwd and
            // RecordErrorCount counters.
            _sb.Append(", FISLOCK = @FISLOCK");
            sqlParams.Add(new SqlParam("@FISLOCK", DbType.String, "0"));
            _sb.Append(", FUNLOCKTIME = @FUNLOCKTIME");
            sqlParams.Add(new SqlParam("@FUNLOCKTIME", DbType.DateTime, null));
            _sb.Append(", FLOGINCOUNT = @FLOGINCOUNT");
            sqlParams.Add(new SqlParam("@FLOGINCOUNT", DbType.Int32, 0));
            _sb.Append(", FERRORCOUNT = @FERRORCOUNT");
            sqlParams.Add(new SqlParam("@FERRORCOUNT", DbType.Int32, 0));

            PasswordPolicy _policy = GetInitPolicy(ctx);
            // FPWDVALIDDATE receives today, the date the password was set, which
            // CheckPasswordPolicy measures back against ValidDays. FPWDMODIFYVALIDDATE instead
            // receives a future date. Without a policy, or for the administrator, neither column
            // changes.
            if (_policy != null && userId != Kingdee.BOS.Core.FormConst.AdministratorID)//超级管理员不修改密码有效日期
            {
                _sb.Append(", FPWDVALIDDATE = @FPWDVALIDDATE");
                sqlParams.Add(new SqlParam("@FPWDVALIDDATE", DbType.DateTime, DateTime.Today));
                if (_policy.EnableModify)
                {
                    // With ModifyDays 90, the modify date is written as 90 days after today.
                    DateTime _dt = DateTime.Today.AddDays(_policy.ModifyDays);
                    _sb.Append(", FPWDMODIFYVALIDDATE = @FPWDMODIFYVALIDDATE");
                    sqlParams.Add(new SqlParam("@FPWDMODIFYVALIDDATE", DbType.DateTime, _dt));
                }
            }
            _sb.Append(" WHERE FUSERID = @FUSERID");

            sqlParams.Add(new SqlParam("@FUSERID", DbType.Int64, userId));
            DBUtils.Execute(ctx, _sb.ToString(), sqlParams);

            //插入历史记录
            try
            {
                // FCREATEDATE comes from the database's NOW(), not the application clock.
                // CheckIsNotRepeat compares it against a cutoff built from DateTime.Today.
                string insertSql = "INSERT INTO T_SEC_PASSWORDHISTORY(FHISTORYID,FUSERID,FPASSWORD,FCREATEDATE) VALUES (@FHISTORYID,@FUSERID,@FPASSWORD,NOW())";
                sqlParams.Clear();
                sqlParams.Add(new SqlParam("@FHISTORYID", DbType.String, SequentialGuid.NewGuid().ToString()));
                sqlParams.Add(new SqlParam("@FUSERID", DbType.Int64, userId));
                sqlParams.Add(new SqlParam("@FPASSWORD", DbType.String, password));
                DBUtils.Execute(ctx, insertSql, sqlParams);
            }
            catch (Exception e)
            {
                // Only the message is logged. The user row update above has already run and stays
                // in place, and later reuse checks simply won't see this password.
                Logger.Info("BOS.PASSWORDHISTORY", e.Message);
                //策略密码重复设置用不了也无所谓,只是记录不了而已
            }

            //写重置用户日志
            //在当前请求的线程上使用请求参数取得用户名称存在问题
            string _username = userId.ToString();
            // The log shows ReceiverName when the user service returns a match. Otherwise it shows
            // the numeric user id.
            IUserService _userSrv = ServiceFactory.GetUserService(ctx);
            List<PhoneInfo> _users = _userSrv.GetUsePhoneById(ctx, new List<string>() { userId.ToString() });
            if (_users.Count > 0)
            {
                _username = _users[0].ReceiverName;
            }
            // Called only for its side effect: it fills in ctx's organization id before the log is
            // written.
            GetDefaultOrg(ctx, userId);
            LogObject _logObj = new LogObject
            {
                Description = string.Format(ResManager.LoadKDString("重置用户【{0}】密码", "002002030033339", SubSystemType.BOS), _username),
                Environment = OperatingEnvironment.Server,
                ObjectTypeId = "SEC_User",   // 模块ID
                OperateName = ResManager.LoadKDString("重置密码", "002002030033340", SubSystemType.BOS),
                SubSystemId = "6011",
                pkValue = Guid.NewGuid().ToString()
            };
            ServiceFactory.GetLogService(ctx).WriteLog(ctx, _logObj);
        }


        /// <summary>
        /// 当重新设置了密码策略时，处理密码的设置：
        /// 如果新的策略启用"密码有效期"，则需要把用户列表中FPWDVALIDDATE为空
        /// 的重置为当前日期
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="newPolicy"></param>
        public void ResetPasswordValid(Context ctx, PasswordPolicy newPolicy)
        {
            // Compares the stored policy with newPolicy. It must run before newPolicy is saved,
            // because afterwards GetInitPolicy returns the new policy and no change would be
            // detected.
            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy == null)
            {
                // With no previous policy, only enabling validity triggers updates. The modify
                // dates are set only when both flags are on in the new policy.
                if (newPolicy.EnableValid)
                {
                    SetValidDate(ctx, newPolicy);
                    if (newPolicy.EnableModify)
                        SetModifyValidDate(ctx, newPolicy);
                }
            }
            else
            {
                // Only changes in a flag trigger updates. A flag that is unchanged leaves every
                // user row alone. Here the modify transition is handled even if validity stays
                // off.
                if (!_policy.EnableValid && newPolicy.EnableValid)
                {
                    SetValidDate(ctx, newPolicy);
                }
                if (!_policy.EnableModify && newPolicy.EnableModify)
                {
                    SetModifyValidDate(ctx, newPolicy);
                }

                // 取消密码有效期时,将密码有效期设置为null
                if (_policy.EnableValid && !newPolicy.EnableValid)
                {
                    // Turning validity off clears the column for every user. SetEmptyValidDate's
                    // UPDATE has no WHERE clause.
                    SetEmptyValidDate(ctx, newPolicy);
                }
                // 取消密码修改有效期时,将密码修改有效期设置为null
                if (_policy.EnableModify && !newPolicy.EnableModify)
                {
                    SetEmptyModifyValidDate(ctx, newPolicy);
                }
            }
        }

        /// <summary>
        /// 设置密码有效日期为空
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="newPolicy"></param>
        private void SetEmptyValidDate(Context ctx, PasswordPolicy newPolicy)
        {
            // Updates every row of T_SEC_USER with no filter.
            string sql = "UPDATE {0} SET {1} = null";
            sql = string.Format(sql, "T_SEC_USER", "FPWDVALIDDATE");
            DBService _srv = new DBService();
            _srv.Execute(ctx, sql);
        }

        /// <summary>
        /// 设置密码修改日期为空
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="newPolicy"></param>
        private void SetEmptyModifyValidDate(Context ctx, PasswordPolicy newPolicy)
        {
            // Like SetEmptyValidDate, this affects all users, including the administrator.
            string sql = "UPDATE {0} SET {1} = null";
            sql = string.Format(sql, "T_SEC_USER", "FPWDMODIFYVALIDDATE");
            DBService _srv = new DBService();
            _srv.Execute(ctx, sql);
        }

        /// <summary>
        /// 设置密码有效日期为当前日期
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="newPolicy"></param>
        private void SetValidDate(Context ctx, PasswordPolicy newPolicy)
        {
            // Writes today plus ValidDays, and only into rows that are null or hold an earlier
            // date. With ValidDays 90, a user holding a date further than 90 days out keeps it.
            DateTime _dt = DateTime.Today.AddDays(newPolicy.ValidDays);
            string sql = "UPDATE {0} SET {1} = {2} WHERE {1} IS NULL OR {1} < {2}";
            sql = string.Format(sql, "T_SEC_USER", "FPWDVALIDDATE", "@FPWDVALIDDATE");
            SqlParam param = new SqlParam("@FPWDVALIDDATE", DbType.DateTime, _dt);
            DBUtils.Execute(ctx, sql, new List<SqlParam>() { param });
        }

        /// <summary>
        /// 设置密码修改有效日期为当前日期
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="newPolicy"></param>
        private void SetModifyValidDate(Context ctx, PasswordPolicy newPolicy)
        {
            // The same forward-only rule applied to the modify column using ModifyDays. For
            // example, a null row becomes today plus ModifyDays.
            DateTime _dt = DateTime.Today.AddDays(newPolicy.ModifyDays);
            string sql = "UPDATE {0} SET {1} = {2} WHERE {1} IS NULL OR {1} < {2}";
            sql = string.Format(sql, "T_SEC_USER", "FPWDMODIFYVALIDDATE", "@FPWDMODIFYVALIDDATE");
            SqlParam param = new SqlParam("@FPWDMODIFYVALIDDATE", DbType.DateTime, _dt);
            DBUtils.Execute(ctx, sql, new List<SqlParam>() { param });
        }

        public bool LoginCheck(Context ctx, User user)
        {
            // Always returns true and ignores both arguments.
            return true;
        }

        /// <summary>
        /// 记录连续登陆失败的次数，以确定是否被锁定
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="user"></param>
        public void RecordErrorCount(Context ctx, User user)
        {
            // 重新装载密码策略,目的是停止IsLock 参数"高级参数"-"允许N次登录失败后锁定帐号"=0时候计数
            PasswordPolicy _policy = GetInitPolicy(ctx);
            // The policy is reloaded here, so disabling error lock or removing the policy stops
            // counting at once. In that case FERRORCOUNT is left untouched.
            if (_policy == null || _policy.EnableErrorLock == false)
                return;

            // The in-memory count decides locking, while the database increments its own value.
            // With ErrorLockCount 5, a user at 4 reaches 5 and is locked in the same statement.
            user.ErrorCount++;
            string sql = "UPDATE {0} SET FERRORCOUNT = FERRORCOUNT + 1";
            sql = string.Format(sql, "T_SEC_USER");

            List<SqlParam> pars = new List<SqlParam>();
            if (user.ErrorCount >= _policy.ErrorLockCount)
            {
                user.IsLock = true;
                sql += ", FISLOCK = @FISLOCK";
                // The lock flag is passed as the char '1' under DbType.String.
                pars.Add(new SqlParam("@FISLOCK", DbType.String, '1'));

                if (_policy.EnableAutoUnlock)
                {
                    // A TimeUnit outside these three cases leaves UnlockTime at its previous
                    // value, which is still written below.
                    switch (_policy.TimeUnit)
                    {
                        case TimeUnit.Minutes:
                            user.UnlockTime = DateTime.Now.AddMinutes(_policy.HowLongUnlock);
                            break;
                        case TimeUnit.Hours:
                            user.UnlockTime = DateTime.Now.AddHours(_policy.HowLongUnlock);
                            break;
                        case TimeUnit.Days:
                            user.UnlockTime = DateTime.Now.AddDays(_policy.HowLongUnlock);
                            break;
                    }
                    sql += ", FUNLOCKTIME = @FUNLOCKTIME";
                    pars.Add(new SqlParam("@FUNLOCKTIME", DbType.DateTime, user.UnlockTime));
                }
            }
            sql += " WHERE FUSERID = @FUSERID";
            pars.Add(new SqlParam("@FUSERID", DbType.Int64, user.UserID));
            DBUtils.Execute(ctx, sql, pars);
        }

        /// <summary>
        /// 解锁所有用户
        /// </summary>
        /// <param name="ctx"></param>
        public void UnlockAllUser(Kingdee.BOS.Context ctx)
        {
            // Clears lock state for every user in one statement and writes no audit log.
            string sql = string.Format("UPDATE {0} SET FERRORCOUNT = 0, FISLOCK = '0', FUNLOCKTIME = null ", "T_SEC_USER");
            DBUtils.Execute(ctx, sql);
        }

        /// <summary>
        /// 解锁用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="user"></param>
        public void UnlockUser(Context ctx, User user)
        {
            // Only the database row is cleared. The caller's User object keeps its IsLock and
            // ErrorCount values.
            string sql = "UPDATE {0} SET FERRORCOUNT = 0, FISLOCK = '0', FUNLOCKTIME = null WHERE FUSERID = @FUSERID";
            sql = string.Format(sql, "T_SEC_USER");
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FUSERID", DbType.Int64, user.UserID));
            DBUtils.Execute(ctx, sql, pars);
            // 写解锁日志
            GetDefaultOrg(ctx, user.UserID);
            // The description uses ctx.UserName, the session's name, rather than a name looked up
            // from the user id.
            LogObject _logObj = new LogObject
            {
                Description = string.Format(ResManager.LoadKDString("用户【{0}】自动解锁", "002002030033341", SubSystemType.BOS), ctx.UserName),
                Environment = OperatingEnvironment.Server,
                ObjectTypeId = "SEC_User",   // 模块ID
                OperateName = ResManager.LoadKDString("用户解锁", "002002030033342", SubSystemType.BOS),
                SubSystemId = "6011",
                pkValue = Guid.NewGuid().ToString()
            };
            ServiceFactory.GetLogService(ctx).WriteLog(ctx, _logObj);
        }

        /// <summary>
        /// 锁定用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="_policy"></param>
        /// <param name="user"></param>
        private void LockUser(Context ctx, PasswordPolicy _policy, User user)
        {
            // Sets the unlock time to now plus HowLongUnlock whether or not auto-unlock is
            // enabled. VerifyPWError calls it after RecordErrorCount has already set the lock.
            string sql = "UPDATE {0} SET FISLOCK = '1', FUNLOCKTIME = @FUNLOCKTIME WHERE FUSERID = @FUSERID";
            sql = string.Format(sql, "T_SEC_USER");
            List<SqlParam> pars = new List<SqlParam>();
            DateTime dtPlus = DateTime.Now;
            switch (_policy.TimeUnit)
            {
                case TimeUnit.Days:
                    dtPlus = dtPlus.AddDays(_policy.HowLongUnlock);
                    break;
                case TimeUnit.Hours:
                    dtPlus = dtPlus.AddHours(_policy.HowLongUnlock);
                    break;
                case TimeUnit.Minutes:
                    dtPlus = dtPlus.AddMinutes(_policy.HowLongUnlock);
                    break;
            }
            pars.Add(new SqlParam("@FUNLOCKTIME", DbType.DateTime, dtPlus));
            pars.Add(new SqlParam("@FUSERID", DbType.Int64, user.UserID));
            DBUtils.Execute(ctx, sql, pars);

            // 写系统日志
            GetDefaultOrg(ctx, user.UserID);
            // The lock is recorded in the system log under ctx.UserName after the update.
            LogObject _logObj = new LogObject
            {
                Description = string.Format(ResManager.LoadKDString("密码输入错误超过次数，锁定用户【{0}】", "002002030033343", SubSystemType.BOS), ctx.UserName),
                Environment = OperatingEnvironment.Server,
                ObjectTypeId = "SEC_User",   // 模块ID
                OperateName = ResManager.LoadKDString("用户锁定", "002002030033344", SubSystemType.BOS),
                SubSystemId = "6011",
                pkValue = Guid.NewGuid().ToString()
            };
            ServiceFactory.GetLogService(ctx).WriteLog(ctx, _logObj);
        }

        /// <summary>
        /// 检查用户登录时段是否超出控制
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="user"></param>
        /// <returns>true表示允许登录</returns>
        private bool CheckTimeLimitRule(Context ctx, User user)
        {
            // The exemption tests user.UserID, not ctx.UserId, the session's user id.
            // VerifyPassword only sets ctx.UserId after this check.
            if (user.UserID == FormConst.AdministratorID)
                return true;

            // The user id is a long formatted into the SQL text, so only digits reach the
            // statement.
            string sqlApply = "SELECT FRULEID FROM T_SEC_TIMELIMITRULEAPPLY WHERE FUSERID={0}";
            IDBService dbService = ServiceFactory.GetDBService(ctx);
            DataSet dsApply = dbService.ExecuteDataSet(ctx, string.Format(sqlApply, user.UserID));
            List<string> ruleIds = new List<string>();
            // A user with no applied rules may log in at any time.
            if (dsApply == null || dsApply.Tables.Count == 0 || dsApply.Tables[0].Rows.Count == 0)
                return true;
            foreach (DataRow _dr in dsApply.Tables[0].Rows)
            {
                ruleIds.Add(_dr[0].ToString());
            }
            OQLFilter filterRule = new OQLFilter();
            // Rule ids are joined as raw text into an IN list.
            filterRule.Add(new OQLFilterHeadEntityItem { FilterString = string.Format(" FRULEID in ({0})", string.Join(",", ruleIds)) });
            IViewService _vSrv = ServiceFactory.GetViewService(ctx);
            DynamicObject[] _ruleObjs = _vSrv.Load(ctx, "SEC_TimeLimitRule", null, filterRule);
            // 取得对应用户的组织ID
            IPermissionService _permSrv = ServiceHelper.GetService<IPermissionService>();
            List<Organization> userOrgs = _permSrv.GetUserOrg(ctx);
            foreach (DynamicObject _ruleObj in _ruleObjs)
            {
                TimeLimitRule rule = new TimeLimitRule(_ruleObj);
                // 判断该时段策略是否对应当前用户的组织
                IEnumerable<Organization> orgs = userOrgs.Where(p => p.Id == rule.OrgID);
                if (ListUtils.IsEmpty(orgs))
                    continue;
                // Every applicable rule must pass. With an EveryDay rule from 08:00 to 18:00, a
                // login at 19:30 returns false. Both window edges are inclusive.
                switch (rule.LimitType)
                {
                    case LimitType.EveryDay:
                        if (rule.StartTime.TimeOfDay > DateTime.Now.TimeOfDay
                            || rule.EndTime.TimeOfDay < DateTime.Now.TimeOfDay)
                            return false;
                        break;
                    case LimitType.CalendarDate:
                        // CalendarDate compares full date and time values, not just the time of
                        // day.
                        if (rule.StartTime > DateTime.Now || rule.EndTime < DateTime.Now)
                            return false;
                        break;
                    case LimitType.WeekDay:
                        // WeekDay rules need both the weekday listed and the current time inside
                        // the window.
                        if (!rule.DayOfWeeks.Contains(DateTime.Now.DayOfWeek))
                            return false;
                        if (rule.StartTime.TimeOfDay > DateTime.Now.TimeOfDay
                            || rule.EndTime.TimeOfDay < DateTime.Now.TimeOfDay)
                            return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查用户是否被锁定
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="_policy"></param>
        /// <param name="user"></param>
        /// <param name="verifyPassword"></param>
        /// <returns></returns>
        private bool CheckUserIsLockPolicy(Context ctx, PasswordPolicy _policy, User user, LoginResult verifyPassword)
        {
            // Only acts when the policy enables error lock and the user is flagged as locked. A
            // null policy passes through.
            if (_policy != null && _policy.EnableErrorLock && user.IsLock)
            {
                if (_policy.EnableAutoUnlock)
                {
                    // An unlock time already past clears the row and allows the login to continue
                    // to the password check.
                    if (user.UnlockTime < DateTime.Now)
                    {
                        UnlockUser(ctx, user);
                        return true;
                    }
                }

                // With auto-unlock, the result is IllegalPassword with a "try later" message.
                // Without it, only the message is set, leaving LoginResultType at its initial
                // value.
                if (_policy.EnableAutoUnlock)
                {
                    verifyPassword.LoginResultType = LoginResultType.IllegalPassword;
                    GetTimeDiff(_policy, user);
                    verifyPassword.Message = string.Format(ResManager.LoadKDString("用户密码输入错误次数超限，请稍后再试，或者联系系统管理员解锁。", "002002000019766", SubSystemType.BOS));
                    return false;
                }
                verifyPassword.Message = string.Format(ResManager.LoadKDString("用户密码输入错误次数超限，请联系系统管理员解锁。", "002002000019765", SubSystemType.BOS));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a localized "N days N hours N minutes" text from the TimeSpan's components. A gap
        /// of 1 day 2 hours 30 minutes gives all three parts.
        /// </summary>
        private string GetTimeDiff(PasswordPolicy _policy, Kingdee.BOS.BusinessEntity.User user)
        {
            DateTime now = DateTime.Now;
            TimeSpan diff = user.UnlockTime - now;
            int days = diff.Days;
            int hours = diff.Hours;
            int minutes = diff.Minutes;
            string result = string.Empty;
            if (days > 0)
            {
                result += string.Format(ResManager.LoadKDString("{0}天", "002002030034042", SubSystemType.BOS), days);
            }
            if (hours > 0)
            {
                result += string.Format(ResManager.LoadKDString("{0}小时", "002002030034043", SubSystemType.BOS), hours);
            }
            if (minutes > 0)
            {
                result += string.Format(ResManager.LoadKDString("{0}分钟", "002002030034044", SubSystemType.BOS), minutes);
            }

            // Under a minute, or a past unlock time with no positive part, falls back to the fixed
            // one-minute text. For example, 40 seconds gives "1分钟".
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(result))
            {
                result += ResManager.LoadKDString("1分钟", "002002030034045", SubSystemType.BOS);
            }

            return result;
        }

        /// <summary>
        /// 检查密码相关策略是否符合
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="_policy"></param>
        /// <param name="user"></param>
        /// <param name="verifyPassword"></param>
        /// <returns></returns>
        private bool CheckPasswordPolicy(Context ctx, PasswordPolicy _policy, User user, LoginResult verifyPassword)
        {
            // The exemption tests ctx.UserId, which holds the session's value from before
            // VerifyPassword assigns the verified user.
            if (ctx.UserId == FormConst.AdministratorID || _policy == null)
                return true;

            // DateTime.MinValue is read as "no date stored" and skips the check. With ValidDays
            // 90, a date set exactly 90 days ago is already expired because the test is "<=".
            if (_policy.EnableValid && user.PwdValidDate != DateTime.MinValue) //启用了密码有效期 + 该用户的日期不是最小值
            {
                if (user.PwdValidDate <= DateTime.Today.AddDays(-_policy.ValidDays))
                {
                    verifyPassword.Message = string.Format(ResManager.LoadKDString("用户密码已过期！", "002002030008095", SubSystemType.BOS));
                    return false;
                }
            }

            // The modify check measures the same PwdValidDate against ModifyDays and applies only
            // when validity is also enabled.
            if (_policy.EnableValid && _policy.EnableModify && user.PwdValidDate != DateTime.MinValue)//启用了密码修改 + 启用了密码有效 + 该用户的日期不是最小值
            {
                if (user.PwdValidDate <= DateTime.Today.AddDays(-_policy.ModifyDays))
                {
                    verifyPassword.Message = string.Format(ResManager.LoadKDString("用户密码超期未修改，请与系统管理员联系！", "002002030008098", SubSystemType.BOS));
                    return false;
                }
            }
            // DisableSysPWD wins over EnableSysPWD. When it is set, a system-generated password is
            // rejected before any login count is used.
            if (_policy.DisableSysPWD)//禁止使用系统生成密码
            {
                if (user.IsSystemGen)//系统生成
                {
                    verifyPassword.LoginResultType = LoginResultType.PWInvalid_Required;
                    verifyPassword.Message = ResManager.LoadKDString("为了使用安全，请将系统生成密码修改为个人密码！", "002002030023175", Kingdee.BOS.Resource.SubSystemType.BOS);
                    return false;
                }
            }
            else if (_policy.EnableSysPWD)// 可以使用系统生成密码
            {
                if (user.IsSystemGen)
                {
                    // TryUseSystemPwd increments LoginCount. With SysPWDCount 3, a count of 2
                    // becomes 3 and is saved, then the check below returns a must-change warning.
                    // On the next login, 3 becomes 4, which exceeds 3, and the login is refused.
                    if (TryUseSystemPwd(ctx, user) == false)
                    {
                        verifyPassword.LoginResultType = LoginResultType.IllegalPassword;
                        verifyPassword.Message = ResManager.LoadKDString("用系统生成密码登陆系统超过控制次数，请与系统管理员联系！", "002002030008116", SubSystemType.BOS);
                        return false;
                    }
                    else
                    {
                        // Returning false with AdminUser still ends VerifyPassword early, so the
                        // later checks don't run on this login.
                        if (user.LoginCount >= _policy.SysPWDCount)
                        {
                            verifyPassword.LoginResultType = LoginResultType.AdminUser;
                            verifyPassword.Message = ResManager.LoadKDString("使用系统生成密码登陆系统达到控制次数，请修改密码，否则下次将不能登录系统！", "002002030008119", SubSystemType.BOS);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 重置前连续错误次数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="user"></param>
        private void ResetErrorCount(Context ctx, User user)
        {
            // The WHERE clause skips rows that are already at zero, so a correct password for a
            // clean account writes nothing.
            user.ErrorCount = 0;
            string sql = "UPDATE {0} SET FERRORCOUNT = 0 WHERE FUSERID = @FUSERID AND FERRORCOUNT>0 ";
            sql = string.Format(sql, "T_SEC_USER");
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FUSERID", DbType.Int64, user.UserID));
            DBUtils.Execute(ctx, sql, pars);
        }

        public bool TryUseSystemPwd(Context ctx, User user)
        {
            // Without a policy, or with EnableSysPWD off, the count is neither changed nor
            // checked.
            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy == null)
                return true;
            if (_policy.EnableSysPWD)//启用系统生成密码策略
            {
                // The in-memory count is raised before the test. The database is incremented only
                // when the login is still allowed, so refused attempts don't advance FLOGINCOUNT.
                user.LoginCount++;
                if (user.LoginCount > _policy.SysPWDCount)//使用系统生成密码登陆的次数大于允许使用系统生成密码登陆的次数,不允许登陆
                {
                    return false;
                }
                string sql = "UPDATE {0} SET FLOGINCOUNT = FLOGINCOUNT + 1 WHERE FUSERID = @FUSERID";
                sql = string.Format(sql, "T_SEC_USER");
                List<SqlParam> pars = new List<SqlParam>();
                pars.Add(new SqlParam("@FUSERID", DbType.Int64, user.UserID));
                DBUtils.Execute(ctx, sql, pars);
            }
            return true;
        }

        public string GetAlertInfo(Context ctx)
        {
            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy == null)
                return string.Empty;
            // The row is looked up by ctx.UserId, so VerifyPassword assigns that id before calling
            // here.
            string sql = @"select FUserID, FName, FDescription, FPrimaryGroup, FPassword,FISLOCK,FUNLOCKTIME,
                                 FPWDVALIDDATE,FPWDMODIFYVALIDDATE,FISSYSTEMGEN,FLOGINCOUNT,FERRORCOUNT,FFORBIDSTATUS
                                 FROM t_sec_user where FUserID = @FUserID";
            SqlParam param = new SqlParam("@FUserID", DbType.Int64, ctx.UserId);
            User user = DBUtils
                    .ExecuteDynamicObject(ctx, sql, User.UserType,null, CommandType.Text, param)
                    .FirstOrDefault() as User;

            string alertInfo = string.Empty;
            if (_policy.EnableValid && _policy.EnableModify && _policy.EnableModifyAlert)// 启用密码修改的提醒
            {
                // With ModifyDays 90 and ModifyAlertDays 7, the alert fires once the password is
                // at least 83 days old. A password set 85 days ago gives day = 5.
                if (user.PwdValidDate <= DateTime.Today.AddDays(_policy.ModifyAlertDays - _policy.ModifyDays))
                {
                    int day = (user.PwdValidDate - (DateTime.Today.AddDays(0 - _policy.ModifyDays))).Days;
                    alertInfo += string.Format(ResManager.LoadKDString("用户密码在{0}天后到期，需要现在修改密码？", "002002030034937", SubSystemType.BOS), day);
                    // The modify alert returns at once, so it takes precedence over the validity
                    // alert below.
                    return alertInfo;
                }
            }
            if (_policy.EnableValid && _policy.EnableAlert)
            {
                // The validity alert follows the same arithmetic using ValidDays and AlertDays.
                // With ValidDays 60 and AlertDays 10, it fires from day 50.
                if (user.PwdValidDate <= DateTime.Today.AddDays(_policy.AlertDays - _policy.ValidDays))
                {
                    int day = (user.PwdValidDate - (DateTime.Today.AddDays(0 - _policy.ValidDays))).Days;
                    alertInfo += string.Format(ResManager.LoadKDString("用户密码在{0}天后到期，需要现在修改密码？", "002002030034937", SubSystemType.BOS), day);
                }
            }
            return alertInfo;
        }

        public LoginResult VerifyPassword(Context ctx, string password, User user)
        {
            // Setting the thread culture first makes every resource string loaded afterwards use
            // the user's locale.
            Thread.CurrentThread.CurrentCulture = ctx.UserLocale;

            LoginResult verifyPassword = new LoginResult();
            PasswordPolicy _policy = GetInitPolicy(ctx);
            #region 锁定
            // A null policy is passed on; the steps before VerifyPWPolity skip their policy rules
            // when it is null.
            if (!CheckUserIsLockPolicy(ctx, _policy, user, verifyPassword))
                return verifyPassword;
            #endregion

            #region 错误校验
            // Hash mismatch is checked after the lock check, so a locked user gets the lock
            // message even with a correct password.
            if (!VerifyPWError(ctx, _policy, verifyPassword, password, user))
                return verifyPassword;
            #endregion

            #region 密码配置、系统生成密码检查
            if (!CheckPasswordPolicy(ctx, _policy, user, verifyPassword))
                return verifyPassword;
            #endregion

            #region 超管密码校验
            // These administrator checks run for every user id passed in. AdminPasswordPolicer
            // receives 0 when user is null.
            ResultInfo adminVerifyPasswordResult = AdminPasswordPolicer.ForceVerifyPassword(ctx, user != null ? user.UserID : 0, password);
            if (!adminVerifyPasswordResult.Successful)
            {
                verifyPassword.LoginResultType = LoginResultType.PWInvalid_Required;
                verifyPassword.Message = ResManager.LoadKDString("为了使用安全，请将系统生成密码修改为个人密码！", "002002030023175", Kingdee.BOS.Resource.SubSystemType.BOS);
                return verifyPassword;
            }
            #endregion

            #region 超管密码强度校验
            ResultInfo verifyPasswordResult = AdminPasswordPolicer.VerifyPassword(ctx, user != null ? user.UserID : 0, password);
            if (!verifyPasswordResult.Successful)
            {
                //如果是ACS 不允许通过
                if (ctx.DatabaseCategory == Context.DataBaseCategory.Cloud)
                {
                    verifyPassword.LoginResultType = LoginResultType.PWInvalid_Required;
                }
                else
                {
                    verifyPassword.LoginResultType = LoginResultType.AdminUser;
                }
                verifyPassword.Message = ResManager.LoadKDString("您目前的登录密码强度较弱，存在安全隐患，为了保障系统安全，请重新设置为强密码（8-20位，含数字、字母、特殊字符的密码）。", "002002030035035", Kingdee.BOS.Resource.SubSystemType.BOS);
                return verifyPassword;
            }
            #endregion
            #region 策略检查

            // A null policy, which the earlier steps let through, is rejected here as an undefined
            // policy.
            if (!VerifyPWPolity(_policy, verifyPassword, password))
                return verifyPassword;

            #endregion

            #region 登陆时段检查
            // 登陆时段内持有当前时段账户的用户是可以登陆系统的
            // 否则用户控制时段登陆系统,需要与系统管理员联系
            if (CheckTimeLimitRule(ctx, user) == false)
            {
                verifyPassword.LoginResultType = LoginResultType.IllegalPassword;
                verifyPassword.Message = String.Format(ResManager.LoadKDString("用户{0}超出控制时段登录系统，请与系统管理员联系！", "002002030008122", SubSystemType.BOS), ctx.UserName);
                return verifyPassword;
            }
            #endregion

            // ctx.UserId is assigned only after every check has passed. GetAlertInfo below reads
            // the user row by this id.
            ctx.UserId = user.UserID;
            string info = GetAlertInfo(ctx);
            if (string.IsNullOrEmpty(info))
            {
                verifyPassword.LoginResultType = LoginResultType.Successful;
            }
            else
            {
                // An expiry alert is reported as AdminUser carrying the alert text instead of
                // Successful.
                verifyPassword.LoginResultType = LoginResultType.AdminUser;
                verifyPassword.Message = info;
            }

            // 存量的租户使用的还是2048B的老的ctx.salt,不要影响到不要影响到老的租户,spolet先先处理登录.
            if (!ConfidentialDataSecurityUtil.IsCurVerConfidentialDataSecurityKey(ctx.Salt) && !KDConfiguration.Current.IsManagementSite)
            {
                // Re-keying goes through SetUserValidDate. Besides rehashing, this clears lock and
                // counters, marks the password as not system-generated, adds a history row, writes
                // a reset log and moves FPWDVALIDDATE to today for non-administrators.
                var newSalt = ConfidentialDataSecurityUtil.ConfidentialDataSecurityKey;
                ctx.Salt = newSalt;
                SetUserValidDate(ctx, ctx.UserId, password, "0", ctx.Salt);
            }

            return verifyPassword;
        }

        private bool VerifyPWPolity(PasswordPolicy _policy, LoginResult verifyPassword, string password)
        {
            // Unlike the other steps, a missing policy here fails the login with IllegalPassword.
            if (_policy == null)
            {
                verifyPassword.LoginResultType = LoginResultType.IllegalPassword;
                verifyPassword.Message = ResManager.LoadKDString("系统没有定义密码策略，请联系管理员。", "002002030008125", SubSystemType.BOS);
                return false;
            }
            else
            {
                // CheckFormat signals failure by throwing, so the catch block is the usual failure
                // path. IsMandatory decides between a forced change and a prompt.
                try
                {
                    if (!CheckFormat(_policy, password))
                    {
                        if (_policy.IsMandatory)
                        {
                            verifyPassword.LoginResultType = LoginResultType.PWInvalid_Required;
                            verifyPassword.Message = ResManager.LoadKDString("密码规则已经调整，密码不符合密码规则，请修改密码，否则将无法进入系统.", "002002030008128", SubSystemType.BOS);
                            return false;
                        }
                        verifyPassword.LoginResultType = LoginResultType.AdminUser;
                        verifyPassword.Message = ResManager.LoadKDString("密码规则已经调整，密码不符合密码规则，重新修改密码？", "002002030008131", SubSystemType.BOS);
                        return false;
                    }
                }
                catch
                {
                    // Any exception is treated as a format failure. The thrown message is dropped
                    // in favour of the generic rule-changed text.
                    if (_policy.IsMandatory)
                    {
                        verifyPassword.LoginResultType = LoginResultType.PWInvalid_Required;
                        verifyPassword.Message = ResManager.LoadKDString("密码规则已经调整，密码不符合密码规则，请修改密码，否则将无法进入系统.", "002002030008128", SubSystemType.BOS);
                        return false;
                    }
                    verifyPassword.LoginResultType = LoginResultType.AdminUser;
                    verifyPassword.Message = ResManager.LoadKDString("密码规则已经调整，密码不符合密码规则，重新修改密码？", "002002030008131", SubSystemType.BOS);
                    return false;
                }
            }
            return true;
        }

        private bool VerifyPWError(Context ctx, PasswordPolicy _policy, LoginResult verifyPassword, string password, User user)
        {
            // Hashes the entered password with the user's stored salt and compares it to the
            // stored hash as an ordinal string comparison.
            string newpwd = ConfidentialDataSecurityUtil.GenVSecurityPW(password, user.Salt);
            if (newpwd != user.Password)
            {
                // RecordErrorCount may already set the lock in the database. LockUser then
                // rewrites the unlock time and adds a log entry when the in-memory count has
                // reached the limit.
                RecordErrorCount(ctx, user);
                verifyPassword.LoginResultType = LoginResultType.Failure;
                verifyPassword.Message = ResManager.LoadKDString("用户名或密码错误！", "002002030008134", SubSystemType.BOS);
                if (_policy != null && user != null && _policy.EnableErrorLock)
                {
                    if (user.ErrorCount >= _policy.ErrorLockCount)
                    {
                        LockUser(ctx, _policy, user);
                    }
                }

                // The failed attempt is logged after any lock is applied.
                LogPWDError(ctx, user);
                return false;
            }
            // A correct password clears the consecutive-failure count both in memory and in the
            // database.
            ResetErrorCount(ctx, user); //如果密码正确，则将连续错误计算器清零
            return true;
        }

        private void LogPWDError(Context ctx, User user)
        {
            try
            {
                // Any failure while building or writing this log is swallowed, so logging never
                // blocks the login result.
                GetDefaultOrg(ctx, user.UserID);
                ILogService _logSrv = ServiceHelper.GetService<Kingdee.BOS.Contracts.ILogService>();
                // The client address from ClientInfo, when present, replaces the context's own
                // IpAddress.
                var clientIP = GetComputerIP(ctx.IpAddress);
                if (!ObjectUtils.IsNullOrEmpty(ctx.ClientInfo))
                {
                    clientIP = GetComputerIP(ctx.ClientInfo.IpAddress);
                }
                LogObject _logObj = new LogObject
                {
                    Description = string.Format(ResManager.LoadKDString("登陆失败 用户名称:{0} 客户端IP:{1} 网关IP:{2}", "002002030031642", SubSystemType.BOS), ctx.UserName, clientIP, GetComputerIP(ctx.GateWayIp)),
                    Environment = OperatingEnvironment.Client,
                    ObjectTypeId = "SEC_User",   // 模块ID
                    OperateName = ResManager.LoadKDString("用户登录", "002002030037459", SubSystemType.BOS),
                    pkValue = ""
                };
                _logSrv.WriteLog(ctx, _logObj);
            }
            catch (Exception)
            {
                //写日志不能登录也无所谓,只是为日后查找重要问题使用;
                Logger.Info("BOS", "LogPWDError Error: " + ctx.UserId);
            }
        }

        private void GetDefaultOrg(Context ctx, long userId)
        {
            // Fills in ctx's organization id only when organization info exists and its ID is
            // empty or -1. The shared context is mutated for later calls on it.
            if (ctx.CurrentOrganizationInfo != null)
            {
                if (ObjectUtils.IsNullOrEmpty(ctx.CurrentOrganizationInfo.ID) || ctx.CurrentOrganizationInfo.ID == -1)
                {
                    OrganizationInfo org = ServiceFactory.GetService<IOrganizationService>(ctx).GetDefaultOrganizations(ctx, userId);
                    ctx.CurrentOrganizationInfo.ID = org.ID;
                }
            }
        }

        private string GetComputerIP(string ipAddress)
        {
            if (StringUtils.IsEmpty(ipAddress))
            {
                // An empty address is shown as a single space, so the log text keeps its layout.
                return " ";
            }
            // The IPv6 loopback "::1" is shown in its IPv4 form.
            if (ipAddress == "::1")
            {
                ipAddress = "127.0.0.1";
            }
            return ipAddress;
        }

        /// <summary>
        /// 一个挺简单的功能,现在没必要有这个函数
        /// 
        /// 以后万一需要在这个函数去内部重置密码有效日期的时候,需要多一个secservice的密码设置的服务
        /// 提供 userId:long   password:CLR加密过的字符串:string
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="newPolicy"></param>
        public void UpdateValidDate(Kingdee.BOS.Context ctx, PasswordPolicy newPolicy)
        {
            // Runs only for the administrator and otherwise just logs. Both date columns become
            // today on every row that is null or earlier than ten years ahead, which covers almost
            // every stored date.
            if (ctx.UserId == Kingdee.BOS.Core.FormConst.AdministratorID)
            {
                DateTime now = DateTime.Today;
                string sql = "UPDATE {0} SET {1} = {2} WHERE {1} IS NULL OR {1} < {3}";
                sql = string.Format(sql, "T_SEC_USER", "FPWDVALIDDATE", "@FPWDVALIDDATE", "@LastTenYear");
                // The parameter is named "LastTenYear" but holds today plus ten years. A row
                // holding a date 30 days ahead is therefore reset to today.
                List<SqlParam> sqlParams = new List<SqlParam>() { new SqlParam("@FPWDVALIDDATE", DbType.DateTime, now), new SqlParam("@LastTenYear", System.Data.DbType.DateTime, System.DateTime.Today.AddYears(10)) };
                DBUtils.Execute(ctx, sql, sqlParams);
                sql = "UPDATE {0} SET {1} = {2} WHERE {1} IS NULL OR {1} < {3}";
                sql = string.Format(sql, "T_SEC_USER", "FPWDMODIFYVALIDDATE", "@FPWDMODIFYVALIDDATE", "@LastTenYear");
                sqlParams = new List<SqlParam>() { new SqlParam("@FPWDMODIFYVALIDDATE", DbType.DateTime, now), new SqlParam("@LastTenYear", System.Data.DbType.DateTime, System.DateTime.Today.AddYears(10)) };
                DBUtils.Execute(ctx, sql, sqlParams);
                Logger.Info("BOS", "UpdateValidDate  " + ctx.UserId);
            }
            else
            {
                Logger.Info("BOS", "UpdateValidDate Error: " + ctx.UserId);
            }
        }


        /// <summary>
        /// 用户重设密码功能,区别 重置密码 是 管理员-》用户 的操作, 而  找回密码是 用户-》用户 的操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        public void ResetPwdValidDate(Context ctx, long userId, string password, string isSystemGen, string salt)
        {
            // 重置用户帐号,将生成密码计入历史记录
            // 历史记录是为了重复密码检验，和用系统生成密码登陆控制
            // 兼容以前的未加盐时的密码记录
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(salt) || !ConfidentialDataSecurityUtil.IsCurVerConfidentialDataSecurityKey(salt))
            {
                salt = ConfidentialDataSecurityUtil.ConfidentialDataSecurityKey;
            }
            // Self-service variant of SetUserValidDate with the same salt handling, column resets
            // and date rules. Here the history insert is not wrapped, so its failure propagates
            // after the user row is already updated. Only the audit log is wrapped.
            password = ConfidentialDataSecurityUtil.GenVSecurityPW(password, salt);
            StringBuilder _sb = new StringBuilder();
            _sb.Append(string.Format("UPDATE {0} SET FPASSWORD = @FPASSWORD,  FISSYSTEMGEN = @FISSYSTEMGEN, FMemo = @FSalt", "T_SEC_USER"));
            List<SqlParam> sqlParams = new List<SqlParam>();
            sqlParams.Add(new SqlParam("@FPASSWORD", DbType.String, password));
            sqlParams.Add(new SqlParam("@FISSYSTEMGEN", DbType.String, isSystemGen));
            sqlParams.Add(new SqlParam("@FSalt", DbType.String, salt));

            _sb.Append(", FISLOCK = @FISLOCK");
            sqlParams.Add(new SqlParam("@FISLOCK", DbType.String, "0"));
            _sb.Append(", FUNLOCKTIME = @FUNLOCKTIME");
            sqlParams.Add(new SqlParam("@FUNLOCKTIME", DbType.DateTime, null));
            _sb.Append(", FLOGINCOUNT = @FLOGINCOUNT");
            sqlParams.Add(new SqlParam("@FLOGINCOUNT", DbType.Int32, 0));
            _sb.Append(", FERRORCOUNT = @FERRORCOUNT");
            sqlParams.Add(new SqlParam("@FERRORCOUNT", DbType.Int32, 0));

            PasswordPolicy _policy = GetInitPolicy(ctx);
            if (_policy != null && userId != Kingdee.BOS.Core.FormConst.AdministratorID)//超级管理员不修改密码有效日期
            {
                _sb.Append(", FPWDVALIDDATE = @FPWDVALIDDATE");
                sqlParams.Add(new SqlParam("@FPWDVALIDDATE", DbType.DateTime, DateTime.Today));
                if (_policy.EnableModify)
                {
                    DateTime _dt = DateTime.Today.AddDays(_policy.ModifyDays);
                    _sb.Append(", FPWDMODIFYVALIDDATE = @FPWDMODIFYVALIDDATE");
                    sqlParams.Add(new SqlParam("@FPWDMODIFYVALIDDATE", DbType.DateTime, _dt));
                }
            }
            _sb.Append(" WHERE FUSERID = @FUSERID");

            sqlParams.Add(new SqlParam("@FUSERID", DbType.Int64, userId));
            DBUtils.Execute(ctx, _sb.ToString(), sqlParams);

            //插入历史记录
            string insertSql = "INSERT INTO T_SEC_PASSWORDHISTORY(FHISTORYID,FUSERID,FPASSWORD,FCREATEDATE) VALUES (@FHISTORYID,@FUSERID,@FPASSWORD,NOW())";
            sqlParams.Clear();
            sqlParams.Add(new SqlParam("@FHISTORYID", DbType.String, SequentialGuid.NewGuid().ToString()));
            sqlParams.Add(new SqlParam("@FUSERID", DbType.Int64, userId));
            sqlParams.Add(new SqlParam("@FPASSWORD", DbType.String, password));
            DBUtils.Execute(ctx, insertSql, sqlParams);

            //写重置用户日志
            try
            {
                //在当前请求的线程上使用请求参数取得用户名称存在问题
                string _username = userId.ToString();
                // Any failure in the name lookup, organization lookup or logging is swallowed, so
                // the reset stands even without a log entry.
                IUserService _userSrv = ServiceFactory.GetUserService(ctx);
                List<PhoneInfo> _users = _userSrv.GetUsePhoneById(ctx, new List<string>() { userId.ToString() });
                if (_users.Count > 0)
                {
                    _username = _users[0].ReceiverName;
                }
                GetDefaultOrg(ctx, userId);
                LogObject _logObj = new LogObject
                {
                    Description = string.Format(ResManager.LoadKDString("用户【{0}】找回密码", "002002030033345", SubSystemType.BOS), _username),
                    Environment = OperatingEnvironment.Server,
                    ObjectTypeId = "SEC_User",   // 模块ID
                    OperateName = ResManager.LoadKDString("找回密码", "002002030033346", SubSystemType.BOS),
                    SubSystemId = "6011",
                    pkValue = Guid.NewGuid().ToString()
                };
                ServiceFactory.GetLogService(ctx).WriteLog(ctx, _logObj);
            }
            catch (Exception)
            {
                //找回密码日志无所谓
            }
        }
    }
}
