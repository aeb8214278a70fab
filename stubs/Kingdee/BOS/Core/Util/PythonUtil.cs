// Stand-in for the platform's Kingdee.BOS.Core.Util.PythonUtil: the one IronPython engine that runs Python plug-ins and formulas, and the calls into a script's functions.
using System;
using System.Collections.Concurrent;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Kingdee.BOS.Core.Util
{
    public static class PythonUtil
    {
        private static readonly Lazy<ScriptEngine> Engine = new Lazy<ScriptEngine>(() => Python.CreateEngine());

        private static readonly ConcurrentDictionary<string, CompiledCode> Codes = new ConcurrentDictionary<string, CompiledCode>();

        public static ScriptEngine GetScriptEngine()
        {
            return Engine.Value;
        }

        // Compiled once a text.
        public static CompiledCode Compile(string script, SourceCodeKind kind = SourceCodeKind.Statements)
        {
            script = script ?? string.Empty;
            return Codes.GetOrAdd((int)kind + ":" + script, k => Engine.Value.CreateScriptSourceFromString(script, kind).Compile());
        }

        // Calls the script's function of that name; null when the scope holds none.
        public static object InvokePy(ScriptScope scope, string name, params object[] args)
        {
            object function;
            if (scope == null || !scope.TryGetVariable(name, out function))
            {
                return null;
            }
            return scope.Engine.Operations.Invoke(function, args);
        }
    }
}
