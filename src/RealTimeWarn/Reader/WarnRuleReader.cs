/*
 * Loads real-time warning rules for one object type from the database and turns each result row
 * into a RealTimeWarnRule. GetRuleDetails and GetSettingRules run the same parameterized query
 * with the same locale and object type parameters. Both hand every row to CreateRealTimeWarnRule,
 * which reads the current row's columns into a rule with one operation code and one message
 * template. The Context given to the constructor supplies both the database access and the user
 * locale used to pick localized names.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.Reader
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using Kingdee.BOS;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Core.RealTimeWarn;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;

    /// <summary>
    /// 用于获取数据库中实时预警方案相关数据
    /// </summary>
    public class WarnRuleReader
    {
        /// <summary>
        /// Kept from the constructor; every query runs against it, and its UserLocale chooses which
        /// localized names are read.
        /// </summary>
        protected Context Context { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">上下文</param>
        public WarnRuleReader(Context ctx)
        {
            Context = ctx;
        }


        /// <summary>
        /// 根据服务端表单标识获取服务端表单单据规则
        /// </summary>
        /// <param name="strObjecTypeId">服务端表单标识</param>
        /// <returns>规则结果集合</returns>
        public List<RealTimeWarnRule> GetRuleDetails(string strObjecTypeId)
        {
            List<RealTimeWarnRule> rules = new List<RealTimeWarnRule>();
            // The query inner-joins solution, rule, regulation and trigger rows. A row appears
            // only when a solution with statuses 'C' and 'A' has a rule whose regulation also has
            // statuses 'C' and 'A' and at least one trigger. A regulation with two trigger actions
            // yields two rows, and so two rules that differ only in their operation code.
            string strSQL = "";
            //预警方案编码，预警方案名称，对象唯一标识，触发器，预警方案标识，信息模板标识，操作事件
            //OpEventType（操作事件类型）实时预警
            strSQL = @"SELECT WL.FID FSOLUTIONID, WL.FBILLNO,WL.FOBJECTTYPEID,WLML.FNAME
,WR.FRULEID,WR.FMSGTEMPLATEID,WR.FOPEVENT,WR.FWARNLEVEL,WR.FMSGRECEIVERID,WR.FMESSAGECHANNEL 
,TS.FTRIGGERACTION AS FACTIONID,REL.FREGULARNAME
FROM T_BAS_RTIMEWARNSOLUTION WL
LEFT JOIN T_BAS_RTIMEWARNSOLUTION_L WLML ON WLML.FID= WL.FID AND WLML.FLOCALEID=@FLOCALEID 
INNER JOIN T_BAS_RTWARNSLRULE WR ON  WR.FID = WL.FID
INNER JOIN T_BAS_REGULATION RE ON RE.FID = WR.FRULEID AND RE.FDOCUMENTSTATUS = 'C' AND RE.FFORBIDSTATUS ='A' 
LEFT JOIN T_BAS_REGULATION_L REL ON REL.FID = RE.FID AND REL.FLOCALEID=@FLOCALEID 
INNER JOIN T_BAS_REGTRIGGERSELECT TS ON RE.FID = TS.FREGULARID
WHERE WL.FDOCUMENTSTATUS = 'C' AND WL.FFORBIDSTATUS ='A' 
AND WL.FOBJECTTYPEID = @FOBJECTTYPEID";


            List<SqlParam> parameters = new List<SqlParam>();
            // The user's locale id filters both localized-name joins. Because they are left joins,
            // a solution or regulation without a name row in that locale still returns a row, with
            // no name value from that join.
            parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, Context.UserLocale.LCID));
            parameters.Add(new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, strObjecTypeId));
            using (IDataReader reader = DBUtils.ExecuteReader(Context, strSQL, parameters))
            {
                // Rows are not grouped or de-duplicated; an empty result gives an empty list,
                // never null.
                while (reader.Read())
                {
                    string ruleId = DBReaderUtils.GetString(reader, "FRULEID");
                    string strOperationCode = DBReaderUtils.GetString(reader, "FACTIONID");
                    RealTimeWarnRule rule = null;
                    // The rule id and trigger action are read here, while the remaining columns
                    // are read inside the helper from the same current row, so the reader must not
                    // be advanced between these calls.
                    rule = CreateRealTimeWarnRule(reader, ruleId, strOperationCode);
                    rules.Add(rule);
                }
            }
            return rules;
        }


        /// <summary>
        /// 根据服务端表单标识获取服务端表单单据规则
        /// </summary>
        /// <param name="strObjecTypeId">服务端表单标识</param>
        /// <returns>规则结果集合</returns>
        public List<RealTimeWarnRule> GetSettingRules(string strObjecTypeId)
        {
            List<RealTimeWarnRule> rules = new List<RealTimeWarnRule>();
            string strSQL = "";
            //预警方案编码，预警方案名称，对象唯一标识，触发器，预警方案标识，信息模板标识，操作事件
            //OpEventType（操作事件类型）实时预警
            strSQL = @"SELECT WL.FID FSOLUTIONID,WL.FBILLNO,WL.FOBJECTTYPEID,WLML.FNAME
,WR.FRULEID,WR.FMSGTEMPLATEID,WR.FOPEVENT,WR.FWARNLEVEL,WR.FMSGRECEIVERID,WR.FMESSAGECHANNEL 
,TS.FTRIGGERACTION AS FACTIONID,REL.FREGULARNAME
FROM T_BAS_RTIMEWARNSOLUTION WL 
LEFT JOIN T_BAS_RTIMEWARNSOLUTION_L WLML ON WLML.FID= WL.FID AND WLML.FLOCALEID=@FLOCALEID 
INNER JOIN T_BAS_RTWARNSLRULE WR ON  WR.FID = WL.FID
INNER JOIN T_BAS_REGULATION RE ON RE.FID = WR.FRULEID  AND RE.FDOCUMENTSTATUS = 'C' AND RE.FFORBIDSTATUS ='A' 
LEFT JOIN T_BAS_REGULATION_L REL ON REL.FID = RE.FID AND REL.FLOCALEID=@FLOCALEID  
INNER JOIN T_BAS_REGTRIGGERSELECT TS ON RE.FID = TS.FREGULARID
WHERE WL.FDOCUMENTSTATUS = 'C' AND WL.FFORBIDSTATUS ='A' 
AND WL.FOBJECTTYPEID = @FOBJECTTYPEID";


            // Same query, parameters and row mapping as GetRuleDetails, so both methods return
            // equal lists for the same object type and database state.
            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, Context.UserLocale.LCID));
            parameters.Add(new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, strObjecTypeId));
            using (IDataReader reader = DBUtils.ExecuteReader(Context, strSQL, parameters))
            {
                while (reader.Read())
                {
                    string ruleId = DBReaderUtils.GetString(reader, "FRULEID");
                    string strOperationCode = DBReaderUtils.GetString(reader, "FACTIONID");

                    RealTimeWarnRule rule = null;

                    rule = CreateRealTimeWarnRule(reader, ruleId, strOperationCode);
                    rules.Add(rule);
                }
            }
            return rules;
        }



        /// <summary>
        /// 创建实时预警规则
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="ruleId"></param>
        /// <param name="strOperationCode"></param>
        /// <returns></returns>
        private RealTimeWarnRule CreateRealTimeWarnRule(IDataReader reader, string ruleId, string strOperationCode)
        {
            RealTimeWarnRule rule = new RealTimeWarnRule();
            //除去通讯渠道的编码方式,以便于在本地实例化工具
            string strChannel = DBReaderUtils.GetString(reader, "FMESSAGECHANNEL");
            //处理通讯渠道集合
            List<int> listChannel = new List<int>();
            //说明选择了通讯渠道
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strChannel))
            {
                string[] channels = strChannel.Split(',');
                int iCh = 1;
                foreach (string ch in channels)
                {
                    iCh = 1;
                    // A segment that is not an integer is added as 0, since TryParse sets its out
                    // value to 0 on failure. "1,3" gives [1, 3], "1,x" gives [1, 0] and "1,,3"
                    // gives [1, 0, 3]; surrounding spaces are accepted, so "1, 3" gives [1, 3].
                    int.TryParse(ch, out iCh);
                    listChannel.Add(iCh);
                }
            }
            rule.RuleId = ruleId;
            rule.SolutionId = DBReaderUtils.GetString(reader, "FSOLUTIONID");
            // Only the exact string "1" maps to the before-operation event; any other value, such
            // as "0" or "2", becomes the after-operation event.
            rule.OperationEvent = DBReaderUtils.GetString(reader, "FOPEVENT") == "1" ? WarnOperationEvent.BeforeOpearction : WarnOperationEvent.AfterOpearction;
            rule.OperationCodes = new List<string>();
            // Each row contributes a single operation code, the trigger action aliased FACTIONID
            // in the query.
            rule.OperationCodes.Add(strOperationCode);
            rule.Level = DBReaderUtils.GetString(reader, "FWARNLEVEL");
            rule.SolutionNo = DBReaderUtils.GetString(reader, "FBILLNO");
            rule.SolutionName = DBReaderUtils.GetString(reader, "FNAME");
            rule.RuleName = DBReaderUtils.GetString(reader, "FREGULARNAME");
            rule.WarnMessageTemplates = new List<WarnMessageTemplate>();
            WarnMessageTemplate message = new WarnMessageTemplate();
            message.Channels = new List<int>();
            message.TemplateId = DBReaderUtils.GetString(reader, "FMSGTEMPLATEID"); ;
            message.ReceiverId = DBReaderUtils.GetString(reader, "FMSGRECEIVERID"); ;
            // The template takes the channel list parsed above; each rule carries exactly this one
            // template, with its template id and receiver id taken from the row.
            message.Channels = listChannel;
            rule.WarnMessageTemplates.Add(message);
            return rule;
        }
    }
}
