// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.DetectionItemEnum: the checks (and repairs) the environment detector knows.
namespace Kingdee.BOS.App.EnvironmentDetect
{
    public enum DetectionItemEnum
    {
        RebuildIndex = 0,
        UpdateStatistics = 1
    }
}
