// Stand-in for the platform's Kingdee.BOS.RoundMode: how a decimal is rounded to its scale (the field setting's values 1-4; the English names are the same modes).
namespace Kingdee.BOS
{
    public enum RoundMode
    {
        四舍五入 = 1,
        向上 = 2,
        向下 = 3,
        四舍六入五单双 = 4,
        Round = 1,
        Ceiling = 2,
        Floor = 3,
        Truncate = 5
    }
}
