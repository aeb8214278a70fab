// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnForm: the form element of an alert object (its data source and plug-ins).
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnForm : Form
    {
        public WarnForm()
        {
            this.WarnAppPlugins = new List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn>();
            this.WarnMsgPlugins = new List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn>();
            this.WarnSolutionEditPlugins = new List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn>();
        }

        public string DataSourceId { get; set; }

        public string ConditionForm { get; set; }

        public List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn> WarnAppPlugins { get; set; }

        public List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn> WarnMsgPlugins { get; set; }

        public List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn> WarnSolutionEditPlugins { get; set; }
    }
}
