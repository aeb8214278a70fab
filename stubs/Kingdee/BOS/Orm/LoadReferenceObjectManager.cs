// Stand-in for the platform's Kingdee.BOS.Orm.LoadReferenceObjectManager: fills the reference properties of entities with the objects their id properties point to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm
{
    public class LoadReferenceObjectManager
    {
        public LoadReferenceObjectManager(IDataEntityType dt, IDbDriver driver, bool onlyDbProperty)
        {
            this.DataEntityType = dt;
            this.DbDriver = driver;
            this.OnlyDbProperty = onlyDbProperty;
        }

        public IDataEntityType DataEntityType { get; private set; }

        public IDbDriver DbDriver { get; private set; }

        public bool OnlyDbProperty { get; private set; }

        public bool ClearDirty { get; set; }

        // A simple property marked [Reference("X")] holds the id of the object property X refers
        // to; the objects are read by type, then put in their properties, for every entity level.
        public void Load(object[] dataEntities)
        {
            if (dataEntities == null || dataEntities.Length == 0)
            {
                return;
            }
            ICollection<DataEntityReferenceList> tasks = GetTasks(dataEntities);
            foreach (DataEntityReferenceList task in tasks)
            {
                List<DataEntityReference> missing = task.Where(r => r.DataEntity == null).ToList();
                if (missing.Count == 0)
                {
                    continue;
                }
                IDataEntityType refType = task.DataEntityType;
                Dictionary<string, object> read = new Dictionary<string, object>();
                foreach (object item in Read(refType, missing.Select(r => r.Oid).ToArray()))
                {
                    read[Convert.ToString(refType.PrimaryKey.GetValue(item))] = item;
                }
                foreach (DataEntityReference reference in missing)
                {
                    object item;
                    if (read.TryGetValue(Convert.ToString(reference.Oid), out item))
                    {
                        reference.DataEntity = item;
                    }
                }
            }
            OrmUtils.DataEntityWalker(dataEntities, this.DataEntityType, e =>
            {
                foreach (Tuple<IDataEntityProperty, IComplexProperty> link in Links(e.DataEntityType))
                {
                    DataEntityReferenceList task = tasks.FirstOrDefault(t => t.DataEntityType == link.Item2.ComplexPropertyType);
                    foreach (object entity in e.DataEntities)
                    {
                        object oid = link.Item1.GetValue(entity);
                        object target = null;
                        if (!IsEmpty(oid) && task != null && task.Contains(Convert.ToString(oid)))
                        {
                            target = task[Convert.ToString(oid)].DataEntity;
                        }
                        link.Item2.SetValue(entity, target);
                        if (this.ClearDirty && entity is DataEntityBase)
                        {
                            ((DataEntityBase)entity).DataEntityState.SetDirty(false);
                        }
                    }
                }
            });
        }

        public void Load(object dataEntity)
        {
            this.Load(new object[] { dataEntity });
        }

        // The extra filters narrow item-class references to the forms the bills name; here every
        // reference property points at one type's table, so the filters have nothing to narrow.
        public void Load(object[] dataEntities, Dictionary<string, string> extraFilterWhereList)
        {
            this.Load(dataEntities);
        }

        protected virtual IEnumerable Read(IDataEntityType dt, object[] oids)
        {
            return DataManagerUtils.GetDataManager(dt, this.DbDriver).Read(oids);
        }

        protected virtual ICollection<DataEntityReferenceList> GetTasks(object[] dataEntities)
        {
            Dictionary<IDataEntityType, DataEntityReferenceList> tasks = new Dictionary<IDataEntityType, DataEntityReferenceList>();
            OrmUtils.DataEntityWalker(dataEntities, this.DataEntityType, e =>
            {
                foreach (Tuple<IDataEntityProperty, IComplexProperty> link in Links(e.DataEntityType))
                {
                    DataEntityReferenceList list;
                    if (!tasks.TryGetValue(link.Item2.ComplexPropertyType, out list))
                    {
                        list = new DataEntityReferenceList(link.Item2.ComplexPropertyType);
                        tasks.Add(link.Item2.ComplexPropertyType, list);
                    }
                    foreach (object entity in e.DataEntities)
                    {
                        object oid = link.Item1.GetValue(entity);
                        if (!IsEmpty(oid))
                        {
                            list.GetOrAdd(oid);
                        }
                    }
                }
            });
            return tasks.Values;
        }

        private static IEnumerable<Tuple<IDataEntityProperty, IComplexProperty>> Links(IDataEntityType dt)
        {
            foreach (IDataEntityProperty property in dt.Properties)
            {
                ICustomAttributeProvider provider = property as ICustomAttributeProvider;
                ReferenceAttribute reference = provider == null ? null
                    : provider.GetCustomAttributes(typeof(ReferenceAttribute), true).OfType<ReferenceAttribute>().FirstOrDefault();
                if (reference != null && dt.Properties.ContainsKey(reference.ReferenceObjectProperty))
                {
                    IComplexProperty target = dt.Properties[reference.ReferenceObjectProperty] as IComplexProperty;
                    if (target != null && target.ComplexPropertyType != null)
                    {
                        yield return Tuple.Create(property, target);
                    }
                }
            }
        }

        private static bool IsEmpty(object oid)
        {
            return oid == null || oid is DBNull || (oid is string && ((string)oid).Length == 0)
                || ((oid is long || oid is int) && Convert.ToInt64(oid) == 0);
        }
    }
}
