/*
 * Rewrites date comparisons in a user filter string so that date-only values compare as whole
 * days. GetParseResult splits the filter on AND and OR, takes the text left of the comparison
 * operator in each piece as a field key, and passes any piece on a DateTimeField to
 * ParseDateTimeFilter. That method turns a quoted date into a {TS ...} literal at the start or end
 * of the day, chosen by the operator. Each rewritten piece then replaces its original text within
 * the whole filter.
 */
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Convertible.FilterPolicy
{
    internal class CustFilterParse
    {
        string _custFilter;
        BusinessInfo _businessInfo;

        internal CustFilterParse(string custFilter, BusinessInfo businessInfo)
        {
            // Null or whitespace input leaves _custFilter null, which GetParseResult turns into an
            // empty string.
            if (!String.IsNullOrWhiteSpace(custFilter))
            {
                this._custFilter = custFilter;
            }

            this._businessInfo = businessInfo;
        }

        internal string GetParseResult()
        {
            if (string.IsNullOrWhiteSpace(this._custFilter))
            {
                return string.Empty;
            }

            //解析过滤条件
            string[] filters = _custFilter.Split(new string[] { " AND ", " and ", " And ", " aNd ", " anD ", " ANd ", " aND ", " OR ", " or ", " Or ", " oR " }, StringSplitOptions.None);
            string[] keyValue;
            string tempStr;
            #region 过滤条件特殊处理
            foreach (string filter in filters)
            {
                //1、日期类型的字段，如果表达式中带>=、<=、<、>、=，特殊处理 2014/11/03
                //日期类字段和日期的过滤条件，需要特殊处理
                //小于、小于等于、更大、更大等于
                //等于需要处理为，大于等于和小于等于的组合
                keyValue = filter.Split(new string[] { ">=", "<=", ">", "<", "=" }, StringSplitOptions.None);
                // The left operand is trimmed and used as a field key; a piece such as
                // "(FDate>='x'" keeps its parenthesis, finds no field and is left as it is.
                var field = _businessInfo.GetField(keyValue[0].Trim());
                if (field is DateTimeField)
                {
                    tempStr = ParseDateTimeFilter(filter);
                    // A string Replace changes every occurrence of the piece's text in the filter,
                    // not only the one that was parsed.
                    _custFilter = _custFilter.Replace(filter, tempStr);
                }
            }
            #endregion
            return _custFilter;
        }

        #region 公共方法

        //日期控件，过滤出错的情况，特殊处理 2014-1-16
        /// <summary>
        /// 将日期描述符转换成表查询条件描述符
        /// </summary>
        /// <param name="filter">日期描述符，如单据日期>='2010-01-01'</param>
        /// <returns>sql查询语句中auto_date字段查询条件式，如单据日期>'2010-01-01 00:00:00'</returns>
        private string ParseDateTimeFilter(string filter)
        {
            //如果日期字段按照年月日查询，则进行时间区间处理，以满足用户要求
            string[] keyValue = filter.Split(new string[] { ">=", "<=", "<>", ">", "<", "==", "=" }, StringSplitOptions.None);
            // Throws when no comparison operator is found, because there is no right-hand value to
            // rewrite.
            if (keyValue.Length < 2)
            {
                throw new KDException("WF", ResManager.LoadKDString("过滤表达式[", "002002030013300", SubSystemType.CONVERT) + filter + ResManager.LoadKDString("]错误！", "002002030018085", SubSystemType.CONVERT));
            }
            #region 新增支持字段比较，用于时间段转换
            var fieldKey = keyValue[1].Trim();
            // When the right side names an element of the business info, it is a comparison
            // between two fields and is handed to FieldCompare.
            if (this._businessInfo.GetElement(fieldKey) != null)
            {
                return FieldCompare(filter, keyValue);
            }
            #endregion

            // Values without a quote are returned untouched, so only quoted literal dates are
            // rewritten.
            if (keyValue[1].IndexOf("'") < 0)
            {
                return filter;
            }

            string strDate = keyValue[1].Trim().Replace("'", "");

            // ">=" and "<=" are checked before "<" and ">" since the single-character search would
            // also match them; ">=" '2014-01-01' becomes >={TS '2014-01-01 00:00:00'}.
            if (filter.IndexOf(">=") > 0)
            {
                string strDateGreaterThan = "{TS '" + strDate + " 00:00:00'}";
                return filter.Replace(keyValue[1], strDateGreaterThan);
            }
            // "<=" uses the end of the day, so FDate<='2014-01-01' keeps records timed during that
            // day.
            if (filter.IndexOf("<=") > 0)
            {
                string strDateLessThan = "{TS '" + strDate + " 23:59:59'}";
                return filter.Replace(keyValue[1], strDateLessThan);
            }
            // Not-equal becomes a test for values outside the day: below 00:00:00 or above
            // 23:59:59.
            if (filter.IndexOf("<>") > 0)
            {
                string strDateLeft = keyValue[0].Trim();
                return "((" + strDateLeft + " < {TS '" + strDate + " 00:00:00'}) OR (" + strDateLeft + " > {TS '" + strDate + " 23:59:59'}))";
            }
            // Strict "<" compares with the start of the day and strict ">" with its end, so the
            // given day itself is excluded in both cases.
            if (filter.IndexOf("<") > 0)
            {
                string strDateLessThan = "{TS '" + strDate + " 00:00:00'}";
                return filter.Replace(keyValue[1], strDateLessThan);
            }
            if (filter.IndexOf(">") > 0)
            {
                string strDateGreaterThan = "{TS '" + strDate + " 23:59:59'}";
                return filter.Replace(keyValue[1], strDateGreaterThan);
            }
            // Equality becomes a range within the day: FDate='2014-01-01' turns into (FDate >= {TS
            // '2014-01-01 00:00:00'}) AND (FDate < {TS '2014-01-01 23:59:59'}).
            if (filter.IndexOf("=") > 0)
            {
                string strDateLeft = keyValue[0].Trim();
                return "(" + strDateLeft + " >= {TS '" + strDate + " 00:00:00'}) AND (" + strDateLeft + " < {TS '" + strDate + " 23:59:59'})";
            }
            return filter;
        }
        /// <summary>
        /// 支持两个字段比较，用于时间段转换
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        private string FieldCompare(string filter, string[] keyValue)
        {
            // Returns the expression unchanged, so field-to-field comparisons keep their original
            // text.
            return filter;
        }

        /// <summary>
        /// DataTime转char
        /// </summary>
        /// <param name="dateFieldKey">数据表字段</param>
        /// <returns></returns>
        private string DateToChar(string dateFieldKey)
        {
            //取年月日，如果切割单据需要改为取年月日时分秒毫秒
            return "to_char(" + dateFieldKey + ",'yyyy-mm-dd')";
        }
        #endregion

    }
}
