/*
 * Saves warning card reminders and resets each user's card option for the warning. Send passes the
 * card-message collection to Save. For each message, Save sets its detail-message link, deletes
 * the user's existing card option for that warning and inserts a new selected one, then saves all
 * card messages in one call. SaveH5LayoutCard builds an H5 layout card record owned by the
 * administrator for one warning, named from its card title or solution name, and inserts it for
 * the given users and roles.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Channel
{
    public class WarnCardMessageChannel: IWarnMessageChannel
    {
        #region 成员变量
        /// <summary>
        /// Cached metadata for the card-message form, loaded on first read of
        /// WarnCardMessageBusinessInfo.
        /// </summary>
        private BusinessInfo _warnCardMessageBusinessInfo = null;
        #endregion

        #region 属性

        /// <summary>
        /// 环境变量上下文
        /// </summary>
        public Kingdee.BOS.Context Context
        {
            get
            {
                return ParsingContext.Context;
            }
        }



        /// <summary>
        /// 消息解析上下文
        /// </summary>
        public ParsingContext ParsingContext { get; private set; }

        /// <summary>
        /// 即时提醒业务对象
        /// </summary>
        protected BusinessInfo WarnCardMessageBusinessInfo
        {
            get
            {
                if (_warnCardMessageBusinessInfo == null)
                {
                    _warnCardMessageBusinessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(ParsingContext.Context, "BAS_WarnCardMsg");
                }
                return _warnCardMessageBusinessInfo;
            }
        }
        #endregion

        #region 构造函数
        public WarnCardMessageChannel(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
            WarnMessage message = ParsingContext.WarnMessage;
        }

        #endregion

        #region interface

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="ctx">当前环境变量</param>
        /// <param name="warnMessage">要发送的消息</param>
        public ResultInfo<WarnEnums.ExecuteStatus> Send(Kingdee.BOS.Context ctx, WarnMessage warnMessage)
        {
            // Always reports success; only the card-message collection is handled here.
            var result = new ResultInfo<WarnEnums.ExecuteStatus>() { Successful = true, Result = WarnEnums.ExecuteStatus.Successful };
            SendWarnCardMessageCollection sendWarnCardMessageCollection = warnMessage.SendWarnCardMessageCollection;
            Save(sendWarnCardMessageCollection);
            return result;
        }

        #endregion

        #region protected method

        /// <summary>
        /// 保存即时提醒消息
        /// </summary>
        protected void Save(SendWarnCardMessageCollection sendWarnCardMessageCollection)
        {
            WarnMessage warnMessage = ParsingContext.WarnMessage;

            if (sendWarnCardMessageCollection.Count > 0)
            {
                foreach (var item in sendWarnCardMessageCollection)
                {
                    // Links the card to its detail message through MessageDetialPKId, which the
                    // system message channel's Save fills in after saving the details.
                    item["FidMsgID"] = item.WarnMessageItem.MessageDetialPKId;
                    var UserID = item["FUserID"].ToString();
                    // A user ID that does not parse as a number leaves num at 0, and the delete
                    // and insert below then use user 0.
                    long num = 0;
                    long.TryParse(UserID, out num);
                    var WarnID = item["FWarnId"].ToString();
                    // The existing card option for this warning and user is deleted before a new
                    // one is inserted, marked selected with status "1".
                    ServiceHelper.GetService<IWarnService>().DeleteWarnCardMsg(Context, WarnID,num);
                    WarnCardOption warnCardOption = new WarnCardOption() { UserId = num, WarnId = WarnID, IsSelected = true, Status = "1" };
                    ServiceHelper.GetService<IWarnService>().InsertWarnUserCard(Context, warnCardOption);
                }
                // All card messages are saved together after the per-user options are reset.
                ServiceHelper.GetService<ISaveService>().Save(this.Context, this.WarnCardMessageBusinessInfo, sendWarnCardMessageCollection.ToArray());
            }
           
        }

        /// <summary>
        /// Needs a non-empty collection, because the warning ID is taken from the first card
        /// message only.
        /// </summary>
        private void SaveH5LayoutCard(SendWarnCardMessageCollection sendWarnCardMessageCollection, List<int> useridList, List<int> roleidList)
        {
            var h5LayoutCardInfo = new WarnH5LayoutCardInfo();
            var Id = FormConst.AdministratorID;
            // The administrator ID is converted to int through its string form for the creator,
            // modifier and auditor fields.
            int MyId = int.Parse(Id.ToString());
            var sysDate = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(Context);
            h5LayoutCardInfo.CreatorID = MyId;
            h5LayoutCardInfo.ModifierID = MyId;
            h5LayoutCardInfo.AuditorID = MyId;
            h5LayoutCardInfo.ForbidderID = 0;
            h5LayoutCardInfo.DocumentStatus = "C";
            h5LayoutCardInfo.CreateDate = sysDate;
            h5LayoutCardInfo.ModifyDate = sysDate;
            h5LayoutCardInfo.AuditDate = sysDate;
            h5LayoutCardInfo.ForbidStatus = "A";
            h5LayoutCardInfo.IsSysPreset = "0";
            h5LayoutCardInfo.CardType = 20;
            h5LayoutCardInfo.IsAutoHeight = "0";
            h5LayoutCardInfo.ThumbnailImage = "";
            h5LayoutCardInfo.Parameter = sendWarnCardMessageCollection[0]["FWarnId"].ToString(); //预警id
            h5LayoutCardInfo.IsRepeat = "0";
            OQLFilter warnSolutionFilter = new OQLFilter();
            // Single quotes in the warning ID are doubled before it goes into the filter string.
            warnSolutionFilter.Add(new OQLFilterHeadEntityItem() { 
                EntityKey= "FBillHead", 
                FilterString = string.Format("FID='{0}'", h5LayoutCardInfo.Parameter.Replace("'", "''")) 
            });
            var warnSolutionInfo = ServiceHelper.GetService<IViewService>().Load(Context, "BAS_WarnSolution", null, warnSolutionFilter);
            var warnCardModel= ServiceHelper.GetService<IWarnService>().GetWarnCardModelByWarnid(Context, h5LayoutCardInfo.Parameter);
            // Number and Name are set only when the warning solution is found; otherwise the card
            // is inserted without them.
            if (warnSolutionInfo.Count() > 0)
            {
                h5LayoutCardInfo.Number = warnSolutionInfo[0]["BillNo"].ToString();
                // A non-blank card title from the card model wins over the solution's name.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(warnCardModel.CardTitle))
                {
                    h5LayoutCardInfo.Name = warnCardModel.CardTitle;
                }
                else
                {
                    h5LayoutCardInfo.Name = warnSolutionInfo[0]["Name"].ToString();
                }
                
            }
            // Inserted for the given user and role lists.
            ServiceHelper.GetService<IWarnService>().InsertH5LayoutCardInfo(Context, h5LayoutCardInfo, useridList, roleidList);
        }

        #endregion

    }
}
