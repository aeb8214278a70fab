/*
 * Extends QueryService so that convert plug-ins can change the source-data query before it runs.
 * ChangeQuerySql packs the context, business info, query object, parameters and optional filter
 * text into BeforeGetSourceDataEventArgs, fires OnBeforeGetSourceData, and copies the filter text
 * the plug-ins leave back into the shared FilterDescription.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.SqlBuilder;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Query
{
    public class ConvertQueryService : QueryService
    {
        private ConvertPlugInProxy _eventProxy;
        private BusinessInfo _businessInfo;
        /// <summary>
        /// Optional; set only by the second constructor, and null means plug-ins see an empty
        /// filter.
        /// </summary>
        private Convertible.FilterDescription filterDescription;

        public ConvertQueryService(ConvertPlugInProxy eventProxy, BusinessInfo businessInfo)
        {
            _eventProxy = eventProxy;
            _businessInfo = businessInfo;
        }
        public ConvertQueryService(ConvertPlugInProxy eventProxy, BusinessInfo businessInfo, Convertible.FilterDescription filterAllRows) : this(eventProxy, businessInfo)
        {
            this.filterDescription = filterAllRows;
        }


        protected override void ChangeQuerySql(Context ctx, QueryObject queryObject, List<SqlParam> paramList)
        {
            BeforeGetSourceDataEventArgs e = new BeforeGetSourceDataEventArgs(ctx, this._businessInfo, queryObject, paramList);
            // Plug-ins always get a string: with no filter description they see "".
            e.filterDescriptionFilter = filterDescription == null ? "" : filterDescription.Filter;
            this._eventProxy.FireOnBeforeGetSourceData(e);
            queryObject = e.QueryObject;
            paramList = e.ParamList;
            // The filter text is written back only when a description was supplied; the caller
            // holds the same object and so sees the plug-ins' change.
            if (filterDescription != null)
                filterDescription.Filter = e.filterDescriptionFilter;
        }

 
    }
}
