// Stand-in for the result a management centre call hands its callback (the platform's name for it is not seen in the code).
namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class MCAsynResult<T>
    {
        public bool Successful { get; set; }

        public T ReturnValue { get; set; }

        public string Message { get; set; }
    }
}
