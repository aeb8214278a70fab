/*
 * Names add, delete and rubbish-clearing actions, with explicit values 0, 1 and 2.
 */
namespace Kingdee.BOS.App.Core
{
    enum DealType
    {
        Add = 0,
        Delete = 1,
        ClearRubbish = 2,
    }
}
