// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.IBizTipsInfos: one business tip (a help text shown for a number), as the tips service keeps it.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BizTipsInfo
{
    public interface IBizTipsInfos
    {
        string Id { get; set; }

        string Number { get; set; }

        int ExtendType { get; set; }

        DateTime ModifyDate { get; set; }

        // A tip asked for that had no text yet.
        bool IsUnhit { get; set; }

        // Whether a save replaces a tip of the same number that is already there.
        bool IsForceUpdate { get; set; }

        // Writes the tip into a new object of the tips form.
        void FillIn(ref DynamicObject obj);
    }
}
