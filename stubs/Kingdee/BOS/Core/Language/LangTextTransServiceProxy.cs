// Stand-in for the platform's Kingdee.BOS.Core.Language.LangTextTransServiceProxy: hands the events of the text translation save to its plug-ins in turn.
using System.Collections.Generic;
using Kingdee.BOS.Core.Language.PlugIn;
using Kingdee.BOS.Core.Language.PlugIn.Args;

namespace Kingdee.BOS.Core.Language
{
    public class LangTextTransServiceProxy
    {
        private readonly List<ILangTextTransServicePlugIn> plugIns = new List<ILangTextTransServicePlugIn>();

        public bool NeedFireAction
        {
            get { return this.plugIns.Count > 0; }
        }

        public void RegisterPlugIn(ILangTextTransServicePlugIn plugIn)
        {
            this.plugIns.Add(plugIn);
        }

        // Stops at the first plug-in that cancels.
        public void FireBeforeTrans(BeforeTransEventArgs e)
        {
            foreach (ILangTextTransServicePlugIn plugIn in this.plugIns)
            {
                plugIn.BeforeTrans(e);
                if (e.Cancel)
                {
                    return;
                }
            }
        }

        public void FireAfterTrans(AfterTransEventArgs e)
        {
            foreach (ILangTextTransServicePlugIn plugIn in this.plugIns)
            {
                plugIn.AfterTrans(e);
            }
        }
    }
}
