/*
 * Attaches a plug-in creation step to three stages of a conversion and turns the policy's
 * configured plug-in entries into live plug-in objects. ConvertPlugInPolicy adds a
 * PlugInCreateAction unit during creating, before-draw and drawing, each after the base units.
 * When the unit runs, it walks the enabled entries in configured order. It compiles Python entries
 * from their script, and it builds the others from a class name through reflection. Every instance
 * gets the unit's Context, operation result and Option before the non-empty list is handed to
 * EventProxy.
 */
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Convertible
{
    public class ConvertPlugInPolicy : ConvertPolicy<ConvertPlugInPolicyElement>
    {
        public ConvertPlugInPolicy(ConvertPlugInPolicyElement configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Each of the three stage hooks appends its own PlugInCreateAction, so plug-in instances
        /// are built anew for every stage this policy takes part in.
        /// </summary>
        protected override void OnCreating(LogicalUnitCollection units)
        {
            base.OnCreating(units);
            units.Add(CreateLogicalUnit<PlugInCreateAction>());
        }

        protected override void OnBeforeDraw(LogicalUnitCollection units)
        {
            base.OnBeforeDraw(units);
            units.Add(CreateLogicalUnit<PlugInCreateAction>());
        }

        protected override void OnDrawing(LogicalUnitCollection units)
        {
            base.OnDrawing(units);
            units.Add(CreateLogicalUnit<PlugInCreateAction>());
        }
    }

    public sealed class PlugInCreateAction : ConvertLogicalUnit<ConvertPlugInPolicyElement>
    {
        #region Properties

        public override string Name
        {
            get
            {
                return "PlugInCreateAction";
            }
        }

        /// <summary>
        /// Do calls RegisterPlugIns on this without a null check, so it must be set whenever at
        /// least one plug-in gets created.
        /// </summary>
        [OutputProperty]
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        [OutputProperty]
        [InputProperty]
        public ConvertRuleElement Rule { get; set; }

        [OutputProperty]
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// Only read; it is passed as the third SetContext argument to every plug-in created here.
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }

        #endregion

        public override void Do()
        {
            var plugins = this.CreateConvertPlugIns();
            // An empty list is never registered, so the proxy is left untouched when nothing is
            // enabled or every class-based plug-in failed to load.
            if (plugins != null && plugins.Count > 0)
            {
                this.EventProxy.RegisterPlugIns(plugins);
            }
        }

        private List<IConvertPlugIn> CreateConvertPlugIns()
        {
            var allPlugs = new List<IConvertPlugIn>();
            if (base.Configuration != null && base.Configuration.Plugs != null)
            {
                foreach (var item in base.Configuration.Plugs)
                {
                    if (!item.IsEnabled)
                        continue;

                    // Python entries are added without a null check: CreatePythonPlugIn always
                    // returns a new object or throws, and its exceptions are not caught here.
                    if (item.PlugInType == EnumPlugInType.Py)
                    {
                        IConvertPlugIn pyplugin = this.CreatePythonPlugIn(item);
                        allPlugs.Add(pyplugin);
                    }
                    else
                    {
                        IConvertPlugIn plugin = this.CreateConvertPlugIn(item);
                        if (plugin != null)
                        {
                            allPlugs.Add(plugin);
                        }
                    }
                }
            }
            return allPlugs;
        }

        private IConvertPlugIn CreateConvertPlugIn(PlugIn plugin)
        {
            try
            {
                var type = TypesContainer.GetOrRegister(plugin.ClassName);
                // The cast throws if the resolved type does not derive from AbstractConvertPlugIn;
                // the catch below turns that into null, like any other failure.
                var instance = (AbstractConvertPlugIn)Activator.CreateInstance(type);
                // The lookup includes public and non-public instance methods, so SetContext is
                // found whatever its access level; if it is absent, the instance is returned
                // without context.
                var mi = typeof(AbstractConvertPlugIn).GetMethod("SetContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (mi != null)
                {
                    mi.Invoke(instance, new object[] { this.Context, base.ConvertOperationResult, this.Option });
                }

                return instance;
            }
            catch
            {
                // Any failure to resolve, construct or initialise the class yields null, and the
                // caller then silently leaves that entry out.
                return null;
            }
        }

        private IConvertPlugIn CreatePythonPlugIn(PlugIn plugin)
        {
            CompiledCode pluginCode = plugin.GenerateCompiledPython();
            CompiledCode baseCode = plugin.GetBaseCode();
            ScriptString pyscript = plugin.PyScript;
            var pyplugin = new PythonConvertPlugIn(pluginCode, baseCode, pyscript);
            pyplugin.SetContext(this.Context, base.ConvertOperationResult, this.Option);
            return pyplugin;
        }
    }
}
