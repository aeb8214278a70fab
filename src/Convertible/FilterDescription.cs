/*
 * Describes one filter applied while selecting source records for a conversion: a source label for
 * display, the filter expression itself, a readable description and the FilterModel that says how
 * it is applied. Records can be attached through DataEntities, which starts as an empty list.
 */
using Kingdee.BOS.Orm.DataEntity;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// 过滤描述
    /// </summary>
    public class FilterDescription
    {
        /// <summary>
        /// 描述过滤的来源
        /// 比如：“转换规则中的过滤条件、”受限于业务流程图“等
        /// </summary>
        public string FilterSource { get; set; }

        /// <summary>
        /// 过滤表达式，在前端界面上，不提供显示
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// 对单据过滤的描述
        /// </summary>
        public string FilterDesc { get; set; }

        /// <summary>
        /// 如何过滤
        /// </summary>
        public FilterModel FilterModel { get; set; }


        /// <summary>
        /// Initialized to an empty list by the constructors, so callers can add to it without a
        /// null check.
        /// </summary>
        public List<DynamicObject> DataEntities { get; set; }

        /// <summary>
        /// 是不是默认展开的过滤条件
        /// </summary>
        public bool IsDefualt { get; private set; }

        /// <summary>
        /// IsDefualt stays false with this constructor; only the five-argument overload sets it.
        /// </summary>
        public FilterDescription(string filterSource, string filter, string filterDesc, FilterModel filterModel)
        {
            this.DataEntities = new List<DynamicObject>();
            this.FilterSource = filterSource;
            this.Filter = filter;
            this.FilterDesc = filterDesc;
            this.FilterModel = filterModel;
        }

        /// <summary>
        /// Chains to the four-argument constructor first, so DataEntities and the other fields are
        /// set before IsDefualt.
        /// </summary>
        public FilterDescription(string filterSource, string filter, string filterDesc, FilterModel filterModel, bool isDefualt)
            : this(filterSource, filter, filterDesc, filterModel)
        {
            this.IsDefualt = isDefualt;
        }

    }
}
