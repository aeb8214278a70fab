// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertDataInXML.PreDataInXMLCollection: the records of a pre-insert XML script, by table.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertDataInXML
{
    public class PreDataInXMLCollection
    {
        public List<SystemParameterPreDataInXML> BAS_SYSPARAMETER { get; set; } = new List<SystemParameterPreDataInXML>();
    }
}
