// Stand-in for the platform's Kingdee.BOS.Core.Base.Object.BaseDataRefItem: a table column of a form that refers to a base data form.
namespace Kingdee.BOS.Core.Base.Object
{
    public class BaseDataRefItem
    {
        // The referring form, its development type (2 an extension) and inherit path.
        public string FOBJECTTYPEID { get; set; }

        public int FDEVTYPE { get; set; }

        public string FINHERITPATH { get; set; }

        public string FTABLENAME { get; set; }

        public string FFIELDNAME { get; set; }

        // The base data form referred to.
        public string FBASEOBJECTID { get; set; }

        public string FOBJECTTYPENAME { get; set; }
    }
}
