/*
 * Wraps the data-fetch argument for a monitoring scheme: either a SQL builder parameter for form
 * data or report parameters, each set only by its own constructor.
 */
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 获取监控数据的参数包装类
    /// 用于承载不同类型的获取数据参数，(现在的SQL数据过滤builder和报表过滤的RptParams)
    /// </summary>
    public class WarnDataFilterParameter
    {
        /// <summary>
        /// FORM（Kingdee.BOS.Core.SqlBuilder）Sql构造参数
        /// </summary>
        public SqlBuilderParameter SqlBuilderParameter { get; private set; }

        /// <summary>
        /// REPORT（Kingdee.BOS.Core.Report）报表构造参数 
        /// </summary>
        public RptParams ReportParameter { get; private set; }

        /// <summary>
        /// 当前是否为报表数据过滤参数
        /// </summary>
        public bool IsReport
        {
            get
            {
                // True only when built with a non-null RptParams; a null argument to either
                // constructor leaves both properties null and this false.
                return ReportParameter != null;
            }
        }

        public WarnDataFilterParameter(SqlBuilderParameter sqlBuilderParameter)
        {
            this.SqlBuilderParameter = sqlBuilderParameter;
        }
        public WarnDataFilterParameter(RptParams rptParams)
        {
            this.ReportParameter = rptParams;
        }
    }
}
