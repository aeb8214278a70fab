/*
 * Runs as a scheduled job that refreshes cached card layout data for the users who created it. It
 * loads enabled cache rows whose creator is enabled and which were last updated at least 10
 * minutes ago. For each row it decides whether the creator counts as online, first from a live
 * session query and then from recent login records. It then refreshes the row through the form
 * plug-ins that implement ILayoutCardDataCache, queues it for deletion when it is stale, or marks
 * it as skipped. Every outcome is written back to the row through IBusinessDataService, and the
 * online set and the context's user switch last only for one run.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.ManageCenter;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.MainConsole;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.MainConsole
{
    /// <summary>
    /// 后台工作计划：息屏缓存服务
    /// </summary>
    public class LayoutCardDataCacheService : IScheduleService
	{
		/// <summary>
		/// Works on a clone of the scheduler context, because ExcUpdateLoadCacheData switches
		/// UserId per row; the finally block restores the clone's original user.
		/// </summary>
		public void Run(Context scheuleCtx, Schedule schedule)
		{
            // Window in days for the login-record fallback; the same value is also written into
            // the remark for skipped rows.
            int tPointDayNum = 1;
            Context ctxTemp = scheuleCtx.Clone() as Context;
            long initialUserId = ctxTemp.UserId;
            // Creator ids already found online in this run, so a creator who owns several rows is
            // looked up once; it starts empty on every run and is cleared at the end.
            List<long> Lstonlines = new List<long>();
            FormMetadata layoutMeta = null;
			IViewService iViewService =null;
            OQLFilter filter = null;
            DynamicObject[] cacheLayoutData = null;
            IBusinessDataService iDataService = null;
            List<long> listFid = new List<long>();
            try
            {
                //指定主业务对象为：自定义界面缓存数据，预置计划更新数据
                layoutMeta = ServiceHelper.GetService<IMetaDataService>().Load(ctxTemp, "BOS_H5CardLayoutDataCache", true) as FormMetadata;
                iViewService = ServiceFactory.GetViewService(ctxTemp);
                iDataService = ServiceHelper.GetService<IBusinessDataService>();
                // Picks rows with FForbitStatus '0', creator FForbidStatus 'A' and FUpdateTime at
                // least 10 minutes old; e.g. a run at 12:00 only sees rows updated at or before
                // 11:50, so rows refreshed moments ago are not picked up again.
                filter = OQLFilter.CreateHeadEntityFilter($"FForbitStatus='0' AND FCreatorId.FForbidStatus='A' AND FUpdateTime<={{ts'{DateTime.Now.AddMinutes(-10).ToString("yyyy-MM-dd HH:mm:ss")}'}}");
                //查询有效并且创建者是有效用户的缓存数据
                cacheLayoutData = iViewService.Load(ctxTemp, layoutMeta.BusinessInfo, null, filter);
                // An empty array simply skips the loop and the delete step.
                if (cacheLayoutData == null)
                {
                    return;
                }
                //计划启动时间
                DateTime planTime = DateTime.Now;
                //刚刚执行完的时间
                DateTime excCompleteTime = DateTime.Now;
                foreach (DynamicObject dy in cacheLayoutData)
                {
                    //文件最后更新时间
                    DateTime updateTime = Convert.ToDateTime(dy["FUpdateTime"]);
                    long fid = ObjectUtils.Object2Int64(dy["Id"], 0L);
                    // Only rows created at least 10 minutes before the run start (excCompleteTime)
                    // are handled; newer rows are left untouched and unsaved.
                    bool isOnLine = true; 
                    // FExcTime is only set on the in-memory row; it reaches the database only when
                    // a later branch saves the row.
                    dy["FExcTime"] = System.DateTime.Now;
                    //创建者ID
                    long userId = long.Parse(ObjectUtils.GetString(dy["FCreatorId_Id"]));
                    //创建者是否在线
                    isOnLine = Lstonlines.Contains(userId);
                    //计划完成的时长
                    double excHour = System.DateTime.Now.Subtract(planTime).TotalHours;
                    //记录创建缓存数据时间
                    DateTime cacheCreateTime = DateTime.Parse(ObjectUtils.GetString(dy["FCreateDate"]));
                    //小时清除离线用户数据
                    if (excCompleteTime.Subtract(cacheCreateTime).TotalMinutes >= 10)
                    {
                        //记录缓存清除离线用户数据
                        if (excHour >= 1)
                        {
                            // Once an hour has passed since planTime, a creator cached as online
                            // is dropped so the checks below run again, and planTime restarts;
                            // e.g. start 02:00, row handled at 03:05 → recheck, next forced
                            // recheck after 04:05.
                            if (isOnLine)
                            {
                                //记录当前的Lstonlines集合只存储在内存中，可能会由于IIS回收或是机器重启造成对应的人由登录态设置为未登录态，但此处没有剔除掉，小时后再进行检查
                                Lstonlines.Remove(userId);
                                isOnLine = false;

                                planTime = System.DateTime.Now;
                            }
                        }
                        //不在在线则继续检查，避免不同的缓存对象都需要的一个人由离线变为在线状态而需要等到小时后才能检查到需物理获取用户状态，优化系统性能
                        if (!isOnLine)
                        {
                            // Returns null when this server is the management site, so there only
                            // the login-record query below decides.
                            List<LoggedOnUserInfo> onlines = GetOnlineUsersById(ctxTemp, userId);
                            if (onlines != null && onlines.Count > 0)
                            {
                                // Only sessions of client types 1, 2 or 16 count, the same set
                                // that the login-record SQL filters on.
                                if (onlines.Count(x => x.ClientType == 1 || x.ClientType == 2 || x.ClientType == 16) > 0)
                                {
                                    //内存中缓存用户的在线状态，避免反复去调用实时查询数据
                                    Lstonlines.Add(userId);
                                    isOnLine = true;
                                }
                            }
                            //在线用户没检查到，是否日志检查
                            if (!Lstonlines.Contains(userId))
                            {
                                //查询用户tPointDayNum天内的登录记录，有记录则视为在线
                                string sqlCmd = "SELECT COUNT(FID) FROM T_BAS_USERLOGINRECORD where FDATETIME>=@FDATETIME AND FUSERID=@FUSERID AND FCLIENTTYPE IN ('1','2','16')";
                                // Fallback: counts that user's login records of those client types
                                // since now minus tPointDayNum days; with 1 day, a check at 12:00
                                // counts records from 12:00 the previous day onward.
                                List<SqlParam> ps = new List<SqlParam>();
                                ps.Add(new SqlParam("@FDATETIME", KDDbType.DateTime, DateTime.Now.AddDays(-1 * tPointDayNum)));
                                ps.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));
                                int iCount = DBUtils.ExecuteScalar<int>(ctxTemp, sqlCmd, 0, ps.ToArray());
                                if (iCount > 0)
                                {
                                    Lstonlines.Add(userId);
                                    isOnLine = true;
                                }
                                ps.Clear();
                            }
                        }
                        // Online creators get their row either refreshed or queued for deletion;
                        // offline creators get it marked as skipped.
                        if (isOnLine)
                        {
                            // A row not updated for 5 days or more is not refreshed but collected
                            // once for the batch delete after the loop.
                            if (DateTime.Now.Subtract(updateTime).TotalDays >= 5)
                            {
                                if (!listFid.Contains(fid))
                                {
                                    listFid.Add(fid);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // A failure here is recorded on this row alone: the message,
                                    // the stack trace and any inner stack trace are cut to 240
                                    // characters, saved with result "2" and logged, and the loop
                                    // continues.
                                    ExcUpdateLoadCacheData(ctxTemp, dy);
                                }
                                catch (Exception ex)
                                {
                                    string errorDetail = ex.Message + "\r\n" + ex.StackTrace;
                                    if (ex.InnerException != null)
                                    {
                                        errorDetail = errorDetail + "\r\n" + ex.InnerException.StackTrace;
                                    }
                                    if (errorDetail.Length > 240)
                                    {
                                        errorDetail = errorDetail.Substring(0, 240);
                                    }
                                    dy["FExcTimeEnd"] = DateTime.Now;
                                    dy["FRemarks"] = "更新异常：" + errorDetail;
                                    dy["FExcResult"] = "2";
                                    if (iDataService != null)
                                    {
                                        iDataService.Save(ctxTemp, new DynamicObject[] { dy });
                                    }
                                    Logger.Error("BOS", "LayoutCardDataCacheService.ExcUpdateLoadCacheData is Excepiton", ex);
                                }
                            }
                        }
                        else
                        {
                            // The creator had no live session and no recent login record: the row
                            // is saved with result "2" and a remark naming the day window.
                            dy["FExcTimeEnd"] = DateTime.Now;
                            dy["FRemarks"] = string.Format("更新忽略：用户超过{0}天不在线", tPointDayNum);
                            dy["FExcResult"] = "2";
                            if (iDataService != null)
                            {
                                iDataService.Save(ctxTemp, new DynamicObject[] { dy });
                            }
                        }
                        
                        //执行计划时间
                        if (DateTime.Now.Subtract(excCompleteTime).TotalHours >= 3)
                        {
                            // Stops after 3 hours measured from the run start; the remaining rows
                            // wait for the next run, and the rows already queued are still deleted
                            // below.
                            break;
                        }
                    }
                }
                //Delete Daata
                if (listFid.Count > 0 )
                {
                    // All queued ids are deleted in one call after the loop instead of once per
                    // row.
                    if (iDataService != null)
                    {
                        //执行DELETE，加快无效数据清除
                        iDataService.Delete(ctxTemp, listFid.Select(x => { return (object)x; }).ToArray(), layoutMeta.BusinessInfo.GetDynamicObjectType());
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Per-run state is dropped, and the clone gets its starting UserId back after the
                // per-row switches.
                Lstonlines.Clear();
                ctxTemp.UserId = initialUserId;
                layoutMeta = null;
                iViewService = null;
                filter = null;
                cacheLayoutData = null;
                listFid.Clear();
            }
        }
        //执行更新
        private void ExcUpdateLoadCacheData( Context ctx, DynamicObject dydata)
        {
            // Loads the metadata of the form named in FObjectType_Id; if it is missing, the method
            // returns without writing any remark.
            IMetaDataService iMetadataService = ServiceHelper.GetService<IMetaDataService>();
            //转化对象
            FormMetadata objMeta = iMetadataService.Load(ctx, ObjectUtils.GetString(dydata["FObjectType_Id"]), true) as FormMetadata;
            if (objMeta == null)
            {
                iMetadataService = null;
                return;
            }
            IUserService iUserService = ServiceHelper.GetService<IUserService>();
            // Creates fresh plug-in instances of that form, so each row runs against its own set.
            List<AbstractDynamicFormPlugIn> objPlugIns = objMeta.BusinessInfo.GetForm().CreateFormPlugIns();
            long userId = long.Parse(ObjectUtils.GetString(dydata["FCreatorId_Id"]));
            //检索出此类型缓存数据的实现了ILayoutCardDataCache的表单插件实现
            bool isFormPlugInProcess = false;
            // Runs the plug-ins as the cache creator: UserId and UserName are set on the context
            // passed in, which is Run's clone.
            if (objPlugIns != null && objPlugIns.Count > 0 && iUserService != null)
            {
                //设置当前用户为此缓存发起用户
                ctx.UserId = userId;
                BusinessEntity.UserManager.UserPersonalInfo userPersonalInfo = iUserService.GetUserPersonalInfo(ctx);
                ctx.UserName = userPersonalInfo != null ? userPersonalInfo.UserName : string.Empty;
                foreach (AbstractDynamicFormPlugIn plugin in objPlugIns)
                {
                    // Each plug-in that implements ILayoutCardDataCache validates the row and then
                    // updates it unless validation asks to ignore; when several implement it, each
                    // acts on the same row in turn.
                    if (plugin is ILayoutCardDataCache)
                    {
                        //执行插件设置上下文
                        plugin.SetContext(ctx, null);
                        ILayoutCardDataCache iCache = plugin as ILayoutCardDataCache;
                        if (iCache != null)
                        {
                            //判断是否实现插件
                            isFormPlugInProcess = true;
                            CardCacheDataVaildResult obj = VaildH5CardLayoutDataCache(ctx, dydata, plugin as ILayoutCardDataCache);
                            //不需要忽略执行则更新执行
                            if (!obj.IngoreUpdate)
                            {
                                UpdateDataWithCondition(ctx, dydata, plugin as ILayoutCardDataCache);
                            }
                        }
                    }
                }
                // Releases the plug-in instances once this row is done.
                for (int i= 0;i<objPlugIns.Count;i++)
                {
                    objPlugIns[i] = null;
                }
                objPlugIns.Clear();
                objPlugIns = null;
            }
            //更新失败原因是没有对应的实现插件，记录失败日志方便后面查看与修正
            IBusinessDataService service = null;
            // No plug-in implemented the interface, or the form had no plug-ins or no user service
            // was available: the row is saved with result "2" and the form id in the remark.
            if (!isFormPlugInProcess)
            {
                dydata["FExcTimeEnd"] = DateTime.Now;
                dydata["FExcResult"] = "2";
                dydata["FRemarks"] = string.Format("{0}表单插件无实现缓存", ObjectUtils.GetString(dydata["FObjectType_Id"]));
                service = ServiceHelper.GetService<IBusinessDataService>();
                if (service != null)
                {
                    service.Save(ctx, new DynamicObject[] { dydata });
                }
            }
            objMeta = null;
            iUserService = null;
            iMetadataService = null;
            service = null;
        }
        //获取用户在线状态
        private List<LoggedOnUserInfo> GetOnlineUsersById(Context ctx, long userId)
        {
            // Queries sessions of this one user within the context's tenant and database.
            LoggedOnUserQueryPara para = new LoggedOnUserQueryPara();
            para.UserId = userId;
            para.TenantId = ctx.TenantId;
            para.DBId = ctx.DBId;
            // The lookup goes through the management site's user service proxy at
            // ManagementSiteUrl; on the management site itself it returns null.
            if (KDConfiguration.Current.IsManagementSite == false)
            {
                //BOS UserSever服务
                Kingdee.BOS.MC.ServiceFacade.KDServiceClient.UserMangerServiceProxy proxy = new Kingdee.BOS.MC.ServiceFacade.KDServiceClient.UserMangerServiceProxy();
                proxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
                return proxy.GetLoggedOnUsersByQueryPara(para);
            }
            return null;
        }
        //更新条件数据
        private void UpdateDataWithCondition(Context ctx, DynamicObject dy, ILayoutCardDataCache iCache)
        {
            if (iCache == null)
            {
                return;
            }
            // A null condition becomes an empty JSON object; the plug-in receives it together with
            // a snapshot of the row.
            JSONObject proterties = ConvertToJson(dy["FSetCondition"] as byte[]);
            string extandproterties = ObjectUtils.GetString(dy["FExtandParameter"]);
            //调用实现插件更新条件数据
            JSONObject rData = iCache.UpdateDataWithCondition(proterties, CreateLayoutCardCacheData(dy));
            // Only a non-empty result is stored, as UTF-8 JSON in FLoadData with result "1";
            // bumping FUpdateTime keeps the row out of the next 10 minutes of runs and restarts
            // its 5-day age. A null or empty result leaves the row unsaved.
            if (rData != null && rData.Count > 0)
            {
                //回写对象
                dy["FLoadData"] = ConvertToBytes(rData);
                dy["FUpdateTime"] = System.DateTime.Now;
                dy["FExcTimeEnd"] = DateTime.Now;
                dy["FExcResult"] = "1";
                dy["FRemarks"] = "执行计划更新成功";
                var service = ServiceHelper.GetService<IBusinessDataService>();
                service.Save(ctx, new DynamicObject[] { dy });
            }
        }
        //验证条件数据
        private CardCacheDataVaildResult VaildH5CardLayoutDataCache(Context ctx, DynamicObject dy, ILayoutCardDataCache iCache)
        {
            // Defaults to not ignoring; only a null plug-in forces ignore without asking it.
            CardCacheDataVaildResult result = new CardCacheDataVaildResult();
            result.IngoreUpdate = false;
            result.Remarks = "";
            if (iCache == null)
            {
                result.IngoreUpdate = true;
                return result;
            }
            JSONObject proterties = ConvertToJson(dy["FSetCondition"] as byte[]);
            string extandproterties = ObjectUtils.GetString(dy["FExtandParameter"]);
            //调用实现插件验证是否需要执行缓存更新
            result = iCache.VaildUpdateDataWithCondition(proterties, CreateLayoutCardCacheData(dy));
            // When the plug-in asks to ignore, a blank remark becomes "校验忽略", and the row is saved
            // with result "2" so the skip is visible.
            if (result != null && result.IngoreUpdate)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(result.Remarks))
                {
                    result.Remarks = "校验忽略";
                }
                //回写对象
                dy["FExcTimeEnd"] = DateTime.Now;
                dy["FExcResult"] = "2";
                dy["FRemarks"] = result.Remarks;
                var service = ServiceHelper.GetService<IBusinessDataService>();
                if (service != null)
                {
                    service.Save(ctx, new DynamicObject[] { dy });
                    service = null;
                }
            }
            return result;
        }
        //获取缓存实体对象
        private LayoutCardCacheData CreateLayoutCardCacheData(DynamicObject obj)
        {
            // Builds the snapshot handed to plug-ins; the id, creator and create date are parsed
            // and throw on malformed values, while UpdateTime stays unset when blank.
            LayoutCardCacheData data = new LayoutCardCacheData();
            data.Fid = long.Parse(ObjectUtils.GetString(obj["Id"]));
            // ForbitStatus is true only for the text "1".
            data.ForbitStatus = ObjectUtils.GetString(obj["FForbitStatus"]) == "1";
            data.CreatorId = long.Parse(ObjectUtils.GetString(obj["FCreatorId_Id"]));
            data.CreateTime = System.DateTime.Parse(ObjectUtils.GetString(obj["FCreateDate"]));
            data.Condition = obj["FSetCondition"] as byte[];
            data.LoadData = obj["FLoadData"] as byte[];
            data.ObjectType = ObjectUtils.GetString(obj["FObjectType_Id"]);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(obj["FUpdateTime"])) == false)
            {
                data.UpdateTime = System.DateTime.Parse(ObjectUtils.GetString(obj["FUpdateTime"]));
            }
            data.ExtandParameter = ObjectUtils.GetString(obj["FExtandParameter"]);
            data.CacheType = ObjectUtils.GetString(obj["FCacheType"]);
            data.Remarks = ObjectUtils.GetString(obj["FRemarks"]);
            return data;
        }
        /// <summary>
        /// The inverse of ConvertToJson: the object is serialized to a JSON string and stored as
        /// its UTF-8 bytes.
        /// </summary>
        private byte[] ConvertToBytes(JSONObject obj)
        {
            string jsonProperty = KDObjectConverter.SerializeObject(obj);
            return Encoding.UTF8.GetBytes(jsonProperty);
        }
        private JSONObject ConvertToJson(byte[] bytes)
        {
            // A missing column value yields an empty object, so plug-ins never receive null
            // conditions.
            if (bytes == null)
            {
                //输出默认的初始化对象
                return new JSONObject();
            }
            string properties = Encoding.UTF8.GetString(bytes);
            return KDObjectConverter.DeserializeObject<JSONObject>(properties);
        }
    }
}
