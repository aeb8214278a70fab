// Stand-in for the platform's Kingdee.BOS.Core.InputOutput.BuildType: how imported rows become objects (added one by one, or converted).
namespace Kingdee.BOS.Core.InputOutput
{
    public enum BuildType
    {
        AddOne = 0,
        Convert = 1
    }
}
