/*
 * Holds the element-type codes skipped on export, and the larger set skipped on import, which adds
 * two more codes.
 */
namespace Kingdee.BOS.App.Core.InputOutput
{
    class InputOutputConst
    {
        public static int[] NotExportElementType = new int[] {
            39,
            1011,
            25
        };

        public static int[] NotImportElementType = new int[] {
            40,
            39,
            1011,
            14,
            25
        };
    }
}
