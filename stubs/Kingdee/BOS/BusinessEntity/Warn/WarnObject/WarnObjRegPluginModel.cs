// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Warn.WarnObject.WarnObjRegPluginModel: a plug-in registered on an alert object.
namespace Kingdee.BOS.BusinessEntity.Warn.WarnObject
{
    public class WarnObjRegPluginModel
    {
        public int Id { get; set; }

        public string IsEnable { get; set; }

        public string PluginName { get; set; }

        public int Seq { get; set; }

        public string Type { get; set; }

        public string WarnObject { get; set; }

        public string Description { get; set; }
    }
}
