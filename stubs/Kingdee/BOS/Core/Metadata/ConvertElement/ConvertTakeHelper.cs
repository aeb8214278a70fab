// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertTakeHelper: records take-over failures and puts the take-over info on a target bill.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public static class ConvertTakeHelper
    {
        public const string PropertyName = "BOS_ConvertTakeDataInfo";

        public static ConvertTakeDataInfo AddTakeFail(ConvertTakeDataInfo info, TakeFailType failType, string message)
        {
            info = info ?? new ConvertTakeDataInfo();
            info.TakeFails.Add(new KeyValuePair<TakeFailType, string>(failType, message));
            return info;
        }

        // Stored only where the bill's type carries the property; attachments already there stay.
        public static void SetConvertInfo(ConvertTakeDataInfo info, DynamicObject dataEntity)
        {
            if (info == null || dataEntity == null || !dataEntity.DynamicObjectType.Properties.Contains(PropertyName))
            {
                return;
            }
            ConvertTakeDataInfo old = dataEntity[PropertyName] as ConvertTakeDataInfo;
            if (old != null && old != info)
            {
                if (old.Attchments != null)
                {
                    info.Attchments = info.Attchments ?? new List<ConvertAttachmentResultInfo>();
                    info.Attchments.AddRange(old.Attchments);
                }
                info.TakeFails.InsertRange(0, old.TakeFails);
            }
            dataEntity[PropertyName] = info;
        }
    }
}
