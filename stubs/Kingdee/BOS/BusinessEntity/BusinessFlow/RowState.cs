// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.RowState: the save state of a link row (a Row's RowStatus); 4 marks the rows of a draft bill as deleted.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public static class RowState
    {
        public const int Insert = 1;

        public const int Update = 2;

        public const int Delete = 4;
    }
}
