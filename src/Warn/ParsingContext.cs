/*
 * Holds the shared state for parsing one warning solution run: the solution, message and schedule,
 * their metadata, and the collections that parsers and senders fill as they go. The four-argument
 * constructor copies the solution's business info and metadata, reads the multi-language switches
 * from app settings, and fixes the locale and language list; the parameterless one only creates
 * the empty collections. Several derived values (query info, condition parse args, the
 * authorization flag and the report flags) are computed on first read and cached in nullable
 * backing fields. Their inputs must therefore be set before first access, and later changes are
 * not picked up. Message channel flags and counts read through WarnMessage.MessageSetting and fall
 * back to false or 0 when it is absent.
 */
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WorkflowMember;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 解析事项相关的数据,解析过程中会大量用到如下数据,统一存放到事项解析上下文，方便操作.
    /// </summary>
    public class ParsingContext
    {
        /// <summary>
        /// Lazily built caches for WarnDataSourceQueryInfo and WcParseArgs; null means not yet
        /// built.
        /// </summary>
        private BusinessQueryInfo _warnDataSourcequeryInfo;
        private AfterWarnConditionParseArgs _wcParseArg;
        /// <summary>
        /// 当前方案是否启用权限控制.
        /// </summary>
        private bool? _isAuthorizationControl;
        /// <summary>
        /// 是否是报表数据源.
        /// </summary>
        private bool? _isReportDataSource;

        /// <summary>
        /// Nullable cache for IsSQLReportDataSource; null means not yet computed.
        /// </summary>
        private bool? _isSQLReportDataSource;

        /// <summary>
        /// 预警解析上下文.
        /// </summary>
        public ParsingContext()
        {
            // Collections are created up front so parsers can add to them without null checks. The
            // send collection is later filled and read by the message senders.
            WarnDataFiledKeyValues = new List<string>();
            MergeTitleInfo = new MergeTitleInfo();
            WarnSendMessageCollection = new WarnSendMessageCollection();
            this.AllVariableFieldCollection = new VariableFieldCollection();
        }

        /// <summary>
        /// 预警解析上下文.
        /// </summary>
        /// <param name="context">上下文.</param>
        /// <param name="warnSoultionData">需要解析的预警方案.</param>
        /// <param name="warnMessage">需要解析的消息内容.</param>
        /// <param name="warnSchedule">需要解析的预警计划.</param>
        public ParsingContext(global::Kingdee.BOS.Context context, WarnSoultionData warnSoultionData, WarnMessage warnMessage, WarnSchedule warnSchedule)
            : this()
        {
            this.Context = context;
            WarnSoultionData = warnSoultionData;
            WarnMessage = warnMessage;
            WarnSchedule = warnSchedule;
            WarnObjectBusinessInfo = warnSoultionData.DataObjectBusinessInfo;
            WarnSolutionMetadata = warnSoultionData.SolutionFormMetadata;
            WarnDataSourceMetadata = warnSoultionData.DataSourceFormMetadata;
            // Both switches default to on and are turned off only when the app setting equals the
            // exact string "false".
            this.IsEnableMultiLang = true;
            this.IsSuportMainLangOld = true;
            //预警启用多语言控制
            if (global::Kingdee.BOS.KDConfiguration.Current.GetAppSettingItemValue("_warnIsEnableMultiLang") == "false")
            {
                this.IsEnableMultiLang = false;
            }
            //预警多语言兼容
            if (this.IsEnableMultiLang)
            {
                if (KDConfiguration.Current.GetAppSettingItemValue("_warnIsSuportMainLangOld") == "false")
                {
                    this.IsSuportMainLangOld = false;
                }
            }
            else
            {
                this.IsSuportMainLangOld = false;
            }
            
            this.LCID = WarnParserHelper.GetLCID(context);
            ///预先初始化，支持多语言时使用
            ///如果不赋值将会使用默认语言代替其他语言。开启多语言时，参数配置成不允许支持主语言兼容的话话则不能使用此方法来初始化
            if (context.SysLanguages != null)
            {
                // Copies the system languages into a new list. Without them, the list holds a
                // single entry for the current LCID with an empty name.
                this.Languages = context.SysLanguages.ToList();
            }
            else
            {
                this.Languages = new List<LanguageInfo>();
                this.Languages.Add(new LanguageInfo(this.LCID,""));
            }
        }

        /// <summary>
        /// 预警消息
        /// </summary>
        public WarnMessage WarnMessage { get; private set; }

        /// <summary>
        /// 预警人收集器(一个用户可能存在多个待办消息model)
        /// </summary>
        public WarnSendMessageCollection WarnSendMessageCollection { get; set; }

        /// <summary>
        /// 预警数据源对应的查询类型。
        /// </summary>
        public BusinessQueryInfo WarnDataSourceQueryInfo
        {
            get
            {
                if (_warnDataSourcequeryInfo == null)
                {
                    // Built from WarnDataSourceBusinessInfo on first read, which needs
                    // WarnDataSourceMetadata as set by the four-argument constructor.
                    _warnDataSourcequeryInfo = new BusinessQueryInfo(new QueryInfo(WarnDataSourceBusinessInfo));
                }
                return _warnDataSourcequeryInfo;
            }
        }

        /// <summary>
        /// 预警条件解析后插件扩展接口
        /// </summary>
        public AfterWarnConditionParseArgs WcParseArgs
        {
            get
            {
                if (_wcParseArg == null)
                {
                    // Report data sources get report parse args; all others get invoice parse
                    // args. WarnCondition must be assigned before the first read, because the args
                    // are created once with its value at that moment.
                    _wcParseArg = IsReportDataSource ? new AfterRptWarnConditionParseArgs(WarnCondition, WarnSoultionData, Context) : new AfterInvoiceWarnConditionParseArgs(WarnCondition, WarnSoultionData, Context);
                }
                return _wcParseArg;
            }
        }

        /// <summary>
        /// 预警条件(从预警方案中解析得到）
        /// </summary>
        public WarnCondition WarnCondition { get; set; }
        /// <summary>
        /// 轻应用设置方案.
        /// </summary>
        public WarnLightAppSetting WarnLightAppSetting { get; set; }
        /// <summary>
        /// 预警方案动态对象
        /// </summary>
        public DynamicObject WarnSolutionDynamicData { get; set; }
        /// <summary>
        /// 当前方案是否启用权限控制.
        /// </summary>
        public bool IsAuthorizationControl
        {
            get
            {
                if (_isAuthorizationControl == null)
                {
                    // A missing AuthSeparated value counts as no authorization control. The result
                    // is cached, so a later change to the setting is not seen.
                    if (WarnMessage.MessageSetting.WarnMessageSetDataObject["AuthSeparated"] != null)
                    {
                        _isAuthorizationControl = (bool)WarnMessage.MessageSetting.WarnMessageSetDataObject["AuthSeparated"];
                    }
                    else
                    {
                        _isAuthorizationControl = false;
                    }
                }
                return _isAuthorizationControl.Value;
            }
        }
        /// <summary>
        /// 上下文.
        /// </summary>
        public Context Context
        {
            get;
            private set;
        }

        /// <summary>
        /// 需要解析的预警方案.
        /// </summary>
        public WarnSoultionData WarnSoultionData
        {
            get;
            private set;
        }
        /// <summary>
        /// 需要解析的预警计划.
        /// </summary>
        public WarnSchedule WarnSchedule
        {
            get;
            private set;
        }
        /// <summary>
        /// 预警对象业务对象.
        /// </summary>
        public BusinessInfo WarnObjectBusinessInfo
        {
            get;
            private set;
        }
        /// <summary>
        /// 预警数据源对象业务对象.
        /// </summary>
        public BusinessInfo WarnDataSourceBusinessInfo
        {
            // Requires WarnDataSourceMetadata, which only the four-argument constructor sets.
            get { return WarnDataSourceMetadata.BusinessInfo; }
        }

        /// <summary>
        ///  预警数据源组织字段，由于解析组需要
        /// </summary>
        public Field DataSourceOrgField { get; set; }
        /// <summary>
        /// 预警方案业务对象.
        /// </summary>
        public BusinessInfo WarnSolutionBusinessInfo
        {
            get { return WarnSolutionMetadata.BusinessInfo; }
        }

        /// <summary>
        /// 预警表头变量信息.
        /// </summary>
        public MergeTitleInfo MergeTitleInfo { get; private set; }

        /// <summary>
        /// 预警数据源对象.
        /// </summary>
        public FormMetadata WarnDataSourceMetadata { get; private set; }
        /// <summary>
        /// 预警方案对象.
        /// </summary>
        public FormMetadata WarnSolutionMetadata { get; private set; }
        /// <summary>
        /// 预警数据筛选条件.
        /// </summary>
        public WarnDataFilterParameter WarnDataFilterParameter { get; set; }
        /// <summary>
        /// 预警数据对象字段值,通过字符串方式连接,传入的key为字段名加钢笔再加值，如F_年月,2016年03月。
        /// </summary>
        public List<string> WarnDataFiledKeyValues { get; set; }
        /// <summary>
        /// 是否是报表类型标识码.900
        /// </summary>
        public bool IsReportDataSource
        {
            get
            {
                if (_isReportDataSource == null)
                {
                    // The form's element type is compared against 900 once and the result is
                    // cached.
                    _isReportDataSource = WarnDataSourceMetadata.BusinessInfo.GetForm().ElementType == 900;
                }
                return _isReportDataSource.Value;
            }
        }

        /// <summary>
        /// 变量值读取器
        /// </summary>
        public IVariableValueReader VariableValueReader { get; set; }
        /// <summary>
        /// 待办接收人列表
        /// </summary>
        public List<IMember> ReceiverMembers { get; set; }

        public WarnServicePlugInProxy PlugInProxy { get; set; }
        /// <summary>
        /// 方案变量名和值
        /// </summary>
        public VariableValueDictionary SolutionVariableValues { get; set; }

        public List<LanguageInfo> Languages
        {
            get;set;
        }
        /// <summary>
        /// Set by the constructor through WarnParserHelper.GetLCID; also used for the fallback
        /// language entry.
        /// </summary>
        public int LCID
        {
            get; set;
        }
        public VariableFieldCollection AllVariableFieldCollection { get; set; }
        public VariableFieldCollection MegerTitleVariableFieldCollection { get; set; }

        public WarnDataDictionary WarnSourcePKData { get; set; }

        public bool IsEnableMultiLang { get; set; }
        public bool IsSuportMainLangOld { get; set; }
        /// <summary>
        /// 发送手机短信标志
        /// </summary>
        public bool IsSSendMobileMsg { get { return WarnMessage != null && WarnMessage.MessageSetting != null && WarnMessage.MessageSetting.IsSSendMobileMsg; } }

        /// <summary>
        /// 操作次数， -1 无限次
        /// </summary>
        public int MobileMsgNumber
        {
            get
            {
                // Returns 0 when there is no message or message setting.
                if(WarnMessage!=null && WarnMessage.MessageSetting != null)
                {
                    return WarnMessage.MessageSetting.MobileMsgNumber;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 发送邮件标志
        /// </summary>
        public bool IsSendEMailMsg { get {  return WarnMessage != null && WarnMessage.MessageSetting != null && WarnMessage.MessageSetting.IsSendEMailMsg; } }

        /// <summary>
        /// False when there is no message or message setting, like the mobile and email flags.
        /// </summary>
        public bool IsSendQywxddMsg { get { return WarnMessage != null && WarnMessage.MessageSetting != null && WarnMessage.MessageSetting.IsSendQywxddMsg; } }
        /// <summary>
        /// 变量值容器
        /// </summary>
        public VariableReaderContianer VariableReaderContianer { get; set; }

        public bool IsHistorySolution { get; set; }
        public bool IsSQLReportDataSource
        {
            get
            {
                // Uses HasValue on the cache and compares ModelTypeSubId with 903 only once.
                if (!_isSQLReportDataSource.HasValue)
                {
                    _isSQLReportDataSource = WarnDataSourceMetadata.ModelTypeSubId == 903;
                }
                return _isSQLReportDataSource.Value;
            }
        }



    }
}
