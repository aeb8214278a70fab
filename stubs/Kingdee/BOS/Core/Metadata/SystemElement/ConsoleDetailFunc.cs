// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.ConsoleDetailFunc: a function of the main console (T_META_CONSOLEDETAIL).
namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class ConsoleDetailFunc
    {
        public string SubFuncID { get; set; }

        public string Number { get; set; }

        public string DetailFuncID { get; set; }

        public LocaleValue Name { get; set; }

        public string ObjectTypeId { get; set; }

        public string PermissionItemId { get; set; }

        public int Seq { get; set; }

        public string Type { get; set; }

        public string Status { get; set; }
    }
}
