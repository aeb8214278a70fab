// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldFuncControlInfo: a field under a function control of its form (T_META_FIELDFUNCTIONCONTROL).
namespace Kingdee.BOS.Core.Metadata
{
    public class FieldFuncControlInfo
    {
        public string FormId { get; set; }

        public string FieldKey { get; set; }

        public string ControlType { get; set; }
    }
}
