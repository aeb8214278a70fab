// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FluidFormArgs: which form's layouts are listed, in which locale, numbered from where.
namespace Kingdee.BOS.Core.Metadata
{
    public class FluidFormArgs
    {
        public string TargetFormId { get; set; }

        // 0 for the user's locale.
        public int LocaleId { get; set; }

        public int SeqStart { get; set; }
    }
}
