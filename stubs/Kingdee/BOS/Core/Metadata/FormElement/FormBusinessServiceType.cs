// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.FormBusinessServiceType: a registered kind of form business service (BOS_FormBusinessServiceType) and the classes that run it.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormBusinessServiceType
    {
        public FormBusinessServiceType(DynamicObject data)
        {
            this.Id = Convert.ToInt64(data["Id"]);
            this.PushClassName = Convert.ToString(data["PushClassName"]);
            this.ClassName = data.Contains("ClassName") ? Convert.ToString(data["ClassName"]) : null;
            this.DefaultRaiseType = data.Contains("DefaultRaiseType") ? Convert.ToInt32(data["DefaultRaiseType"]) : 0;
        }

        public string ClassName { get; private set; }

        public int DefaultRaiseType { get; private set; }

        public long Id { get; private set; }

        public string PushClassName { get; private set; }
    }
}
