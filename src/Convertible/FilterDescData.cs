namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// One line of the filter analysis a test conversion reports: a filter step and the rows left
    /// after it.
    /// </summary>
    public class FilterDescData
    {
        public long Row { get; set; }

        public string RowsMsg { get; set; }

        public string Filter { get; set; }

        public string FilterDesc { get; set; }

        public string FilterSource { get; set; }
    }
}
