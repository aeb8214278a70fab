// Stand-in for the platform's Kingdee.BOS.Core.Metadata.CreateIntegratedParam: what an integrated bill is copied from and which fields it takes.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public class CreateIntegratedParam
    {
        public Context Context { get; set; }

        public string SourceFormId { get; set; }

        public string TagFormId { get; set; }

        public List<string> FieldKeys { get; set; } = new List<string>();
    }
}
