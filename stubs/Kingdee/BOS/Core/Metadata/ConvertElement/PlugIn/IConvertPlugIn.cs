// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.IConvertPlugIn: a conversion plug-in; the proxy hands it each conversion event.
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn
{
    public interface IConvertPlugIn
    {
        void OnInitVariable(InitVariableEventArgs e);

        void OnQueryBuilderParemeter(QueryBuilderParemeterEventArgs e);

        void OnInSelectedRow(InSelectedRowEventArgs e);

        void OnBeforeGetSourceData(BeforeGetSourceDataEventArgs e);

        void OnGetSourceData(GetSourceDataEventArgs e);

        void OnGetDrawSourceData(GetDrawSourceDataEventArgs e);

        void OnParseFilter(ParseFilterEventArgs e);

        void OnParseFilterOptions(ParseFilterOptionsEventArgs e);

        void OnBeforeGroupBy(BeforeGroupByEventArgs e);

        void OnCreateTarget(CreateTargetEventArgs e);

        void OnCreateDrawTarget(CreateDrawTargetEventArgs e);

        void OnBeforeFieldMapping(BeforeFieldMappingEventArgs e);

        void OnFieldMapping(FieldMappingEventArgs e);

        void OnAfterFieldMapping(AfterFieldMappingEventArgs e);

        void OnCreateLink(CreateLinkEventArgs e);

        void OnAfterCreateLink(CreateLinkEventArgs e);

        void OnGetConvertBusinessService(ConvertBusinessServiceEventArgs e);

        void OnAfterConvertBusinessService(AfterConvertBusinessServiceEventArgs e);

        void AfterConvert(AfterConvertEventArgs e);
    }
}
