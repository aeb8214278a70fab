// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.RegUserErrorCode: the error codes of registering users.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public static class RegUserErrorCode
    {
        public const int NoError = 0;

        public const int LicRegUsersNull = 1;

        public const int ImportRegUserError = 2;

        public const int PostRegUserError = 3;

        public const int PostRegUserRequestError = 4;

        public const int PostRegUserResultDeserializationError = 5;
    }
}
