// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ObjectTypeDomain: the model types of metadata objects (T_META_OBJECTTYPE.FMODELTYPEID); 600 holds note print templates, the dev report number is this stand-in's own.
namespace Kingdee.BOS.Core.Metadata
{
    public enum ObjectTypeDomain
    {
        Bill = 100,
        BaseData = 400,
        NotePrint = 600,
        DevReport = 1600
    }
}
