// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.HeadEntity: the head (root) entity of a form.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class HeadEntity : Entity
    {
        public HeadEntity()
        {
        }

        public HeadEntity(string key)
        {
            this.Key = key;
        }

        public string EsLogTable { get; set; }
    }
}
