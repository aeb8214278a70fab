// Stand-in for the platform's Kingdee.BOS.MathUtil: decimal rounding by RoundMode.
using System;

namespace Kingdee.BOS
{
    public static class MathUtil
    {
        public static decimal Round(decimal value, int scale, RoundMode mode)
        {
            if (scale < 0)
            {
                scale = 0;
            }
            decimal factor = 1m;
            for (int i = 0; i < scale; i++)
            {
                factor *= 10m;
            }
            switch (mode)
            {
                case RoundMode.向上:
                    return Math.Ceiling(value * factor) / factor;
                case RoundMode.向下:
                    return Math.Floor(value * factor) / factor;
                case RoundMode.Truncate:
                    return Math.Truncate(value * factor) / factor;
                case RoundMode.四舍六入五单双:
                    return Math.Round(value, scale, MidpointRounding.ToEven);
                default:
                    return Math.Round(value, scale, MidpointRounding.AwayFromZero);
            }
        }
    }
}
