/*
 * Builds the warning messages for one parsed warning event, with one batch for each receiving
 * user. CreateMessageEntityList first sets up the message settings. It then takes the report path
 * or the bill path, depending on the warn helper's data-source flag. Each path collects distinct
 * receivers from the event's subscribed data and checks each receiver's function permission on the
 * data source. It then joins that receiver's data-rule filter onto the original filter in we.Para,
 * reloads the data, and turns each row or object into a WarnMessageItem. Metadata, data loading
 * and message building all go through the WarnHelper passed to the constructor.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using Kingdee.BOS.BusinessEntity.BusinessFlow;

using Kingdee.BOS.App.Core;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.Warn
{
  /// <summary>
  /// 消息体构造
  /// </summary>
  public class MessageEntityConstruct
  {
    /// <summary>
    /// Shared helper that every method here uses for context, form metadata, data loading and
    /// message building; it is set only in the constructor.
    /// </summary>
    WarnHelper _warnHelper;
    /// <summary>
    /// 消息体构造
    /// </summary>
    /// <param name="warnHelper"></param>
    public MessageEntityConstruct(WarnHelper warnHelper)
    {
      this._warnHelper = warnHelper;
    }
    /// <summary>
    /// 构造预警消息集合，有构造场景，构造失败会返回null
    /// </summary>
    /// <param name="e">解析预警消息事件参数</param>
    /// <returns>预警消息集合</returns>
    public List<WarnMessageItem> CreateMessageEntityList(AfterParseWarnMessageEventArgs e, BusinessInfo WarnDataSourceBusinessInfo,QueryInfo queryInfo,dynamic we)
    {
      // Runs before any message is built, so the warning message already holds the solution
      // variable values and the merge title setting.
      this.BeforeCreateMessageEntity(e);
      var form = (WarnForm)this._warnHelper.WarnObjectBusinessInfo.GetForm();
      // When the warn object metadata yields no form, the result is null rather than an empty
      // list, so callers must handle both.
      if (form != null)
      {
        // The report path also receives the data source business info, which report loading needs;
        // the bill path loads through the query info instead.
        if (_warnHelper.IsDataSourceReport)
        {
          return GoReportFlow(e, WarnDataSourceBusinessInfo, form.DataSourceId, queryInfo, we);
        }
        return GoBillFlow(e, form.DataSourceId, queryInfo, we);
      }
      return null;
    }

    private WarnForm GetBusinessForm(string strFormId)
    {
      var billMetadata = this._warnHelper.GetFormMetadata(strFormId);
      return (WarnForm)billMetadata.BusinessInfo.GetForm();
    }

    private List<WarnMessageItem> GoReportFlow(AfterParseWarnMessageEventArgs e, BusinessInfo WarnDataSourceBusinessInfo,
        string strDataSourceId, QueryInfo queryInfo, dynamic we)
    {
      var entitys = new List<WarnMessageItem>();
      var members = this.GetReportMessageReceivers(e);
      // The original report filter is read once so that each receiver's rule is joined onto it and
      // not onto the previous receiver's combined filter.
      string fitler = ((RptParams)we.Para).FilterParameter.FilterString;
      var strUserDataRule = string.Empty;
      DataTable dtRpt = null;
      for (int i = 0; i < members.Count; i++)
      {
        // Receivers who fail the function-permission check get no messages; passing receivers have
        // their data rule ANDed onto the original filter before the report is reloaded.
        if (CheckPermission(strDataSourceId, members[i].Id, out strUserDataRule))
        {
          ((RptParams)we.Para).FilterParameter.FilterString = GetFilterString(fitler, strUserDataRule);
          dtRpt = _warnHelper.LoadReportData(WarnDataSourceBusinessInfo, we.Para);
          // When a receiver's filtered report is empty, that receiver is removed and i is stepped
          // back so the next receiver, now shifted into slot i, is still read. For example, with
          // three receivers and an empty first one, i goes 0 to -1 and back to 0, which reads the
          // old second receiver.
          if (dtRpt == null || dtRpt.Rows.Count == 0)
          {
            members.Remove(members[i]);
            i--;
            continue;
          }
          foreach (var item in DoCreateReportMessageEntitys(e, dtRpt, members[i]))
          {
            entitys.Add(item);
          }
        }
      }
      return entitys;
    }

    private List<WarnMessageItem> GoBillFlow(AfterParseWarnMessageEventArgs e, string strDataSourceId, QueryInfo queryInfo, dynamic we)
    {

      var entitys = new List<WarnMessageItem>();
      var members = this.GetBillMessageReceivers(e);
      // The original key filter is kept once, so each receiver gets the original filter AND its
      // own data rule.
      string oldPara = ((SqlBuilderParameter)we.Para).FilterClauseWihtKey;
      var newPara = string.Empty;
      DynamicObject[] dynamicObjects = null;
      SqlBuilderParameter para = null;

      for (int i = 0; i < members.Count; i++)
      {
        para = we.Para;
        if (CheckPermission(strDataSourceId, members[i].Id, out newPara))
        {
          para.FilterClauseWihtKey = GetFilterString(oldPara, newPara);
          dynamicObjects = this._warnHelper.LoadDynamicObjectData(queryInfo, para);
          // Unlike the report path, a receiver with no loaded objects is simply skipped and stays
          // in the receiver list.
          if (dynamicObjects == null || dynamicObjects.Length == 0) continue;
          foreach (var item in DoCreateBilMessageEntitys(e, dynamicObjects, members[i]))
          {
            entitys.Add(item);
          }
        }
      }
      return entitys;
    }

    /// <summary>
    /// 校验数据权限
    /// </summary>
    /// <param name="strDataSourceId">数据源ID</param>
    /// <param name="strUserId">用户ID</param>
    /// <param name="strUserDataRule">指定用户的数据规则</param>
    /// <returns>如果有数据权限，返回true，不存在数据权限，返回false</returns>
    bool CheckPermission(string strDataSourceId, string strUserId, out string strUserDataRule)
    {
      // The out rule stays empty on both early returns, so the caller joins only an empty rule in
      // those cases.
      strUserDataRule = string.Empty;
      var args = new DataRuleFilterParamenter(strDataSourceId);
      args.BusinessInfo = this._warnHelper.GetFormMetadata(strDataSourceId).BusinessInfo;
      long userid;
      // A user id that does not parse leaves userid at 0, because TryParse sets its out value to 0
      // on failure.
      long.TryParse(strUserId, out userid);
      args.UserId = userid;
      var permissionService = ServiceFactory.GetService<IPermissionService>(this._warnHelper.Context);
      var fpService = ServiceHelper.GetService<IPermissionService>();
      var bo = new BusinessObject {
        Id = args.BusinessInfo.GetForm().Id,
        pkId = "",
        PermissionControl = args.BusinessInfo.GetForm().SupportPermissionControl,
        SubSystemId = args.SubSystemId,
        UserId = args.UserId
      };
      var result = fpService.FuncPermissionAuth(this._warnHelper.Context, bo, args.PermissionItemId);
      // A form without function-permission control counts as permitted, with no data rule.
      if (!result.PermissionAuth)
      {
        return true;
      }
      // The function permission is controlled but not passed, so this user receives nothing.
      if (!result.Passed)
      {
        return false;
      }
      // 检验过功能权限
      var dataRule = permissionService.LoadDataRuleFilter(this._warnHelper.Context, args);
      strUserDataRule = dataRule.FilterString;
      return true;
    }
    /// <summary>
    /// 在构造消息体前，将待构造的消息体属性值重置
    /// </summary>
    /// <param name="e">解析预警消息事件参数</param>
    void BeforeCreateMessageEntity(AfterParseWarnMessageEventArgs e)
    {
      var variableApplyTypeValues = new Dictionary<string, string>();
      // Solution variables are added through the helper, and then the merge title is copied from
      // the send rule onto the message.
      _warnHelper.AddWarnSolutionVariableValues(e, variableApplyTypeValues);
      e.WarnMessage.MergeTileValue = e.WarnMessage.MessageSetting.SendMessageRule.MergeTitleSetting;
    }

    /// <summary>
    /// 构造报表订阅方式消息体
    /// </summary>
    /// <param name="e">解析预警消息事件参数</param>
    /// <param name="dt">预警对象订阅数据</param>
    /// <returns>成功构造返回预警消息集合</returns>
    List<WarnMessageItem> DoCreateReportMessageEntitys(AfterParseWarnMessageEventArgs e, DataTable dt, UserMember user)
    {
      var messageList = new List<WarnMessageItem>();
      // A null table yields an empty list.
      if (dt != null)
      {
        MessageEntity messageEntity = null;
        #region 充填消息体
        // Each row gives at most one message. Variable values are computed for the row, the helper
        // builds and fills the entity, and a row whose entity comes back null is dropped.
        foreach (DataRow dataRow in dt.Rows)
        {
          var variableValues = _warnHelper.CreateVariableValues<DataRow>(e, dataRow);
          messageEntity = null;
          WarnMobileMessage mobileMessage = null;
          // A mobile copy is built per row only when mobile sending is on; it takes the title,
          // content and styles from the warning message and is attached to the item.
          if (e.WarnMessage.IsSendMobileMessage)
          {
            mobileMessage = new WarnMobileMessage(e.WarnMessage.MobileStyles) { Title = e.WarnMessage.MobileTitle, Content = e.WarnMessage.MobileContent, IsMobileStyleByAppSelf = e.WarnMessage.IsMobileStyleByAppSelf };
          }
          messageEntity = this._warnHelper.CreateMessageEntity<DataRow>(variableValues, e, dataRow, messageEntity, user, mobileMessage);
          this._warnHelper.SetMessageEntity<DataRow>(messageEntity, dataRow, e.WarnMessage.MessageSetting.WarnMessageSetDataObject);
          if (messageEntity != null)
            messageList.Add(new WarnMessageItem(dataRow, messageEntity) { Level = e.WarnSchedule.Level, MobileMessage = mobileMessage });
        }
        #endregion
      }
      return messageList;
    }

    /// <summary>
    /// 构造单据订阅方式消息体
    /// </summary>
    /// <param name="e">解析预警消息事件参数</param>
    /// <param name="WarnObjectDynamicObjects">预警对象订阅数据</param>
    /// <returns>成功构造返回预警消息集合</returns>
    List<WarnMessageItem> DoCreateBilMessageEntitys(AfterParseWarnMessageEventArgs e, DynamicObject[] WarnObjectDynamicObjects, UserMember user)
    {
      var messageList = new List<WarnMessageItem>();
      MessageEntity messageEntity = null;
      #region 充填消息体
      // Same per-object flow as the report builder, but the input array is not null-checked here.
      foreach (var dynamicObject in WarnObjectDynamicObjects)
      {
        var variableValues = _warnHelper.CreateVariableValues<DynamicObject>(e, dynamicObject);
        WarnMobileMessage mobileMessage = null;
        if (e.WarnMessage.IsSendMobileMessage)
        {
          mobileMessage = new WarnMobileMessage(e.WarnMessage.MobileStyles) { Title = e.WarnMessage.MobileTitle, Content = e.WarnMessage.MobileContent, IsMobileStyleByAppSelf = e.WarnMessage.IsMobileStyleByAppSelf };
        }
        // Passing null as the existing entity means every object starts from a fresh message.
        messageEntity = this._warnHelper.CreateMessageEntity<DynamicObject>(variableValues, e, dynamicObject, null, user, mobileMessage);
        this._warnHelper.SetMessageEntity<DynamicObject>(messageEntity, dynamicObject, e.WarnMessage.MessageSetting.WarnMessageSetDataObject);
        if (messageEntity != null)
          messageList.Add(new WarnMessageItem(dynamicObject, messageEntity) { Level = e.WarnSchedule.Level, MobileMessage = mobileMessage });
      }
      #endregion
      return messageList;
    }
    private string GetFilterString(string strOldCluse, string strNewCdt)
    {
      // The two filters are joined with AND through the library's filter join.
      return StringUtils.JoinFilterString(strOldCluse, strNewCdt, "AND");
    }
    /// <summary>
    /// 从源字符串中根据指规则提取值
    /// </summary>
    /// <param name="strGoal">源字符串</param>
    /// <param name="strRule">规则</param>
    /// <returns>匹配字符串</returns>
    private string GetMatchValue(string strGoal, string strRule)
    {
      var sb = new StringBuilder();
      // Collects every regex match, each prefixed with " AND ". For example, matches "A=1" and
      // "B=2" give " AND A=1 AND B=2", and no match gives an empty string.
      Match match = Regex.Match(strGoal, strRule);
      if (match.Success)
      {
        while (match.Success)
        {
          sb.Append(" AND ");
          sb.Append(match.Value);
          match = match.NextMatch();
        }
      }
      return sb.ToString();
    }
    /// <summary>
    /// 获取单据订阅的消息接收方
    /// </summary>
    /// <param name="e">解析预警消息事件参数</param>
    /// <returns>消息接收方数组</returns>
    List<UserMember> GetBillMessageReceivers(AfterParseWarnMessageEventArgs e)
    {
      var result = new List<UserMember>();
      var dynamicObjects = e.WarnMessage.WarnObjectDynamicObjects;
      // Receivers are the union over all subscribed objects: each object's variable values feed
      // the helper's receiver lookup.
      foreach (var item in dynamicObjects)
      {
        var variableValues = _warnHelper.CreateVariableValues<DynamicObject>(e, item);
        var users = _warnHelper.GetInsideMessageReceiverIds(e.WarnMessage, variableValues);
        foreach (var user in users)
        {
          // Duplicates by Id keep only their first occurrence, so the list order follows first
          // appearance.
          if (result.Find(fuser => fuser.Id == user.Id) == null) result.Add(user);
        }
      }
      return result;
    }

    List<UserMember> GetReportMessageReceivers(AfterParseWarnMessageEventArgs e)
    {
      var result = new List<UserMember>();
      var dataTable = e.WarnMessage.WarnObjectSysReportData;
      // A null report table gives no receivers, so the report path then builds no messages.
      if (dataTable != null)
      {
        foreach (DataRow row in dataTable.Rows)
        {
          var variableValues = _warnHelper.CreateVariableValues<DataRow>(e, row);
          var users = _warnHelper.GetInsideMessageReceiverIds(e.WarnMessage, variableValues);
          foreach (var user in users)
          {
            if (result.Find(fuser => fuser.Id == user.Id) == null) result.Add(user);
          }
        }
      }
      return result;
    }
  }
}
