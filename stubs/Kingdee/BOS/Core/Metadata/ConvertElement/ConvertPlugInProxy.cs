// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertPlugInProxy: hands each conversion event to the registered plug-ins in order.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public class ConvertPlugInProxy
    {
        private readonly List<IConvertPlugIn> _plugIns = new List<IConvertPlugIn>();

        public void RegisterPlugIns(IEnumerable<IConvertPlugIn> plugIns)
        {
            _plugIns.AddRange(plugIns);
        }

        public void FireOnInitVariable(InitVariableEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnInitVariable(e);
            }
        }

        public void FireOnQueryBuilderParemeter(QueryBuilderParemeterEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnQueryBuilderParemeter(e);
            }
        }

        public void FireOnInSelectedRow(InSelectedRowEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnInSelectedRow(e);
            }
        }

        public void FireOnBeforeGetSourceData(BeforeGetSourceDataEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnBeforeGetSourceData(e);
            }
        }

        public void FireOnGetSourceData(GetSourceDataEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnGetSourceData(e);
            }
        }

        public void FireOnGetDrawSourceData(GetDrawSourceDataEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnGetDrawSourceData(e);
            }
        }

        public void FireOnParseFilter(ParseFilterEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnParseFilter(e);
            }
        }

        public void FireOnParseFilterOptions(ParseFilterOptionsEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnParseFilterOptions(e);
            }
        }

        public void FireOnBeforeGroupBy(BeforeGroupByEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnBeforeGroupBy(e);
            }
        }

        public void FireOnCreateTarget(CreateTargetEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnCreateTarget(e);
            }
        }

        public void FireOnCreateDrawTarget(CreateDrawTargetEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnCreateDrawTarget(e);
            }
        }

        public void FireOnBeforeFieldMapping(BeforeFieldMappingEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnBeforeFieldMapping(e);
            }
        }

        public void FireOnFieldMapping(FieldMappingEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnFieldMapping(e);
            }
        }

        public void FireOnAfterFieldMapping(AfterFieldMappingEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnAfterFieldMapping(e);
            }
        }

        public void FireOnCreateLink(CreateLinkEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnCreateLink(e);
            }
        }

        public void FireOnAfterCreateLink(CreateLinkEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnAfterCreateLink(e);
            }
        }

        public void FireOnGetConvertBusinessService(ConvertBusinessServiceEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnGetConvertBusinessService(e);
            }
        }

        public void FireOnAfterConvertBusinessService(AfterConvertBusinessServiceEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.OnAfterConvertBusinessService(e);
            }
        }

        public void FireAfterConvert(AfterConvertEventArgs e)
        {
            foreach (IConvertPlugIn plugIn in _plugIns)
            {
                plugIn.AfterConvert(e);
            }
        }
    }
}
