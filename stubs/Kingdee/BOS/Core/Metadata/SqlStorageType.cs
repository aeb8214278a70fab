// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SqlStorageType: the column type a field is stored in, numbered as SQL Server numbers its system types (the numbers Field.FieldType holds).
namespace Kingdee.BOS.Core.Metadata
{
    public enum SqlStorageType
    {
        SqlImage = 34,
        SqlText = 35,
        SqlUniqueIdentifier = 36,
        SqlTinyInt = 48,
        SqlSmallInt = 52,
        SqlInt = 56,
        SqlSmallDateTime = 58,
        SqlMoney = 60,
        SqlDateTime = 61,
        SqlDatetime = SqlDateTime,
        SqlFloat = 62,
        SqlNText = 99,
        SqlBit = 104,
        SqlDecimal = 106,
        SqlNumeric = 108,
        SqlBigInt = 127,
        SqlByteArray = 165,
        SqlVarchar = 167,
        SqlChar = 175,
        Sqlchar = SqlChar,
        SqlNVarchar = 231,
        SqlNvarchar = SqlNVarchar,
        SqlString = SqlNVarchar,
        SqlNchar = 239,
        SqlXML = 241
    }
}
