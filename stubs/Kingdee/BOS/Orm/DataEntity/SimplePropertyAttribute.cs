// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.SimplePropertyAttribute: marks a plain-valued property and its column.
using System;
using System.Data;

namespace Kingdee.BOS.Orm.DataEntity
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SimplePropertyAttribute : Attribute
    {
        public SimplePropertyAttribute()
        {
        }

        public SimplePropertyAttribute(bool isPrimaryKey)
        {
            this.IsPrimaryKey = isPrimaryKey;
        }

        public bool IsPrimaryKey { get; set; }

        public bool PrimaryKey
        {
            get { return this.IsPrimaryKey; }
            set { this.IsPrimaryKey = value; }
        }

        public string Alias { get; set; }

        public DbType DbType { get; set; }

        public int Size { get; set; }

        public bool Encrypt { get; set; }

        public string TableGroup { get; set; }

        public string CvpProviderId { get; set; }
    }
}
