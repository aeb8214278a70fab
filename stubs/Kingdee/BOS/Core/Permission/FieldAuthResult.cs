// Stand-in for the platform's Kingdee.BOS.Core.Permission.FieldAuthResult: a field the user is allowed, by its key.
namespace Kingdee.BOS.Core.Permission
{
    public class FieldAuthResult
    {
        public string FieldKey { get; set; }
    }
}
