// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Warn.WarnSqlRptCondition: the saved key-word values of an alert on a SQL report (JSON).
namespace Kingdee.BOS.BusinessEntity.Warn
{
    public class WarnSqlRptCondition
    {
        public string Id { get; set; }

        public string WarnId { get; set; }

        public string ObjectTypeId { get; set; }

        public string Condition { get; set; }
    }
}
