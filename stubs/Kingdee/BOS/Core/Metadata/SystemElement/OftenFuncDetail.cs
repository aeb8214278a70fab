// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.OftenFuncDetail: a user's often used function (a data object of BOS_OftenFuncSetting), its values read and written through the object.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class OftenFuncDetail : DynamicObjectView
    {
        public OftenFuncDetail(DynamicObject dataEntity)
            : base(dataEntity)
        {
        }

        public string Number
        {
            get { return (string)this.DataEntity["Number"]; }
            set { this.DataEntity["Number"] = value; }
        }

        public string ThumbnailName
        {
            get { return (string)this.DataEntity["ThumbnailName"]; }
            set { this.DataEntity["ThumbnailName"] = value; }
        }

        public int Seq
        {
            get { return System.Convert.ToInt32(this.DataEntity["Seq"]); }
            set { this.DataEntity["Seq"] = value; }
        }

        public LocaleValue Name
        {
            get { return this.DataEntity["Name"] as LocaleValue; }
            set { this.DataEntity["Name"] = value; }
        }

        public int CreatorId
        {
            get { return System.Convert.ToInt32(this.DataEntity["CreatorId"]); }
            set { this.DataEntity["CreatorId"] = value; }
        }

        public string DetailFunc
        {
            get { return (string)this.DataEntity["DetailFunc"]; }
            set { this.DataEntity["DetailFunc"] = value; }
        }
    }
}
