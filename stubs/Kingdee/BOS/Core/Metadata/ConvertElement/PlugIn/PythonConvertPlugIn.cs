// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.PythonConvertPlugIn: a conversion plug-in written in Python: each event calls the script's function of its name, when the script defines one.
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Util;
using Microsoft.Scripting.Hosting;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn
{
    public class PythonConvertPlugIn : AbstractConvertPlugIn
    {
        private readonly CompiledCode _code;

        private readonly CompiledCode _baseCode;

        private readonly ScriptString _script;

        private ScriptScope _scope;

        public PythonConvertPlugIn(CompiledCode code, CompiledCode baseCode, ScriptString script)
        {
            this._code = code;
            this._baseCode = baseCode;
            this._script = script;
        }

        // The scope is made at the first call: the base code, then the plug-in's, with this set to the plug-in.
        private void Invoke(string name, object e)
        {
            if (this._script == null || !this._script.HasPyDefMethod(name))
            {
                return;
            }
            if (this._scope == null)
            {
                ScriptScope scope = PythonUtil.GetScriptEngine().CreateScope();
                this._baseCode.Execute(scope);
                this._code.Execute(scope);
                scope.SetVariable("this", this);
                this._scope = scope;
            }
            PythonUtil.InvokePy(this._scope, name, e);
        }

        public override void OnInitVariable(InitVariableEventArgs e)
        {
            this.Invoke("OnInitVariable", e);
        }

        public override void OnQueryBuilderParemeter(QueryBuilderParemeterEventArgs e)
        {
            this.Invoke("OnQueryBuilderParemeter", e);
        }

        public override void OnInSelectedRow(InSelectedRowEventArgs e)
        {
            this.Invoke("OnInSelectedRow", e);
        }

        public override void OnBeforeGetSourceData(BeforeGetSourceDataEventArgs e)
        {
            this.Invoke("OnBeforeGetSourceData", e);
        }

        public override void OnGetSourceData(GetSourceDataEventArgs e)
        {
            this.Invoke("OnGetSourceData", e);
        }

        public override void OnGetDrawSourceData(GetDrawSourceDataEventArgs e)
        {
            this.Invoke("OnGetDrawSourceData", e);
        }

        public override void OnParseFilter(ParseFilterEventArgs e)
        {
            this.Invoke("OnParseFilter", e);
        }

        public override void OnParseFilterOptions(ParseFilterOptionsEventArgs e)
        {
            this.Invoke("OnParseFilterOptions", e);
        }

        public override void OnBeforeGroupBy(BeforeGroupByEventArgs e)
        {
            this.Invoke("OnBeforeGroupBy", e);
        }

        public override void OnCreateTarget(CreateTargetEventArgs e)
        {
            this.Invoke("OnCreateTarget", e);
        }

        public override void OnCreateDrawTarget(CreateDrawTargetEventArgs e)
        {
            this.Invoke("OnCreateDrawTarget", e);
        }

        public override void OnBeforeFieldMapping(BeforeFieldMappingEventArgs e)
        {
            this.Invoke("OnBeforeFieldMapping", e);
        }

        public override void OnFieldMapping(FieldMappingEventArgs e)
        {
            this.Invoke("OnFieldMapping", e);
        }

        public override void OnAfterFieldMapping(AfterFieldMappingEventArgs e)
        {
            this.Invoke("OnAfterFieldMapping", e);
        }

        public override void OnCreateLink(CreateLinkEventArgs e)
        {
            this.Invoke("OnCreateLink", e);
        }

        public override void OnAfterCreateLink(CreateLinkEventArgs e)
        {
            this.Invoke("OnAfterCreateLink", e);
        }

        public override void OnGetConvertBusinessService(ConvertBusinessServiceEventArgs e)
        {
            this.Invoke("OnGetConvertBusinessService", e);
        }

        public override void OnAfterConvertBusinessService(AfterConvertBusinessServiceEventArgs e)
        {
            this.Invoke("OnAfterConvertBusinessService", e);
        }

        public override void AfterConvert(AfterConvertEventArgs e)
        {
            this.Invoke("AfterConvert", e);
        }
    }
}
