// Stand-in for the platform's Kingdee.BOS.Core.Metadata.GlobalProperty.FormParaSetting: the window size a user keeps for a form (stored as JSON).
namespace Kingdee.BOS.Core.Metadata.GlobalProperty
{
    public class FormParaSetting
    {
        public string FormId { get; set; }

        public int Width { get; set; }

        public int Heigth { get; set; }
    }
}
