/*
 * Reads and updates main console layout data for the calling user: edit permissions for smart
 * cards and layout solutions, monitor card lists, localized card titles, standard console details,
 * sub-system form ids and checks on cached smart card data. Each public method runs its own
 * parameterized query through DBUtils against the context's database and shares no instance state
 * with the others. The cloud appraisal check instead keeps its state in user parameters, and the
 * order of its loads and saves matters. The private menu-width helper reads a system parameter and
 * clamps it to a floor.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.EnvironmentDetect;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.MainConsole;
using Kingdee.BOS.Contracts.Workflow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.MainConsole;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.VerificationHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.MainConsole
{
    /// <summary>
    /// 【常用】主控台服务端接口
    /// </summary>
    public partial class MainConsoleServer : IMainConsoleServer
    {
        #region 【第一部分 标准接口】
        /// <summary>
        /// 标准功能结点app.Path字段反写的功能报表标识
        /// </summary>
        protected List<string> _htmlNotNeedDetailFunctionId = new List<string>(3);

        #endregion

        #region 【第二部分 非标准接口】

        /// <summary>
        /// 验证当前自助工作台是否允许编辑
        /// </summary>
        /// <returns></returns>
        public bool IsAllowdEditDataViewSmartCard(Context ctx, long cardId)
        {
            // Editing is allowed only when the card is not system preset and the current user
            // created it.
            bool result = false;
            string sql = string.Format(@"SELECT FISSYSPRESET,FCREATORID FROM T_BAS_H5LAYOUTCARDINFO WHERE FID=@FID");

            int creatorID = 0;
            string isSysPreset = string.Empty;
            // If several rows matched, the last one read would win; when none match, creatorID
            // stays 0 and isSysPreset stays empty.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql,
                                 new List<SqlParam>()
                                 {
                                     new SqlParam("@FID",KDDbType.Int64,cardId)
                                 }))
            {
                while (reader.Read())
                {
                    creatorID = reader["FCREATORID"] != null && !string.IsNullOrWhiteSpace(reader["FCREATORID"].ToString()) 
                                ? int.Parse(reader["FCREATORID"].ToString()) 
                                : 0;
                    isSysPreset = reader["FISSYSPRESET"] != null ? reader["FISSYSPRESET"].ToString() : string.Empty;
                }
            }
            // The preset flag is compared to "1" ignoring case, so any other stored value,
            // including empty, counts as not preset. With no row found, the result is true only
            // when ctx.UserId is 0.
            if (!StringUtils.EqualsIgnoreCase(isSysPreset, "1")
                && creatorID == ctx.UserId)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 验证当前主控台是否允许编辑
        /// </summary>
        /// <returns>true:允许 false:不允许</returns>
        public bool IsAllowEditMainConsole(Context ctx, long solutionID)
        {
            bool result = false;
            string sql = @"SELECT FISALLOWEDIT from T_BAS_H5CARDLAYOUTSOLUTION WHERE FID=@FID";

            // ExecuteScalar returns string.Empty when there is no value, so a missing solution
            // yields false.
            string isAllowEdit = DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, 
                                new SqlParam[] {
                                    new SqlParam("@FID", KDDbType.AnsiString, solutionID)
                                });
            // Only a stored value of "1" permits editing; empty, null or other flags leave result
            // false.
            if (!string.IsNullOrWhiteSpace(isAllowEdit) && StringUtils.EqualsIgnoreCase(isAllowEdit, "1"))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Loads the monitor card detail rows whose FID equals the given user id, in ascending FSEQ
        /// order, and returns an empty list when none exist.
        /// </summary>
        public List<MonitorCardInfo> GetMyMonitor(Context ctx, int userid)
        {
            List<MonitorCardInfo> list = new List<MonitorCardInfo>();
            string sql = string.Format(@"SELECT FENTRYID,FSEQ,FCARDTYPE,FCARDNAME,FPARAMETER FROM T_BAS_MONITORCARDDETAIL WHERE FID=@FID ORDER BY FSEQ ASC");
            MonitorCardInfo cardInfo = null;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql,
                                new List<SqlParam>()
                                    { 
                                        new SqlParam("@FID",KDDbType.Int64,userid)
                                    }))
            {
                while (reader.Read())
                {
                    cardInfo = new MonitorCardInfo();
                    // FENTRYID and FSEQ are parsed with int.Parse when non-blank and default to 0
                    // when blank or null.
                    cardInfo.Id = reader["FENTRYID"] != null && !string.IsNullOrWhiteSpace(reader["FENTRYID"].ToString()) 
                                  ? int.Parse(reader["FENTRYID"].ToString())
                                  : 0;
                    cardInfo.CardTypeId = reader["FCARDTYPE"] != null && !string.IsNullOrWhiteSpace(reader["FCARDTYPE"].ToString()) 
                                          ? reader["FCARDTYPE"].ToString() 
                                          : string.Empty;
                    // CardName keeps whitespace-only values as they are, while the blank checks on
                    // the other string fields turn such values into string.Empty.
                    cardInfo.CardName = reader["FCARDNAME"] != null ? reader["FCARDNAME"].ToString() : string.Empty; 
                    cardInfo.Seq = reader["FSEQ"] != null && !string.IsNullOrWhiteSpace(reader["FSEQ"].ToString())
                                   ? int.Parse(reader["FSEQ"].ToString())
                                   : 0;
                    cardInfo.Parameter = reader["FPARAMETER"] != null && !string.IsNullOrWhiteSpace(reader["FPARAMETER"].ToString())
                                         ? reader["FPARAMETER"].ToString()
                                         : string.Empty;
                    list.Add(cardInfo);
                }
            }
            return list;
        }

        /// <summary>
        /// 更新自助卡片标题
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardInfoId"></param>
        /// <param name="cardName"></param>
        public void UpdateSmartCartTitleFromEdit(Context ctx, long cardInfoId, string cardName)
        {
            // Rewrites FNAME on every localized row of the card with this FID, not just the row
            // for the user's locale.
            string sql = @"UPDATE T_BAS_H5LAYOUTCARDINFO_L set FNAME=@FNAME WHERE FID=@FID";
            DBUtils.Execute(ctx, sql, new List<SqlParam>
            {
                new SqlParam("@FNAME", KDDbType.String, cardName),
                new SqlParam("@FID", KDDbType.Int64, cardInfoId)
            });
        }

        /// <summary>
        /// 获取自助卡片标题
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardInfoId"></param>
        /// <returns></returns>
        public string GetSmartCardTitleFromEdit(Context ctx, long cardInfoId)
        {
            // Reads the title only for the current user's locale LCID. The given default makes a
            // missing row return string.Empty.
            string sql = @"select top 1 FNAME from T_BAS_H5LAYOUTCARDINFO_L where FID=@FID and FLOCALEID=@FLOCALEID";
            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, new List<SqlParam>
            {
                new SqlParam("@FID", KDDbType.Int64, cardInfoId),
                new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) 
            }.ToArray());
        }

        /// <summary>
        /// 获取标准方案信息
        /// </summary>
        public StdConsoleInfo GetStdConsoleInfo(Context ctx, long solutionId)
        {
            // Returns null when no solution row matches solutionId; callers must check for that
            // before using the result.
            string sql = @"select top 1 FIsStdConsole,FSTDODEID,FSTDCONSOLEFORMID,FISSYSPRESET,FCREATEUSERID from T_BAS_H5CARDLAYOUTSOLUTION where FID=@FID";
            StdConsoleInfo stdConsoleInfo = null;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new List<SqlParam>
            {
                new SqlParam("@FID", KDDbType.Int64, solutionId)
            }))
            {
                while (reader.Read())
                {
                    stdConsoleInfo = new StdConsoleInfo()
                    {
                        StdNodeID = reader["FSTDODEID"] != null ? reader["FSTDODEID"].ToString() : string.Empty,
                        StdConsoleFormId = reader["FSTDCONSOLEFORMID"] != null ? reader["FSTDCONSOLEFORMID"].ToString() : string.Empty,
                        Id = solutionId
                    };
                    string isStdConsole = reader["FIsStdConsole"] != null ? reader["FIsStdConsole"].ToString() : string.Empty;
                    // IsStdConsole is true only when the flag text equals "1" ignoring case.
                    // IsSysSet, by contrast, uses an exact "1" string comparison.
                    stdConsoleInfo.IsStdConsole = StringUtils.EqualsIgnoreCase(isStdConsole, "1")?true:false;
                    // The creator id is read as a string and converted to long, with 0 when
                    // conversion fails.
                    stdConsoleInfo.CreateUserId = ObjectUtils.Object2Int64(ObjectUtils.GetString(reader["FCREATEUSERID"]), 0);
                    stdConsoleInfo.IsSysSet = ObjectUtils.GetString(reader["FISSYSPRESET"]) == "1";
                }
            }
            return stdConsoleInfo;
        }

        /// <summary>
        /// 判断是否显示云评价
        /// </summary>
        /// <returns></returns>
        public bool VaildShowCloudAppraise(Context ctx, out bool isInvite)
        {
            isInvite = false;
            // Without a passport id there is nothing to match against the invite list, so the
            // method returns false before any parameter is loaded.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ctx.KDPassportId))
            {
                return false;
            }

            //缓存高级设置，四天取一次
            IUserParameterService userParameterService = ServiceHelper.GetService<IUserParameterService>();
            // This cached setting is stored as JSON with cloudget, invitelist and gettime keys and
            // is written back below. cloudget starts true, so a null load skips the refresh.
            var advanceSet = userParameterService.Load(ctx, "GetAppraisalinvite", 0x400A, "GetAppraisalinvite");
            var cloudget = true;
            if (advanceSet != null)
            {
               try
                {
                    // A blank saved setting counts as stale and forces a refresh.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(advanceSet))
                    {
                        cloudget = false;
                    }
                    else
                    {
                        JSONObject obj = KDObjectConverter.DeserializeObject<JSONObject>(advanceSet);
                        if (obj != null)
                        {
                            cloudget = obj.GetValue("cloudget", true);
                            var invitelist = obj.GetValue("invitelist", string.Empty);
                            var gettime = obj.GetValue("gettime", string.Empty);
                            // isInvite is a substring test of the passport id against the stored
                            // invite text, which has its square brackets stripped when saved.
                            isInvite = invitelist.Contains(ctx.KDPassportId);
                            if (cloudget && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(gettime))
                            {
                                // Example: a gettime five days before now gives TotalDays of about
                                // 5, which is 4 or more, so cloudget becomes false and the list is
                                // fetched again.
                                DateTime dt1 = DateTime.Parse(gettime);
                                if (DateTime.Now.Subtract(dt1).TotalDays >= 4)
                                {
                                    cloudget = false;
                                }
                            } 
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse failure keeps the cached value in use and only logs the error, so
                    // a bad gettime does not trigger a refresh.
                    cloudget = true;
                    Logger.Error("BOS", "GetCloudAppraiseInvite", ex);
                }
            }
            if (!cloudget)
            {
                // The product instance id falls back to an empty string when no product is loaded.
                // A null invite result becomes an empty list.
                var productModel = ProductModelContainerFactory.TryGetCurrent(ctx);
                var productInstanceId = productModel.KDProduct == null ? "" : productModel.KDProduct.GetProductInstanceID(ctx.UserName);
                string cloudAppraisalinvite = Kingdee.BOS.Core.Objects.MainConsole.CloudAppraiseHelper.GetAppraisalinvite(productInstanceId, ctx.DBId) ?? "";

                var adObj = new JSONObject();
                adObj["cloudget"] = true;
                // The refreshed invite list is saved with the current time, which restarts the
                // four-day window. isInvite is not recomputed from the new list during this call.
                adObj["invitelist"] = cloudAppraisalinvite.Replace("[", "").Replace("]", "");
                adObj["gettime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                userParameterService.Save(ctx, "GetAppraisalinvite", 0x400A, KDObjectConverter.SerializeObject(adObj), "GetAppraisalinvite");
            }

            // The per-user flag makes the prompt show at most once. After it is "1", the method
            // returns false even for invited users.
            var userParam = userParameterService.Load(ctx, "IsShowAppraisalinvite", ctx.UserId, "IsShowAppraisalinvite");
            if(userParam != null && userParam == "1")
            {
                return false;
            }
            if (isInvite)
            {
                // The flag is saved before returning true, so the next call is suppressed.
                userParameterService.Save(ctx, "IsShowAppraisalinvite", ctx.UserId, "1", "IsShowAppraisalinvite");
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取子系统菜单显示表单
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="subSystemId"></param>
        /// <returns></returns>
        public string GetSubSystemMenuIfo(Context ctx, string subSystemId)
        {
            // Returns string.Empty when the sub-system has no row.
            string sql = @"select top 1 FSHOWFORMID from T_META_SUBSYSTEM where FID=@FID";
            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, new SqlParam[]
            {
                new SqlParam("@FID", KDDbType.String, subSystemId)
            });
        }
                
        /// <summary>
        /// 获取APP.菜单宽度
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private int GetMenuWidthFromParamterForm(Context ctx)
        {
            // Both bounds start at 175. On mobile the default becomes 220, and that default is
            // used only when the parameter is missing.
            int minMenuWidth = 175;
            int maxMenuWidth = 175;
            if (ctx.ClientType == ClientType.Mobile) maxMenuWidth = 220;  // 移动端菜单默认宽度为220
            object fObj = ServiceFactory.GetService<ISystemParameterService>(ctx).GetParamter(ctx, 0L, 0L, "BD_BasePlatform", "FMainSystemItemMaxWidth");
            // A stored parameter replaces the default and is only raised to the floor. For
            // example, 150 becomes 175, while 300 is returned unchanged.
            int menuWidth = fObj == null ? maxMenuWidth : Convert.ToInt32(fObj);
            if (menuWidth < minMenuWidth) menuWidth = minMenuWidth;
            return menuWidth;
        }

        /// <summary>
        /// 校验自助卡片缓存数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public CardCacheDataVaildResult VaildH5CardLayoutDataCache(Context ctx, LayoutCardCacheData cardcachedata)
        {
            // The default result is IngoreUpdate false with empty remarks, which is what null
            // data, a non-positive Fid, a blank ExtandParameter or other object types receive.
            var result = new CardCacheDataVaildResult();
            result.IngoreUpdate = false;
            result.Remarks = "";
            if (cardcachedata != null && cardcachedata.Fid > 0 && !string.IsNullOrWhiteSpace(cardcachedata.ExtandParameter))
            {
                // The object type must match one of these two literals exactly, because == is
                // case-sensitive.
                if ((cardcachedata.ObjectType == "BAS_H5SMARTDATAVIEWCARD" ||
                   cardcachedata.ObjectType == "BAS_H5SMARTlISTCARD"))
                {
                    // Finds cards whose FFORBIDSTATUS is 'A', whose card type object matches the
                    // cached type, and whose FPARAMETER equals the cached extension parameter.
                    string sql = @"select ci.FPARAMETER,ci.FCARDTYPE,ct.FCARDOBJECT,ct.FEDITCARDOBJECT,ct.FNUMBER from T_BAS_H5LAYOUTCARDINFO ci
                            inner join T_BAS_H5LAYOUTCARDTYPE ct on ci.FCARDTYPE=ct.FID 
                            where ci.FFORBIDSTATUS='A' and ct.FCARDOBJECT=@FCARDOBJECT and ci.FPARAMETER=@FPARAMETER";

                    List<SqlParam> parameters = new List<SqlParam>();
                    parameters.Add(new SqlParam("@FCARDOBJECT", KDDbType.String, cardcachedata.ObjectType));
                    parameters.Add(new SqlParam("@FPARAMETER", KDDbType.String,cardcachedata.ExtandParameter));

                    var list = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, parameters.ToArray());
                    // When no card uses the parameter, the cache update is flagged to be skipped,
                    // and the remark names the parameter.
                    if (list == null || list.Count == 0)
                    {
                        result.IngoreUpdate = true; 
                        result.Remarks = string.Format("扩展参数[{0}]无有效卡片使用", cardcachedata.ExtandParameter);
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
