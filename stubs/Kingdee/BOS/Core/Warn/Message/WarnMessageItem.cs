// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMessageItem: one alert message built from one data row.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMessageItem
    {
        public WarnMessageItem()
        {
            this.DataKeyValues = new JSONObject();
            this.PrivateKeyValueString = new Dictionary<string, string>();
            this.Guid = System.Guid.NewGuid().ToString();
        }

        public WarnMessageItem(WarnRowData rowData, MessageEntity messageEntity) : this()
        {
            this.WarnRowData = rowData;
            this.MessageEntity = messageEntity;
            if (rowData is WarnRowDataRow)
            {
                this.ReportDataRow = ((WarnRowDataRow)rowData).DataRow;
            }
            else if (rowData is WarnRowDynamicObject)
            {
                this.DataRow = ((WarnRowDynamicObject)rowData).DataRow;
            }
        }

        public WarnMessageItem(DataRow dataRow, MessageEntity messageEntity) : this(new WarnRowDataRow(dataRow), messageEntity)
        {
        }

        public WarnMessageItem(DynamicObject dataRow, MessageEntity messageEntity) : this(new WarnRowDynamicObject(dataRow), messageEntity)
        {
        }

        public WarnRowData WarnRowData { get; set; }

        public DynamicObject DataRow { get; set; }

        public DataRow ReportDataRow { get; set; }

        public MessageEntity MessageEntity { get; set; }

        public MessageEntity_L MessageEntity_L { get; set; }

        public WarnMobileMessage MobileMessage { get; set; }

        public WarnEnums.WarnLevel Level { get; set; }

        public string Guid { get; set; }

        public string MessageDetialPKId { get; set; }

        public JSONObject DataKeyValues { get; set; }

        public Dictionary<string, string> PrivateKeyValueString { get; set; }
    }
}
