// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.AbstractConvertPlugIn: the base of conversion plug-ins; every event does nothing unless overridden.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn
{
    public abstract class AbstractConvertPlugIn : IConvertPlugIn
    {
        public Context Context { get; private set; }

        public ConvertOperationResult OperationResult { get; private set; }

        public OperateOption Option { get; private set; }

        public void SetContext(Context context, ConvertOperationResult operationResult, OperateOption option)
        {
            this.Context = context;
            this.OperationResult = operationResult;
            this.Option = option;
        }

        public virtual void OnInitVariable(InitVariableEventArgs e)
        {
        }

        public virtual void OnQueryBuilderParemeter(QueryBuilderParemeterEventArgs e)
        {
        }

        public virtual void OnInSelectedRow(InSelectedRowEventArgs e)
        {
        }

        public virtual void OnBeforeGetSourceData(BeforeGetSourceDataEventArgs e)
        {
        }

        public virtual void OnGetSourceData(GetSourceDataEventArgs e)
        {
        }

        public virtual void OnGetDrawSourceData(GetDrawSourceDataEventArgs e)
        {
        }

        public virtual void OnParseFilter(ParseFilterEventArgs e)
        {
        }

        public virtual void OnParseFilterOptions(ParseFilterOptionsEventArgs e)
        {
        }

        public virtual void OnBeforeGroupBy(BeforeGroupByEventArgs e)
        {
        }

        public virtual void OnCreateTarget(CreateTargetEventArgs e)
        {
        }

        public virtual void OnCreateDrawTarget(CreateDrawTargetEventArgs e)
        {
        }

        public virtual void OnBeforeFieldMapping(BeforeFieldMappingEventArgs e)
        {
        }

        public virtual void OnFieldMapping(FieldMappingEventArgs e)
        {
        }

        public virtual void OnAfterFieldMapping(AfterFieldMappingEventArgs e)
        {
        }

        public virtual void OnCreateLink(CreateLinkEventArgs e)
        {
        }

        public virtual void OnAfterCreateLink(CreateLinkEventArgs e)
        {
        }

        public virtual void OnGetConvertBusinessService(ConvertBusinessServiceEventArgs e)
        {
        }

        public virtual void OnAfterConvertBusinessService(AfterConvertBusinessServiceEventArgs e)
        {
        }

        public virtual void AfterConvert(AfterConvertEventArgs e)
        {
        }
    }
}
