// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.ESignatureUpdateResult: the outcome of saving a signature image.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class ESignatureUpdateResult
    {
        public bool Success { get; set; }

        public string ImagePath { get; set; }
    }
}
