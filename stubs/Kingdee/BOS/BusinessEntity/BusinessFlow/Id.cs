// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Id: a bill row's identity (table name and entity id); CId joins them.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class Id : IDbIdentifier<Id>
    {
        public Id()
        {
        }

        public Id(string tbl, long eid)
        {
            this.Tbl = tbl;
            this.EId = eid;
        }

        [SimpleProperty]
        public string Tbl { get; set; }

        [SimpleProperty]
        public long EId { get; set; }

        public string CId
        {
            get { return this.Tbl + "," + this.EId; }
        }

        public bool Equals(Id obj)
        {
            return obj != null && this.CId == obj.CId;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Id);
        }

        public override int GetHashCode()
        {
            return this.CId.GetHashCode();
        }

        public Id Clone()
        {
            return new Id(this.Tbl, this.EId);
        }

        public override string ToString()
        {
            return this.CId;
        }
    }
}
