// Stand-in for the platform's Kingdee.BOS.Core.Util.RegUserHelper: registered users as the licence lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.ProductModel;
using Newtonsoft.Json;

namespace Kingdee.BOS.Core.Util
{
    public static class RegUserHelper
    {
        // The registered users of a product instance as the licence lists them: a JSON array of users.
        public static IEnumerable<LoggedOnUserInfo> GetRegUsers(string members, string productInstanceId, string productId)
        {
            if (string.IsNullOrWhiteSpace(members))
            {
                return new List<LoggedOnUserInfo>();
            }
            return JsonConvert.DeserializeObject<List<LoggedOnUserInfo>>(members) ?? new List<LoggedOnUserInfo>();
        }

        public static IEnumerable<LoggedOnUserInfo> GetRegUsers(List<RegUserInfo> users, string productInstanceId, string productId)
        {
            return (users ?? new List<RegUserInfo>()).Select(u => new LoggedOnUserInfo
            {
                UserID = u.UserID,
                UserName = u.UserName,
                UserAccount = u.UserAccount,
                Phone = u.Phone,
                Email = u.Email,
                KDPassportId = u.KDPassportId,
                ApplicationGroup = u.ApplicationGroup
            }).ToList();
        }

        // The short name of an application group as the licence names it; no licence is installed, so the group stays as given.
        public static string GetK3CloudApplicationGroup(KDProduct product, string applicationGroup, string packageId)
        {
            return applicationGroup;
        }
    }
}
