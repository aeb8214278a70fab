// Stand-in for the platform's Kingdee.BOS.Core.Language.PlugIn.ILangTextTransServicePlugIn: a plug-in of the text translation save.
using Kingdee.BOS.Core.Language.PlugIn.Args;

namespace Kingdee.BOS.Core.Language.PlugIn
{
    public interface ILangTextTransServicePlugIn
    {
        void BeforeTrans(BeforeTransEventArgs e);

        void AfterTrans(AfterTransEventArgs e);
    }
}
