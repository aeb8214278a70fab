/*
 * Reads and writes the base-platform system parameters stored under the form key
 * "BD_BasePlatform". GetBasePlatSysParam loads that parameter object and copies a few fields onto
 * a BasePlatSystemParamInfo that starts from false and Without defaults. IsGetIndividuation reads
 * those settings through the service factory and then checks a per-user parameter.
 * SetOnlyAdminLogin loads the same object, or builds an empty one from the form metadata, sets one
 * flag and saves it back. Load failures are logged and swallowed, so callers get a result object
 * instead of an exception.
 */
using System;
using System.Linq;
using System.Text;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BaseService
{
    public class BasePlatService : IBasePlatService
    {
        /// <summary>
        /// 获取基础平台-系统参数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns></returns>
        public BasePlatSystemParamInfo GetBasePlatSysParam(Context ctx)
        {
            // These defaults are what callers get when no parameter object exists, a field is
            // absent or loading throws; IsEnabledForbidOrgQuery is not set here and keeps its type
            // default of false.
            BasePlatSystemParamInfo result = new BasePlatSystemParamInfo()
            {
                EnableForbiddenOrg = false,
                FUserPicType = UserDefaultPic.Without,
                CloseIndividuation = false,
                IsStartOnlyAdminLogin = false
            };
            try
            {
                ISystemParameterService sysService = ServiceFactory.GetService<ISystemParameterService>(ctx);
                DynamicObject bdSysArgs = sysService.Load(ctx, 0, 0, "BD_BasePlatform");

                if (bdSysArgs != null)
                {
                    // The field is read only if the loaded object's type contains it, so a
                    // parameter type without the field leaves the default instead of failing on
                    // the indexer.
                    if (DynamicObjectUtils.Contains(bdSysArgs, "FUserPicType"))
                    {
                        // A blank or whitespace value maps to Without; otherwise Enum.Parse
                        // accepts either a member name or its numeric text, and text matching
                        // neither throws, which the catch below turns into a log entry with the
                        // remaining flags left at their defaults.
                        result.FUserPicType = ObjectUtils.IsNullOrEmptyOrWhiteSpace(bdSysArgs["FUserPicType"]) ? UserDefaultPic.Without : (UserDefaultPic)Enum.Parse(typeof(UserDefaultPic), ObjectUtils.GetString(bdSysArgs["FUserPicType"]));
                    }

                    // Flags are compared as text, case-insensitively, against "True", so a stored
                    // boolean true (Convert.ToString gives "True") or the string "true" both
                    // enable it, while null or any other text leaves it false.
                    if (DynamicObjectUtils.Contains(bdSysArgs, "FCloseIndividuation") && StringUtils.EqualsIgnoreCase(Convert.ToString(bdSysArgs["FCloseIndividuation"]), "True"))
                    {
                        result.CloseIndividuation = true;
                    }

                    if (DynamicObjectUtils.Contains(bdSysArgs, "FIsEnabledForbidOrgQuery") && StringUtils.EqualsIgnoreCase(Convert.ToString(bdSysArgs["FIsEnabledForbidOrgQuery"]), "True"))
                    {
                        result.IsEnabledForbidOrgQuery = true;
                    }

                    if (DynamicObjectUtils.Contains(bdSysArgs, "FStartOnlyAdminLogin") && StringUtils.EqualsIgnoreCase(Convert.ToString(bdSysArgs["FStartOnlyAdminLogin"]), "True"))
                    {
                        result.IsStartOnlyAdminLogin = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The partly filled result is still returned after logging.
                Logger.Error(" BOS BasePlatService.GetYunZhiJiaInfo", ex.Message, ex);
            }

            return result;
        }

        /// <summary>
        /// Returns false when individuation is switched off platform-wide or when the current
        /// user's "CommunityPersonalIntro" parameter equals "true" (case-insensitive), and true
        /// otherwise; the platform check runs first, so the user parameter is not loaded when the
        /// platform setting already decides.
        /// </summary>
        public bool IsGetIndividuation(Context ctx)
        {
            bool isGet = true;

            //检查基础平台系统参数中的个性化设置是否开启
            BasePlatSystemParamInfo bdSysArgs = ServiceFactory.GetBasePlatService(ctx).GetBasePlatSysParam(ctx);
            if (bdSysArgs != null && bdSysArgs.CloseIndividuation)
            {
                isGet = false;
                return isGet;
            }

            IUserParameterService userService = ServiceFactory.GetUserParameterService(ctx);   //用户参数服务
            long userId = ctx.UserId;
            string value = userService.Load(ctx, "CommunityPersonalIntro", userId, "CommunityPersonalIntro");

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(value) && StringUtils.EqualsIgnoreCase(value, "true"))
            {
                isGet = false;
            }

            return isGet;
        }

        /// <summary>
        /// 设置账套级管理员专用标志
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="isOnlyAdminLogin">是否仅允许系统管理员登录</param>
        /// <returns>操作是否成功</returns>
        public ResultInfo SetOnlyAdminLogin(Context ctx, bool isOnlyAdminLogin)
        {
            // Successful starts true and is cleared only by save validation errors or an
            // exception.
            ResultInfo resultInfo = new ResultInfo();
            resultInfo.Successful = true;
            try
            {
                ISystemParameterService sysService = ServiceFactory.GetService<ISystemParameterService>(ctx);
                DynamicObject dyPlatformObj = sysService.Load(ctx, 0, 0, "BD_BasePlatform");
                // The metadata is only used to build an empty parameter object when none is stored
                // yet.
                BusinessInfo businessInfo = (((IMetaDataService)ServiceFactory.GetService<IMetaDataService>(ctx)).Load(ctx, "BD_BasePlatform") as FormMetadata).BusinessInfo;
                if (dyPlatformObj == null)
                {
                    // With no stored parameters, a new object of the form's type gives the save
                    // something to write.
                    dyPlatformObj = new DynamicObject(businessInfo.GetDynamicObjectType());
                }

                // Only this field is changed; every other loaded value is saved back as it was.
                dyPlatformObj["FStartOnlyAdminLogin"] = isOnlyAdminLogin;
                var operationResult = sysService.Save(ctx, "BD_BasePlatform", dyPlatformObj, 0, 0, 0);
                if (!operationResult.IsSuccess)
                {
                    string errorString = string.Empty;
                    foreach (var item in operationResult.ValidationErrors)
                    {
                        // Each validation message is followed by a line break, so two errors "A"
                        // and "B" produce "A", newline, "B", newline.
                        errorString += string.Format("{0}{1}", item.Message, Environment.NewLine);
                    }

                    resultInfo.Successful = false;
                    resultInfo.Message = errorString;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported through the result instead of being rethrown.
                resultInfo.Message = ex.Message;
                resultInfo.Successful = false;
            }

            return resultInfo;
        }
    }
}
