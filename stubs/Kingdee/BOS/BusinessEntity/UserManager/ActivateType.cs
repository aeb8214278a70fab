// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.ActivateType: how a user account is activated (by mail, by mail or phone).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public static class ActivateType
    {
        public const int Emial = 1;

        public const int EmialOrPhone = 2;
    }
}
