
/*
 * Chooses the IWarnParser implementation, returning a new instance on each call. The parameterless
 * Create, and any type other than Batch, give a WarnParser, while WarnParserType.Batch gives a
 * WarnParserBatch.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnParserFactory
    {
        public IWarnParser Create()
        {
            return new WarnParser();
        }

        public IWarnParser Create(WarnParserType warnParserType)
        {
            switch (warnParserType)
            {
                case WarnParserType.Normal:
                    return new WarnParser();
                case WarnParserType.Batch:
                    return new WarnParserBatch();
                default:
                    return new WarnParser();
            }
        }
    }
}
