// Stand-in for the platform's Kingdee.BOS.Core.List.ListSelectedRowCollection: the rows a user picked in a list.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.List
{
    [Serializable]
    public class ListSelectedRowCollection : List<ListSelectedRow>
    {
    }
}
