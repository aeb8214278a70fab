// Stand-in for the platform's Kingdee.BOS.Core.Metadata.LookUpType: the kinds of look-up of a look-up field (ILookUpField.LookUpType) that read no records; the numbers are this stand-in's own.
namespace Kingdee.BOS.Core.Metadata
{
    public static class LookUpType
    {
        public const int EvalContextDTS = 9001;

        public const int AnalysisDesign = 9002;

        // Look-ups that read the records of a table, or of a view.
        public const int TableLookUp = 9003;

        public const int ViewLookUp = 9004;
    }
}
