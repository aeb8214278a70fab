// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EnumPkFieldType: the type of a form's primary key. The callers name each kind in several spellings; each spelling is an alias of one value.
namespace Kingdee.BOS.Core.Metadata
{
    public enum EnumPkFieldType
    {
        String = 0,
        STRING = String,
        VarChar = String,
        VARCHAR = String,
        Character = String,
        ZFC = String,
        LongString = String,
        KeyFieldType_Varchar = String,
        Int32 = 1,
        INT32 = Int32,
        Int = Int32,
        INT = Int32,
        Integer = Int32,
        KeyFieldType_Int32 = Int32,
        Int64 = 2,
        INT64 = Int64,
        Long = Int64,
        LONG = Int64,
        LongInteger = Int64,
        KeyFieldType_Int64 = Int64
    }
}
