/*
 * Chooses a warn message builder by mode number: 1 gives the plain builder, 2 the permission
 * builder, and 3 ObsoleteWarnMessagePermissionBuilderV2. Any other value throws
 * NotImplementedException.
 */
using System;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// replace withe <see cref="Builder.WarnMessageBuilderFactory"/>
    /// </summary>
    [Obsolete("replace withe Kingdee.BOS.App.Core.Warn.Builder.WarnMessageBuilderFactory")]
    internal class ObsoleteWarnMessageBuilderFactory
    {
        public static ObsoleteWarnMessageBuilder Create(int modle, ParsingContext parsingContext)
        {
            switch (modle)
            {
                case 1:
                    return new ObsoleteWarnMessageBuilder(parsingContext);
                case 2:
                    return new ObsoleteWarnMessagePermissionBuilder(parsingContext);
                case 3:
                    return new ObsoleteWarnMessagePermissionBuilderV2(parsingContext);
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
