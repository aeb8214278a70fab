// Stand-in for the platform's Kingdee.BOS.Apm.DataChange.DataOperateType: the kind of a logged data change.
namespace Kingdee.BOS.Apm.DataChange
{
    public enum DataOperateType
    {
        Add = 0,
        Modify = 1
    }
}
