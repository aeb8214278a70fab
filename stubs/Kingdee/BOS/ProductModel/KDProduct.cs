// Stand-in for the platform's Kingdee.BOS.ProductModel.KDProduct: the licensed product as the licence component
// reads it. No licence is installed here: no instance id, no licensed users, not official, not public cloud.
using System.Collections.Generic;

namespace Kingdee.BOS.ProductModel
{
    public class KDProduct
    {
        // The kind of licence; None while no licence is granted.
        public Kingdee.BOS.VerificationHelper.ProductLicType ProductType { get; set; }

        public string K3CloudProductInstanceID { get; set; }

        public bool IsPublicCloud { get; set; }

        public bool IsRegisterUserControlPolicyV2 { get; set; }

        public bool IsSubscriptionRegControlPolicy { get; set; }

        public bool IsLoadKDCloudLic { get; set; }

        public KDProductBOS BOS { get; } = new KDProductBOS();

        public ReadOnlyCollection<LoggedOnUserInfo> RegUsers { get; } = new ReadOnlyCollection<LoggedOnUserInfo>(new List<LoggedOnUserInfo>());

        // The licensed packages: package id to product instance id.
        public Dictionary<string, string> ProductLicIds { get; } = new Dictionary<string, string>();

        public string GetProductInstanceID(string userName)
        {
            return this.K3CloudProductInstanceID;
        }

        // No licence is installed, so no user is licensed for any application group.
        public VerifyResult Verify(string userName, string applicationGroup)
        {
            return new VerifyResult { Sucessful = false, Message = "no licence" };
        }
    }

    // The answer of a licence check.
    public class VerifyResult
    {
        public bool Sucessful { get; set; }

        public string Message { get; set; }
    }

    // The platform part of the licence.
    public class KDProductBOS
    {
        public bool IsOfficialLic { get; set; }

        public bool IsDemoVersion { get; set; }
    }
}
