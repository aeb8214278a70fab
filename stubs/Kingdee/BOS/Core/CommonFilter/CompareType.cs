// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.CompareType: a comparison a filter row can make (its SQL operator, and a value pattern such as %{0}% for LIKE).
namespace Kingdee.BOS.Core.CommonFilter
{
    public class CompareType
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Seq { get; set; }

        public int GroupID { get; set; }

        public int DataFieldIndex { get; set; }

        public int DataSourceType { get; set; }

        public int InputCtlType { get; set; }

        public bool NeedInput { get; set; }

        public string Operate { get; set; }

        public string Value { get; set; }

        public string ClassName { get; set; }
    }
}
