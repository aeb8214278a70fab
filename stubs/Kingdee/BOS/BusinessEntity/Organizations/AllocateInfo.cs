// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.AllocateInfo: one row of a base data's allocation table (which copy went to which organisation).
using System;
using System.Data;

namespace Kingdee.BOS.BusinessEntity.Organizations
{
    public class AllocateInfo
    {
        public string EntryId { get; set; }

        public long AllocatorId { get; set; }

        public string FormId { get; set; }

        public string TableName { get; set; }

        public string HeadSourceId { get; set; }

        public DateTime AllocateDate { get; set; }

        public string SourceId { get; set; }

        public long SourceOrgId { get; set; }

        public string DestId { get; set; }

        public long DestOrgId { get; set; }

        // An allocation row read with its FENTRYID, FSOURCEID, FDESTID, FSOURCEORGID and FDESTORGID.
        public static AllocateInfo Create(IDataReader reader)
        {
            return new AllocateInfo
            {
                EntryId = Convert.ToString(reader["FENTRYID"]),
                SourceId = Convert.ToString(reader["FSOURCEID"]),
                DestId = Convert.ToString(reader["FDESTID"]),
                SourceOrgId = Convert.ToInt64(reader["FSOURCEORGID"]),
                DestOrgId = Convert.ToInt64(reader["FDESTORGID"])
            };
        }

        // This row's key: "sourceId:destOrgId".
        public string GetFormatedSourceIdAndDestOrgId()
        {
            return string.Format("{0}:{1}", (this.SourceId ?? string.Empty).Trim(), this.DestOrgId);
        }

        // The key of an allocation row read with its FSOURCEID and FDESTORGID: "sourceId:destOrgId".
        public static string GetFormatedSourceIdAndDestOrgId(IDataReader reader)
        {
            return string.Format("{0}:{1}", Convert.ToString(reader["FSOURCEID"]).Trim(), Convert.ToString(reader["FDESTORGID"]));
        }
    }
}
