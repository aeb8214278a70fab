// Stand-in for the web layer's Kingdee.BOS.Web.List.ListRowCountWebService (assembly Kingdee.BOS.Web, resolved here by the host): the web
// client's list engine is not here; this counts the rows of the list's form that its filter scheme keeps, through the platform's query service.
using System;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.ListFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;

namespace Kingdee.BOS.Web.List
{
    public class ListRowCountWebService
    {
        private ListOpenParameter _parameter;

        private int _rowCount;

        public void Initialize(ListOpenParameter parameter, IResourceServiceProvider provider)
        {
            this._parameter = parameter;
        }

        // The form's records that the rows of the scheme's filter rule (on the form's fields, by key) and the list's own filter keep; a scheme
        // not found keeps all.
        public void LoadData()
        {
            Context ctx = this._parameter.Context;
            BusinessInfo info = this._parameter.FormMetaData.BusinessInfo;
            string schemeId = (string)this._parameter.GetCustomParameter("filterschemeid");
            ICommonFilterService filterService = ServiceFactory.GetService<ICommonFilterService>(ctx);
            SchemeEntity scheme = string.IsNullOrEmpty(schemeId) ? null : filterService.GetSchemeData(ctx, schemeId);
            FilterObject filter = new FilterObject { FilterMetaData = filterService.GetFilterMetaData(ctx, string.Empty) };
            info.GetFieldList().ForEach(f => filter.AddField(new FilterField { Key = f.Key, FieldName = f.Key, EntityKey = f.EntityKey }));
            filter.Setting = scheme == null ? null : scheme.FilterSetting;
            ListRegularFilterParameter regular = this._parameter.GetCustomParameter("listfilterparameter") as ListRegularFilterParameter;
            string[] filters = new[] { filter.GetFilterSQLString(ctx, DateTime.Now), regular == null ? null : regular.Filter }.Where(f => !string.IsNullOrWhiteSpace(f)).ToArray();
            QueryBuilderParemeter para = new QueryBuilderParemeter { FormId = info.GetForm().Id, BusinessInfo = info };
            para.SelectItems.Add(new SelectorItemInfo(info.GetForm().PkFieldName));
            para.FilterClauseWihtKey = string.Join(" AND ", filters.Select(f => "(" + f + ")"));
            this._rowCount = ServiceFactory.GetService<IQueryService>(ctx).GetDynamicObjectCollection(ctx, para).Count;
        }

        public int GetRowCount()
        {
            return this._rowCount;
        }
    }
}
