// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillMultiView_L: a form view's name and language XML in one locale (T_META_OBJECTTYPEVIEW_L).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillMultiView_L : AbstractPreInsertData_L
    {
        public string PkId { get; set; }

        public string KernelXmlLang { get; set; }
    }
}
