// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.HelpType: whose help content a help entry is (its name is stored in FHELPTYPE).
namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public enum HelpType
    {
        系统 = 0
    }
}
