// Stand-in for the platform's Kingdee.BOS.ProductModel.LightApp: a light app of the mobile chat platform with its keys; SystemLightApps lists the apps the product registers (none in this stand-in).
using System.Collections.Generic;

namespace Kingdee.BOS.ProductModel
{
    public class LightApp
    {
        public static readonly List<LightApp> SystemLightApps = new List<LightApp>();

        public string AppId { get; set; }

        public string AppSecret { get; set; }

        public string AccountId { get; set; }

        public string AccountKey { get; set; }
    }
}
