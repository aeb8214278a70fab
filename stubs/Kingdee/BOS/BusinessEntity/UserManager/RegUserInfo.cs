// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.RegUserInfo: a registered user of the product.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class RegUserInfo
    {
        public long UserID { get; set; }

        public string UserName { get; set; }

        public string UserAccount { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string KDPassportId { get; set; }

        public string UserPassportId { get; set; }

        public string ApplicationGroup { get; set; }

        public string ForbidStatus { get; set; }

        public string Sex { get; set; }

        public string UserType { get; set; }

        public RegUserInfo Clone()
        {
            return (RegUserInfo)this.MemberwiseClone();
        }

        // The user as the cloud's member list takes it.
        public RegMemberInfo ConvertRegMemberInfo()
        {
            return new RegMemberInfo
            {
                mid = this.UserID.ToString(),
                name = this.UserName,
                erp_account = this.UserAccount,
                phone = this.Phone,
                email = this.Email,
                prod_group = this.ApplicationGroup
            };
        }
    }
}
