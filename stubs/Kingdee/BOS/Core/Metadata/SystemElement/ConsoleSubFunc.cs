// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.ConsoleSubFunc: a group of console functions (T_META_CONSOLESUBFUNC).
namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class ConsoleSubFunc
    {
        public string SubFuncID { get; set; }

        public string SubSystemID { get; set; }

        public string Number { get; set; }

        public int Seq { get; set; }

        public LocaleValue Name { get; set; }
    }
}
