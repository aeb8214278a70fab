// Stand-in for the platform's Kingdee.BOS.Resource.SubSystemType: the sub-system a text resource belongs to.
namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS, BASE, FORM, BD, WEB, Common, CORE, FRM, ANALYSIS, SYS, FORMDESIGN, BOSMODELING, FRAMEWORK, STL,
        BOSBASE, DYNAMICFORM, SCP, CONVERT, Base, MEMBEROP, PMAR, PLATCOMPONENT, GL, BOTP, AppCore, SM, PUB, MD,
        ENT, SYM, STAND, BILL, BAS, WarnService, SYSMGR, SL, MOB, BOSSERVICE, ADMIN, K3CLOUD, W1
    }
}
