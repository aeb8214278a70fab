// Stand-in for the platform's Kingdee.BOS.LogoutTypeEnum: why a user was logged out (stored as a number).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS
{
    public static class LogoutTypeEnum
    {
        public const int LicExpire = 1;

        public const int RegUserChange = 2;

        public const int AdministratorBusinessMatters = 3;
    }
}
