// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.InitData: a request body of the chat platform's unified to-do interface.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class InitData : UnifiedProcessBaseData
    {
        public string TypeId { get; set; }

        public string TypeName { get; set; }

        public string AppName { get; set; }

        public System.Collections.Generic.List<InitField> Field { get; set; }

        public string WebUrl { get; set; }
    }
}
