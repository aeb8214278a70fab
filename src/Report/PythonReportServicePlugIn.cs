/*
 * Runs a report service whose plug-in methods are written in Python. The compiled base script and
 * report script are given at construction and are not run until a plug-in method first needs them;
 * then both run in one shared script scope that also exposes this object as "this". Each
 * InvokePluginMethod overload returns null for a method the script does not define, and otherwise
 * calls that Python function with the arguments it was given.
 */
using Kingdee.BOS.Contracts.Report;
using System.Dynamic;

using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Contracts;

using Microsoft.Scripting.Hosting;
using Newtonsoft.Json.Linq;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Util;

namespace Kingdee.BOS.App.Core.Report
{
    public class PythonReportServicePlugIn : SysReportBaseService
    {
        /// <summary>
        /// Set once the scope exists and both scripts have run in it; guards PythonInitialize from
        /// running them again.
        /// </summary>
        bool pythonInitialized = false;
        private CompiledCode pyCode = null;
        private CompiledCode basePyCode = null;
        private ScriptString scriptString = null;
        private ScriptScope scope = null;

        public PythonReportServicePlugIn(CompiledCode code, CompiledCode basecode, ScriptString script)
        {
            this.pyCode = code;
            this.basePyCode = basecode;
            this.scriptString = script;
        }

        /// <summary>
        /// Releases the references to the compiled code, script text and scope when the object is
        /// finalized.
        /// </summary>
        ~PythonReportServicePlugIn()
        {
            this.pyCode = null;
            this.basePyCode = null;
            this.scriptString = null;
            this.scope = null;
        }


        private void PythonInitialize()
        {
            if (!pythonInitialized)
            {
                this.scope = Kingdee.BOS.Core.Util.PythonUtil.GetScriptEngine().CreateScope();
                // Base code runs first, so definitions in the report script can use or replace
                // what the base script put into the scope.
                this.basePyCode.Execute(this.scope);
                this.pyCode.Execute(this.scope);

                //  给this赋值。
                this.scope.SetVariable("this", this);
                // Later calls reuse the same scope, so any module-level state the scripts create
                // persists across plug-in method calls.
                pythonInitialized = true;   // 只初始化一次。
            }
        }

        protected override object InvokePluginMethod(string name)
        {

            // Checked before initialization, so calling a method the script does not define
            // neither runs the scripts nor builds a scope.
            if (!scriptString.HasPyDefMethod(name))
            {
                return null;
            }

            PythonInitialize();

            return PythonUtil.InvokePy(scope, name);
        }

        protected override object InvokePluginMethod(string name, object args)
        {
            if (!scriptString.HasPyDefMethod(name))
            {
                return null;
            }

            PythonInitialize();

            return PythonUtil.InvokePy(scope, name, args);
        }

        protected override object InvokePluginMethod(string name, object args1, object args2)
        {
            if (!scriptString.HasPyDefMethod(name))
            {
                return null;
            }

            PythonInitialize();

            return PythonUtil.InvokePy(scope, name, args1, args2);
        }
    }
}
