// Stand-in for the platform's Kingdee.BOS.Contracts.OAuth2.IOAuth2VerificationService, a service contract of this library.
namespace Kingdee.BOS.Contracts.OAuth2
{
    public interface IOAuth2VerificationService
    {
    }
}
