// Stand-in for the platform's Kingdee.BOS.Computing.ComputePriority.
namespace Kingdee.BOS.Computing
{
    public enum ComputePriority
    {
        Normal = 0
    }
}
