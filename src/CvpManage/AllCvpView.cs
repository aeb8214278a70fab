/*
 * Groups three Cvp-related collections in one serializable object, and the constructor gives each
 * an empty instance so a new view exposes no null collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cvp;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.App.Core.CvpManage
{
    [Serializable]
    public class AllCvpView
    {
        public AllCvpView()
        {
            CvpInfos = new List<CvpInfo>();
            CvpFieldInfos = new List<CvpFieldInfo>();
            // CvpTables is a ConcurrentDictionary, so entries can be added from several threads
            // without outside locking.
            CvpTables = new ConcurrentDictionary<string, string>();
        }

        public List<CvpInfo> CvpInfos { get; set; }

        public List<CvpFieldInfo> CvpFieldInfos { get; set; }

        public ConcurrentDictionary<string, string> CvpTables { get; set; }
    }
}
