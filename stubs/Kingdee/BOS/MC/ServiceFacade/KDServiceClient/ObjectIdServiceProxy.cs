// Stand-in for the platform's Kingdee.BOS.MC.ServiceFacade.KDServiceClient.ObjectIdServiceProxy: the client of the management site's id service; ids are made here, unique by construction (a GUID each).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class ObjectIdServiceProxy
    {
        public string HostURL { get; set; }

        public IEnumerable<string> GenerateNewId(int count)
        {
            List<string> ids = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                ids.Add(Guid.NewGuid().ToString("N"));
            }
            return ids;
        }
    }
}
