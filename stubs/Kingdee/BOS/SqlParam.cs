// Stand-in for the platform's Kingdee.BOS.SqlParam: a named SQL parameter, bound by the stand-in DBUtils.
using System.Data;

namespace Kingdee.BOS
{
    public class SqlParam : Orm.Metadata.ISqlParam
    {
        public SqlParam(string name, KDDbType dbType, object value)
            : this(name, dbType, value, ParameterDirection.Input)
        {
        }

        public SqlParam(string name, KDDbType dbType, object value, ParameterDirection direction)
        {
            this.Name = name;
            this.KDDbType = dbType;
            this.Value = value;
            this.Direction = direction;
        }

        public SqlParam(string name, DbType dbType, object value)
            : this(name, dbType, value, ParameterDirection.Input)
        {
        }

        public SqlParam(string name, DbType dbType, object value, ParameterDirection direction)
            : this(name, FromDbType(dbType), value, direction)
        {
        }

        public string Name { get; set; }

        public KDDbType KDDbType { get; set; }

        public object Value { get; set; }

        public ParameterDirection Direction { get; set; }

        public App.Data.EncryptFieldInfo EncryptInfo { get; set; }

        public static SqlParam CreateEncyrptSqlParam(App.Data.EncryptFieldInfo encryptInfo, KDDbType dbType, object value)
        {
            return new SqlParam(encryptInfo.FieldName, dbType, value) { EncryptInfo = encryptInfo };
        }

        private static KDDbType FromDbType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString: return KDDbType.AnsiString;
                case DbType.AnsiStringFixedLength: return KDDbType.AnsiStringFixedLength;
                case DbType.StringFixedLength: return KDDbType.StringFixedLength;
                case DbType.Int16: return KDDbType.Int16;
                case DbType.Int32: return KDDbType.Int32;
                case DbType.Int64: return KDDbType.Int64;
                case DbType.Decimal: case DbType.Double: case DbType.Currency: case DbType.Single: return KDDbType.Decimal;
                case DbType.Boolean: return KDDbType.Boolean;
                case DbType.Byte: return KDDbType.Byte;
                case DbType.Binary: return KDDbType.Binary;
                case DbType.Date: return KDDbType.Date;
                case DbType.DateTime: case DbType.DateTime2: case DbType.Time: return KDDbType.DateTime;
                case DbType.Xml: return KDDbType.Xml;
                case DbType.Object: return KDDbType.Object;
                default: return KDDbType.String;
            }
        }
    }
}
