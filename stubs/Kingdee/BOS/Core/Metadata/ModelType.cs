// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ModelType: the model type numbers of forms (bill 100, base data 400).
namespace Kingdee.BOS.Core.Metadata
{
    public static class ModelType
    {
        public const int ModelType_Bill = 100;

        public const int ModelType_BasicData = 400;

        // A developer (WN) report form; the number is this stand-in's own.
        public const int WN_Report = 1200;
    }
}
