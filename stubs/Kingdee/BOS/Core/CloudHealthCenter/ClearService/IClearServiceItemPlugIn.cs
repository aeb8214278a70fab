// Stand-in for the platform's Kingdee.BOS.Core.CloudHealthCenter.ClearService.IClearServiceItemPlugIn: a plug-in that clears one kind of data.
namespace Kingdee.BOS.Core.CloudHealthCenter.ClearService
{
    public interface IClearServiceItemPlugIn
    {
        void SetClearItemInfo(ClearItemInfo clearItemInfo);

        void Run(ClearContext clearContext);
    }
}
