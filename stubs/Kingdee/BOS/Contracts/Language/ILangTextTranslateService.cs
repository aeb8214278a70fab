// Stand-in for the platform's Kingdee.BOS.Contracts.Language.ILangTextTranslateService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Language
{
    public interface ILangTextTranslateService
    {
    }
}
