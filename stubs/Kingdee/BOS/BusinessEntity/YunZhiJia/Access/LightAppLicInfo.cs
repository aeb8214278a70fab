// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.Access.LightAppLicInfo: the licence state of light apps.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia.Access
{
    public class LightAppLicInfo<T>
    {
        public string content { get; set; }

        public string signData { get; set; }

        public T data { get; set; }
    }
}
