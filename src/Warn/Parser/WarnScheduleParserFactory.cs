/*
 * Chooses which warn schedule parser to build. The first overload reads app setting "_warnParser":
 * exactly "OLD" gives a WarnParser bound to the schedule with the given execute type, and any
 * other value gives WarnParserV2. The second overload takes that choice as an argument and, when
 * it is not "OLD", picks V2 only if "_warnparserVer" is exactly "v2", otherwise V3.
 */
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 预警解析器生成工厂类
    /// </summary>
    public class WarnScheduleParserFactory
    {
        /// <summary>
        /// 定时任务时，根据系统控制参数生成对应的预警解析器
        /// </summary>
        /// <param name="context"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public static IWarnScheduleParser Create(Context context,WarnSchedule schedule, WarnEnums.ExecuteType exeCuteType)
        {
            var warParserKey = KDConfiguration.Current.GetAppSettingItemValue("_warnParser");
            // Ordinal, case-sensitive comparison, so "old" or a missing setting falls through to
            // V2.
            if (warParserKey=="OLD")
            {
                return new WarnParser(context, schedule) { ExecuteType = exeCuteType};
            }
            else
            {
                // The newer parsers are built from the context alone; the schedule and execute
                // type are not passed to them.
                return new WarnParserV2(context);
            }
        }

        public static IWarnScheduleParser Create(Context context, WarnSchedule schedule, WarnEnums.ExecuteType exeCuteType,string parserType)
        {
            if (parserType=="OLD")
            {
                return new WarnParser(context, schedule) { ExecuteType = exeCuteType };
            }
            else
            {
                var parserVer = KDConfiguration.Current.GetAppSettingItemValue("_warnparserVer");
                if (parserVer == "v2")
                {
                    return new WarnParserV2(context);
                }
                else
                {
                    return new WarnParserV3(context);
                }
            }
        }
    }
}
