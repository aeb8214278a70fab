/*
 * Tags write-back message items with explicit values that are not contiguous and have gaps of
 * varying size. Code that stores or compares these numbers depends on the exact values. New
 * members must therefore take unused numbers, and existing members must not be renumbered.
 */
namespace Kingdee.BOS.App.Core.BusinessFlow
{
    internal enum WBMsgType
    {
        wBoperation = 3,
        wBTime = 6,
        tBillNo = 9,
        ruleName = 12,
        ruleId = 13,
        sFieldName = 15,
        sFormId = 16,
        tFormId = 17,
        statusNormal = 18,
        isWBHeader = 21,
        sTableNameAndId = 24,
        tTableNameAndId = 27,
        sTrueTableNameAndId = 30,
        conditionValue = 33,
        expValue = 36,
        canWriteBack = 39,
        lastCanWriteBack = 42,
        actualValue = 45,
        historyValue = 48,
        sFieldBeforeValue = 51,
        sFieldAfterValue = 54,
        afterCommitAmountValue = 57,
        closeControl = 58,
        closeRow = 60,
        closeBill = 62,
        excessCheckControl = 64,
        excessCheckLogic = 66,
        unitTransControl = 68,
        unitTransLogic = 70,
    }
}
