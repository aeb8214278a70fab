// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.AbstractPreInsertData_L: base of the localized pre-insert records (a name in one locale).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public abstract class AbstractPreInsertData_L : AbstractPreInsertData
    {
        public int LocaleId { get; set; }

        public string Name { get; set; }
    }
}
