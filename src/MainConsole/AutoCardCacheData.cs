/*
 * Scheduled job that fills a cache table with precomputed home-page card values (row counts of
 * quick-view schemes) for a set of users, then deletes old cache rows. Run calls CardCacheData,
 * which reads a resume marker from a user parameter and fetches user tables. It hands each table
 * to DoCacheCardData, which processes users in batches of 15. getExecuteCacheData queues one
 * update/insert statement pair per card, and DoExecuteCacheData writes the queue once it holds
 * more than 50 pairs. If four hours pass, the last processed user id is saved as the marker and
 * the run stops; otherwise the marker is reset to empty. The dbservice field is set in
 * CardCacheData and closed in its finally, so the methods that use it must run in between.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core.MainConsole
{
    /// <summary>
    /// 自动生成网控台首页卡片的缓存表数据
    /// </summary>
    public class AutoCardCacheData : IScheduleService
    {
        #region 生成缓存数据

        /// <summary>
        /// Shared by DoExecuteCacheData and ClearHisstoryData; it is only valid between its
        /// assignment in CardCacheData and the CloseService call in that method's finally block.
        /// </summary>
        private IDBService dbservice;
        /// <summary>
        /// Card types whose values get cached; the Contains check in CardCacheData keeps repeated
        /// runs on the same instance from adding the entry twice.
        /// </summary>
        private List<string> needCacheDataCardList = new List<string>();
        private string userParameterObjId = "Html5HasCardCacheDataMaxUserId";
        private string userParameterObjKey = "JustForHtml5CardCacheData";

        /// <summary>
        /// Any exception from the run is logged here and not rethrown, so statements already
        /// committed by earlier flushes remain in the cache table.
        /// </summary>
        public void Run(Context ctx, Schedule schedule)
        {
            try
            {
                CardCacheData(ctx);
            }
            catch (Exception ex)
            {
                Logger.Error("AutoCardCacheData ", "error：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 根据网控台首页卡片信息生成对应的缓存表数据
        /// </summary>
        private void CardCacheData(Context ctx)
        {
            //添加需要缓存数据的卡片列表
            if (!needCacheDataCardList.Contains("BOS_H5DataViewCard"))
            {
                needCacheDataCardList.Add("BOS_H5DataViewCard");
            }
            
            //网控台的首页卡片缓存数据不再和用户绑定
            IUserParameterService userparameterService = Kingdee.BOS.Contracts.ServiceFactory.GetService<IUserParameterService>(ctx);
            IMainConsoleServer mainConsoleServer = Kingdee.BOS.Contracts.ServiceFactory.GetService<IMainConsoleServer>(ctx);
            dbservice = ServiceFactory.GetService<IDBService>(ctx);
            
            //获取数据生成的最大用户值
            string loadId = userparameterService.Load(ctx, userParameterObjId, ctx.UserId, userParameterObjKey);

            Dictionary<string, object> dic = new Dictionary<string, object> ();
            // The marker is passed to GetHtml5UserList under the parameter id as its key.
            dic.Add(userParameterObjId, loadId);
            //按符合生成缓存数据的条件来查找需要生成缓存数据的用户
            DataSet ds = mainConsoleServer.GetHtml5UserList(ctx, dic);

            // A single start time is shared by all tables, so the four-hour limit covers the whole
            // run rather than each table.
            DateTime startTime = DateTime.Now;
            bool isCacheOverTimeout = false;
            try
            {
                foreach (DataTable dt in ds.Tables)
                {
                    //缓存数据
                    isCacheOverTimeout = DoCacheCardData(ctx, dt, startTime);
                    if (isCacheOverTimeout)
                    {
                        break;
                    }
                }
                // The marker is cleared only when every table finished; after a timeout, the user
                // id written inside DoCacheCardData is kept for the next run.
                if (!isCacheOverTimeout)
                {
                    userparameterService.Save(ctx, userParameterObjId, ctx.UserId, "", userParameterObjKey, false);
                }

                // Old rows are deleted even after a timeout, and this must happen before dbservice
                // is closed below.
                ClearHisstoryData(ctx);
            }
            finally
            {
                ServiceFactory.CloseService(mainConsoleServer);
                ServiceFactory.CloseService(userparameterService);
                ServiceFactory.CloseService(dbservice);
            }
        }

        /// <summary>
        /// 生成一个dt的数据
        /// </summary>
        /// <returns>是否超时</returns>
        private bool DoCacheCardData(Context ctx, DataTable dt, DateTime startTime)
        {
            bool isCacheOverTimeout = false;
            IUserParameterService userparameterService = Kingdee.BOS.Contracts.ServiceFactory.GetService<IUserParameterService>(ctx);
            IMainConsoleServer mainConsoleServer = Kingdee.BOS.Contracts.ServiceFactory.GetService<IMainConsoleServer>(ctx);

            Dictionary<int, List<Html5CardInfo>> newDataList = new Dictionary<int, List<Html5CardInfo>>();
            List<UpdateItemInfo> updateDatas = new List<UpdateItemInfo>();
            List<int> userIdList = new List<int>();

            //通过读出卡片引用数据的当时时间，更新到T_BAS_CARDCACHEDATA的FLASTUPDATETIME
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                if (dr["FUSERID"]==null)
                {
                    continue;
                }
                // A value that is not an integer makes int.Parse throw; the exception leaves this
                // loop and is logged by Run.
                int userId = int.Parse(dr["FUSERID"].ToString());

                //有效的用户数据优化为一次最多批量处理15条，避免集中处理数据过大导致处理速度过慢
                userIdList.Add(userId);
                // Users are collected until 15 are pending or the last row is reached. With 40
                // rows, batches are fetched at i = 14, i = 29 and i = 39, and the last batch holds
                // 10 users.
                if (i != dt.Rows.Count - 1 && userIdList.Count<15)
                {
                    continue;
                }
                newDataList.Clear();
                // Returns each user id in the batch mapped to that user's card list; the pending
                // id list is then emptied for the next batch.
                newDataList = mainConsoleServer.GetUsersHtml5LayoutCardList(ctx, userIdList);
                userIdList.Clear();
                foreach (var item in newDataList)
                {
                    //把需要更新缓存的数据集中起来一起更新，以免频繁操作缓存表锁表导致效率差
                    updateDatas = getExecuteCacheData(ctx, item, updateDatas);
                }
                // Writes only when more than 50 items are queued; otherwise the same list comes
                // back and keeps growing across batches.
                updateDatas = DoExecuteCacheData(ctx, updateDatas);
                //控制4个小时内处理完，如果没能处理完，则下次请求时从未处理的用户开始处理
                if ((DateTime.Now - startTime).TotalSeconds > 4*60*60)
                {
                    // The saved id is the user on the current row, the last user of the batch just
                    // handled.
                    userparameterService.Save(ctx, userParameterObjId, ctx.UserId, dr["FUSERID"].ToString(), userParameterObjKey, false);
                    isCacheOverTimeout = true;
                    break;
                }
            }
            //处理剩余缓存数据
            updateDatas = DoExecuteCacheData(ctx, updateDatas,true);
            Kingdee.BOS.Contracts.ServiceFactory.CloseService(mainConsoleServer);
            Kingdee.BOS.Contracts.ServiceFactory.CloseService(userparameterService);
            return isCacheOverTimeout;
        }

        /// <summary>
        /// 一定数量的缓存数据或者强制生成缓存数据的方法
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="updateDatas">待操作的缓存数据</param>
        /// <param name="isMustExecute">是否强制操作，不需要限制条数，用于生成剩下不足50条数据</param>
        /// <returns></returns>
        private List<UpdateItemInfo> DoExecuteCacheData(Context ctx, List<UpdateItemInfo> updateDatas, bool isMustExecute = false)
        {
            // A flush needs at least 51 queued items: with 50 the list is returned untouched, and
            // the 51st triggers the write.
            if (updateDatas.Count > 50 || isMustExecute)
            {
                int result = 1;
                // All statements of one flush run inside one transaction scope.
                using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    foreach (var item in updateDatas)
                    {
                        try
                        {
                            // Update first; when it affects no rows, the cache row does not exist
                            // yet, so the insert statement creates it.
                            result = dbservice.Execute(ctx, item.UpDateSql, item.UpdateSqlParas);
                            if (result == 0)
                            {
                                result = dbservice.Execute(ctx, item.InsertSql, item.InsertSqlParas);
                            }
                        }catch(Exception ex)
                        {
                            // A failing statement is logged and the loop goes on with the
                            // remaining items, so scope.Complete is still reached.
                            Logger.Error("base", ex.Message, ex);
                        }
                    }
                    scope.Complete();
                }
                // The list is emptied in place and the same instance is returned, so callers keep
                // one list throughout.
                updateDatas.Clear();
            }
            return updateDatas;
        }

        /// <summary>
        /// 获取每个用户的卡片对应的更新缓存的sql语句和sql参数，及需要更新的缓存数据都集中到一张数据表中
        /// 考虑到update和insert在不同场景下需要返回卡片数据，所以直接返回DataTable的数据，而不是IDataReader
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userCardList"></param>
        /// <returns></returns>
        private List<UpdateItemInfo> getExecuteCacheData(Context ctx, KeyValuePair<int, List<Html5CardInfo>> userCardList, List<UpdateItemInfo> updateDatas)
        {
            Html5CardInfo cardItem = new Html5CardInfo();
            List<Html5CardInfo> datalist = userCardList.Value;
            int tempUserId = userCardList.Key;
            IMainConsoleServer mainConsoleServer = Kingdee.BOS.Contracts.ServiceFactory.GetService<IMainConsoleServer>(ctx);
            for (int j = 0; j < datalist.Count; j++)
            {
                cardItem = datalist[j];
                // Cards whose type is not listed in needCacheDataCardList are skipped.
                if (!needCacheDataCardList.Contains(cardItem.Cardtype))
                {
                    continue;
                }
                try
                {
                    //卡片的参数目前存在于StrParameter字段中，格式为：快捷表单ID或列表ID,方案ID
                    if (cardItem.Cardtype == "BOS_H5DataViewCard" && !string.IsNullOrEmpty(cardItem.StrParameter))
                    {
                        // The card object is changed in place. For example, "123,456" leaves
                        // StrParameter "123" and SchemaId "456", while "123" leaves SchemaId
                        // empty.
                        var parapms = cardItem.StrParameter.Split(',');
                        cardItem.StrParameter = parapms[0];
                        cardItem.SchemaId = parapms.Length > 1 ? parapms[1] : string.Empty;
                    }                   
                    // The owner id is set here so that GetCardValueObject counts rows as this
                    // user.
                    cardItem.UserId = tempUserId;

                    //获取数据体对应的卡片值对象
                    bool isNeedCache = true;
                    string valueObj = GetCardValueObject(ctx, cardItem, out isNeedCache);
                    if (!isNeedCache) continue;
                    //再获取取更新和插入缓存表的sql语句和sql参数
                    Tuple<string, List<SqlParam>> updateItem = GetUpdateItem(ctx, cardItem, valueObj, mainConsoleServer);
                    Tuple<string, List<SqlParam>> insertItem = GetInsertItem(ctx, cardItem, valueObj, mainConsoleServer);
                    updateDatas.Add(new UpdateItemInfo
                    {
                        InsertSqlParas = insertItem.Item2,
                        InsertSql = insertItem.Item1,
                        UpDateSql = updateItem.Item1,
                        UpdateSqlParas = updateItem.Item2
                    });
                }catch(Exception ex)
                {
                    // A failure on one card is logged with its parameter, and the remaining cards
                    // of the user are still processed.
                    Logger.Error("Bas", "AutoCardCacheDataError,parameter:" + cardItem.StrParameter, ex);
                }
                
            }
            return updateDatas;
        }


        /// <summary>
        /// 生成插入缓存表table和sqlparams的映射关系
        /// </summary>
        /// <param name="ctx"></param>
        private Tuple<string, List<SqlParam>> GetInsertItem(Context ctx, Html5CardInfo cardItem, string valueObj,
                                                                        IMainConsoleServer mainConsoleServer)
        {
            return mainConsoleServer.GetCardCacheInsertItem(ctx, cardItem, valueObj);
        }


        /// <summary>
        /// 生成更新缓存表table和sqlparams的映射关系
        /// </summary>
        /// <param name="ctx"></param>
        private Tuple<string, List<SqlParam>> GetUpdateItem(Context ctx, Html5CardInfo cardItem, string valueObj, 
                                                                        IMainConsoleServer mainConsoleServer)
        {
            return mainConsoleServer.GetCardCacheUpdateItem(ctx, cardItem, valueObj);
        }

        /// <summary>
        /// 根据卡片类型信息获取卡片值对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardItem"></param>
        /// <param name="isNeedCache">是否需要缓存</param>
        /// <returns></returns>
        public string GetCardValueObject(Context ctx,Html5CardInfo cardItem, out bool isNeedCache)
        {
            JSONObject result = new JSONObject();
      
            //目前只考虑来源于快捷表单配置的数据卡片
            List<DynamicObject> schemas = null;
            schemas = getQuickViewSchema(ctx, cardItem.StrParameter);
            isNeedCache = true;
            if (schemas.Count > 0)
            {
                //方案的校验：卡片中指定了方案时使用卡片的方案
                string schemaId = schemas[0]["SchemeId"].ToString();
                // Within this class's flow SchemaId was already set by the split in
                // getExecuteCacheData, since an empty StrParameter yields no schemes and never
                // reaches this line.
                if (!string.IsNullOrEmpty(cardItem.SchemaId.Trim()))
                {
                    schemaId = cardItem.SchemaId;
                }
                // The context's UserId is switched to the card owner so the row count is taken for
                // that user. The original value is put back once the count is taken.
                var originalUserId = ctx.UserId;
                ctx.UserId = cardItem.UserId;
                int rowCount;
                try
                {
                    //当前平台和网控台的快捷方案还是有区别，暂时只考虑取方案中的FormId和FormSchemaId字段构造弹性域，再获取数据总行数
                    rowCount = GetListRowCount(ctx, schemas[0]["FormId_Id"].ToString(), schemaId);
                }
                finally
                {
                    ctx.UserId = originalUserId;
                }
                //值对象ID为当前快捷方案的ID值、viceText即为总数
                result = new JSONObject();
                result["id"] = schemas[0]["Id"];
                result["text"] = schemas[0]["Name"].ToString();
                result["viceText"] = rowCount;
            }
            else
            {
                return string.Empty;
            }
            return result.ToString();
        }
               
        /// <summary>
        /// 获取列表数据条数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <param name="schemeId"></param>
        /// <returns></returns>
        private int GetListRowCount(Context ctx, string formId, string schemeId)
        {
            IListDataServices listDataServices = ServiceFactory.GetService<IListDataServices>(ctx);
            int rowCount = listDataServices.GetListRowCount(ctx, formId, schemeId);
            return rowCount;
        }

        /// <summary>
        /// 根据快捷表单方案获取快捷表单的schema(BOS_QuickViewScheme为单据体的schema对象)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardid">卡片类型配置的快捷表单ID</param>
        /// <returns></returns>
        private List<DynamicObject> getQuickViewSchema(Context ctx, string cardid)
        {
            List<DynamicObject> newschemas = new List<DynamicObject>();
            long schemeFid;
            // Leading and trailing spaces are allowed. A blank or non-integer value such as "abc"
            // gives an empty list, which makes GetCardValueObject return an empty string.
            if (string.IsNullOrWhiteSpace(cardid)
                || !long.TryParse(cardid.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out schemeFid))
            {
                return newschemas;
            }
            // Only the parsed number is put into the filter text, together with the condition that
            // the scheme is flagged as an H5 data card.
            string strFilter = string.Format(CultureInfo.InvariantCulture, "FID={0} AND FISH5DataCard='1'", schemeFid);
            OQLFilter filter = OQLFilter.CreateHeadEntityFilter(strFilter);

            // 查询Schema_数据
            IViewService viewService = ServiceFactory.GetViewService(ctx);
            DynamicObject[] schemas = viewService.Load(ctx, "BOS_QuickViewScheme", null, filter);

            //在获取结果的时候确保按序号排序
            DynamicObject[] orderedSchemas = schemas.OrderBy(o => o["Seq"]).ToArray();
            for (int i = 0; i < orderedSchemas.Length; i++)
            {
                newschemas.Add(orderedSchemas[i]);
            }
            return newschemas;
        }

        #endregion

        #region 清楚过往数据
        /// <summary>
        /// 清除历史数据
        /// </summary>
        /// <param name="ctx"></param>
        private void ClearHisstoryData(Context ctx)
        {
            //把一天前的缓存数据清除掉
            string sql = @" delete from T_BAS_CARDCACHEDATA where FLASTUPDATETIME< @FLASTUPDATETIME";
            var sqlparams = new List<SqlParam>();
            // The cutoff is 24 hours before the moment of execution. For a run at 10:00, rows last
            // updated before 10:00 the previous day are deleted.
            sqlparams.Add(new SqlParam("@FLASTUPDATETIME", KDDbType.DateTime, DateTime.Now.AddDays(-1)));
            // This delete runs on its own, outside the transaction scopes used by
            // DoExecuteCacheData.
            dbservice.Execute(ctx, sql, sqlparams);
        }
        #endregion

        #region 定时任务的缓存类
        /// <summary>
        /// 卡片缓存数据信息
        /// </summary>
        struct UpdateItemInfo
        {
            /// <summary>
            /// Each item pairs an update with an insert for the same card and user;
            /// DoExecuteCacheData runs the insert only when the update affected no rows.
            /// </summary>
            public string UpDateSql { get; set; }
            public string InsertSql { get; set; }
            public List<SqlParam> UpdateSqlParas { get; set; }
            public List<SqlParam> InsertSqlParas { get; set; }
        }
        #endregion
    }
}
