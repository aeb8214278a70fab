// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.CommonFilterConst: the keys of the controls of a filter form.
namespace Kingdee.BOS.Core.CommonFilter
{
    public static class CommonFilterConst
    {
        public const string ControlKey_FilterGrid = "FFilterGrid";

        public const string ControlKey_BatchFilterGrid = "FBatchFilterGrid";

        public const string ControlKey_FieldShowHide = "FFieldShowHide";

        public const string ControlKey_SummarySet = "FSummarySet";
    }
}
