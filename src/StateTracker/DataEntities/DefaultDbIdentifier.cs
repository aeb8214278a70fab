/*
 * Serves as the default key for tracked objects, pairing a table number with an object id string.
 * Create copies both values into a new DbIdentifier built from the given type and then resets its
 * CId. CId, which ToString also returns, joins the two values with a comma, while Equals and Clone
 * work on the same two fields.
 */
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    // 默认的状态实体
    [DataEntityType]
    public class DefaultDbIdentifier : IDbIdentifier<DefaultDbIdentifier>
    {
        public DefaultDbIdentifier()
        {
        }

        public DefaultDbIdentifier(int tableId, string id)
        {
            this.TableId = tableId;
            this.Id = id;
        }

        // 表标识
        [SimpleProperty]
        public int TableId { get; set; }

        // 对象标识
        [SimpleProperty]
        public string Id { get; set; }

        public DbIdentifier Create(DbIdentifierType dt)
        {
            DbIdentifier result = new DbIdentifier((DynamicObject)dt.CreateInstance());
            result.TableId = this.TableId;
            result.Id = this.Id;
            result.ResetCId();

            return result;
        }

        public string CId
        {
            get
            {
                // Example: TableId 12 and Id "A7" give "12,A7"; a null Id gives "12,".
                return this.TableId.ToString() + "," + this.Id;
            }
        }

        public bool Equals(DefaultDbIdentifier obj)
        {
            if (obj == null)
            {
                return false;
            }
            return this.TableId == obj.TableId && this.Id == obj.Id;
        }

        public override string ToString()
        {
            return this.CId;
        }

        public DefaultDbIdentifier Clone()
        {
            return new DefaultDbIdentifier()
            {
                TableId = this.TableId,
                Id = this.Id
            };
        }
    }
}
