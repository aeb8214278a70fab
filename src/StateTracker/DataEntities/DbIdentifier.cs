/*
 * Wraps a DynamicObject of a DbIdentifierType that names one record by its table id and id.
 * TableId and Id are read once in the constructor and cached, so they stay in step with the object
 * only when changed through these setters. CId, IsAudit and IsInvalid read the object each time.
 * Equality and hashing use only the two cached values.
 */
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;

namespace Kingdee.BOS.App.Core.StateTracker.DataEntities
{
    public class DbIdentifier : DynamicObjectView
    {

        private readonly DbIdentifierType _dt;
        private int _tableId;
        private string _id;

        public DbIdentifier(DynamicObject obj) : base(obj)
        {
            _dt = (DbIdentifierType)obj.DynamicObjectType;
            _tableId = (int)_dt.TableIdProperty.GetValue(DataEntity);
            // Convert.ToString turns a null id into an empty string, so a missing id is cached as
            // "" rather than null.
            _id = Convert.ToString(_dt.IdProperty.GetValue(DataEntity));
        }

        public int TableId
        {
            get { return _tableId; }
            set
            {
                _tableId = value;
                _dt.TableIdProperty.SetValue(DataEntity, _tableId);
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;

                _dt.IdProperty.SetValue(DataEntity, _id);
            }
        }

        public string CId
        {
            get { return (string)_dt.CIdProperty.GetValue(DataEntity); }
            set { _dt.CIdProperty.SetValue(DataEntity, value); }
        }

        public int IsAudit
        {
            get { return (int)_dt.IsAuditProperty.GetValue(DataEntity); }
            set { _dt.IsAuditProperty.SetValue(DataEntity, value); }
        }

        public int IsInvalid
        {
            get { return _dt.IsInvalidProperty.GetValue<int>(DataEntity); }
            set { _dt.IsInvalidProperty.SetValue(DataEntity, value); }
        }

        public void ResetCId()
        {
            // For example, TableId 12 and Id "1001" give CId "12,1001".
            CId = TableId + "," + Id;
        }

        public override bool Equals(object obj)
        {
            DbIdentifier dbid = obj as DbIdentifier;
            if (dbid != null)
            {
                return TableId == dbid.TableId && Id == dbid.Id;
            }
            else
            {
                DynamicObject dobj = obj as DynamicObject;
                // A raw DynamicObject counts as equal only if it has this very same
                // DbIdentifierType instance; it is wrapped so its table id and id are read the
                // same way.
                if (dobj != null && dobj.DynamicObjectType == _dt)
                {
                    dbid = new DbIdentifier(dobj);
                    return TableId == dbid.TableId && Id == dbid.Id;
                }
                else
                {
                    return false;
                }
            }
        }

        public override int GetHashCode()
        {
            return TableId ^ Id.GetHashCode();
        }

        public bool IsEmpty
        {
            get
            {
                // Table id 0 with id "0" or "" counts as empty, which includes an object whose id
                // property was null when it was wrapped.
                return TableId == 0 && (Id == "0" || Id == "");
            }
        }
    }
}
