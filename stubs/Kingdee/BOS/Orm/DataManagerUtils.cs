// Stand-in for the platform's Kingdee.BOS.Orm.DataManagerUtils: hands out data managers that read and write an entity type's table through DBUtils.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm
{
    public static class DataManagerUtils
    {
        public static IDataManager GetDataManager(IDataEntityType dt, IDbDriver driver, OperateOption option = null)
        {
            return new TableDataManager(dt, driver, option);
        }

        public static T[] ToArray<T>(IEnumerable items)
        {
            return items == null ? new T[0] : items.Cast<T>().ToArray();
        }

        public static DynamicObject[] ToArray(IEnumerable items)
        {
            return ToArray<DynamicObject>(items);
        }

        // The table of a type is its DataEntityTypeAttribute alias, else its name; a simple
        // property is the column of its alias. The rows of a collection property are the rows of
        // its item type's table whose column named like the parent's key holds the parent's key.
        private sealed class TableDataManager : IDataManager
        {
            private readonly IDataEntityType _dt;
            private readonly IDbDriver _driver;

            public TableDataManager(IDataEntityType dt, IDbDriver driver, OperateOption option)
            {
                if (dt == null)
                {
                    throw new ArgumentNullException("dt");
                }
                _dt = dt;
                _driver = driver;
            }

            private Context Context
            {
                get { return _driver == null ? null : _driver.Context; }
            }

            public object Read(object oid, OperateOption option = null)
            {
                return Read(new object[] { oid }, option).FirstOrDefault();
            }

            public object[] Read(object[] oids, OperateOption option = null)
            {
                if (oids == null || oids.Length == 0)
                {
                    return new object[0];
                }
                ISimpleProperty pk = PrimaryKey(_dt);
                List<SqlParam> parameters = new List<SqlParam>();
                IList found = Load(InList(pk.Alias, oids, parameters), parameters);
                Dictionary<string, object> byKey = new Dictionary<string, object>();
                foreach (object item in found)
                {
                    byKey[Convert.ToString(pk.GetValue(item))] = item;
                }
                List<object> result = new List<object>();
                foreach (object oid in oids)
                {
                    object item;
                    if (byKey.TryGetValue(Convert.ToString(oid), out item))
                    {
                        result.Add(item);
                    }
                }
                return result.ToArray();
            }

            public object[] Read(ReadWhere where, OperateOption option = null)
            {
                List<SqlParam> parameters = where.SqlParams.Select(p => p as SqlParam ?? new SqlParam(p.Name, DbTypeOf(p.Value == null ? typeof(string) : p.Value.GetType()), p.Value)).ToList();
                return Load(where.WhereSql, parameters).Cast<object>().ToArray();
            }

            public object[] Read(IEnumerable<long> oids, OperateOption option = null)
            {
                return Read(oids.Cast<object>().ToArray(), option);
            }

            public object[] Read(IEnumerable<string> oids, OperateOption option = null)
            {
                return Read(oids.Cast<object>().ToArray(), option);
            }

            public IList Select(IEnumerable oids, OperateOption option = null)
            {
                object[] items = Read(oids == null ? new object[0] : oids.Cast<object>().ToArray());
                PkSnapshot snapshot = new PkSnapshot { TableName = TableName(_dt), Oids = items.Select(o => PrimaryKey(_dt).GetValue(o)).ToArray() };
                return new DataEntityCollectionWithSnapshot<object>(snapshot, items);
            }

            public IList Select(string where, OperateOption option = null)
            {
                return Load(where, new List<SqlParam>());
            }

            public void Save(object dataEntities, IOrmTransaction transaction = null, OperateOption option = null)
            {
                List<object> items = Items(dataEntities);
                PkSnapshot snapshot = dataEntities is DataEntityCollectionWithSnapshot<object> ? ((DataEntityCollectionWithSnapshot<object>)dataEntities).PkSnapshot : null;
                Run(transaction, () =>
                {
                    SaveRows(_dt, items, null, null);
                    if (snapshot != null && snapshot.Oids != null)
                    {
                        ISimpleProperty pk = PrimaryKey(_dt);
                        HashSet<string> kept = new HashSet<string>(items.Select(o => Convert.ToString(pk.GetValue(o))));
                        DeleteRows(_dt, snapshot.Oids.Where(o => !kept.Contains(Convert.ToString(o))).ToList());
                    }
                });
            }

            public void Delete(object oids, IOrmTransaction transaction = null, OperateOption option = null)
            {
                List<object> keys = Items(oids);
                Run(transaction, () => DeleteRows(_dt, keys));
            }

            private static void Run(IOrmTransaction transaction, Action task)
            {
                if (transaction != null)
                {
                    transaction.AddSqlTask(task);
                }
                else
                {
                    task();
                }
            }

            private DataEntityCollectionWithSnapshot<object> Load(string where, List<SqlParam> parameters)
            {
                List<object> result = LoadRows(_dt, where, parameters, null).Select(r => r.Item1).ToList();
                ISimpleProperty pk = _dt.PrimaryKey;
                PkSnapshot snapshot = pk == null ? null
                    : new PkSnapshot { TableName = TableName(_dt), Oids = result.Select(o => pk.GetValue(o)).ToArray() };
                return new DataEntityCollectionWithSnapshot<object>(snapshot, result);
            }

            // The rows of a table with, when a parent key column is given, its value in each row;
            // the rows of their collection properties are read in turn.
            private List<Tuple<object, object>> LoadRows(IDataEntityType dt, string where, List<SqlParam> parameters, string parentKeyColumn)
            {
                List<ISimpleProperty> columns = Columns(dt);
                List<string> names = columns.Select(c => c.Alias).ToList();
                List<Tuple<IComplexProperty, ISimpleProperty>> inline = Inline(dt);
                names.AddRange(inline.Select(t => t.Item1.Name + "_" + t.Item2.Alias));
                bool extraKey = parentKeyColumn != null && !names.Contains(parentKeyColumn, StringComparer.OrdinalIgnoreCase);
                if (extraKey)
                {
                    names.Add(parentKeyColumn);
                }
                string sql = "SELECT " + string.Join(", ", names) + " FROM " + TableName(dt)
                    + (string.IsNullOrWhiteSpace(where) ? string.Empty : " WHERE " + where)
                    + (parentKeyColumn != null && dt.PrimaryKey != null ? " ORDER BY " + dt.PrimaryKey.Alias : string.Empty);
                DataTable table = DBUtils.ExecuteDataSet(this.Context, sql, parameters).Tables[0];
                List<Tuple<object, object>> rows = new List<Tuple<object, object>>();
                foreach (DataRow row in table.Rows)
                {
                    object item = dt.CreateInstance();
                    for (int i = 0; i < columns.Count; i++)
                    {
                        object value = row[i];
                        columns[i].SetValue(item, value is DBNull ? null : value);
                    }
                    for (int j = 0; j < inline.Count; j++)
                    {
                        object value = row[columns.Count + j];
                        inline[j].Item2.SetValue(inline[j].Item1.GetValue(item), value is DBNull ? null : value);
                    }
                    object parentKey = parentKeyColumn == null ? null : row[names.FindIndex(n => n.Equals(parentKeyColumn, StringComparison.OrdinalIgnoreCase))];
                    rows.Add(Tuple.Create(item, parentKey));
                }
                List<object> items = rows.Select(r => r.Item1).ToList();
                LoadLocaleValues(dt, items);
                LoadChildren(dt, items);
                foreach (DataEntityBase entity in items.OfType<DataEntityBase>())
                {
                    entity.DataEntityState.FromDatabase = true;
                    entity.DataEntityState.SetDirty(false);
                    if (dt.PrimaryKey != null)
                    {
                        entity.DataEntityState.PkSnapshotSet.Snapshots.Insert(0, new PkSnapshot { TableName = TableName(dt), Oids = new[] { dt.PrimaryKey.GetValue(entity) } });
                    }
                }
                return rows;
            }

            private void LoadChildren(IDataEntityType dt, List<object> parents)
            {
                if (parents.Count == 0 || dt.PrimaryKey == null)
                {
                    return;
                }
                foreach (ICollectionProperty property in Children(dt))
                {
                    IDataEntityType itemType = property.CollectionItemPropertyType;
                    if (itemType == null || itemType.PrimaryKey == null)
                    {
                        continue;
                    }
                    string parentKeyColumn = dt.PrimaryKey.Alias;
                    List<SqlParam> parameters = new List<SqlParam>();
                    List<Tuple<object, object>> rows = LoadRows(itemType, InList(parentKeyColumn, parents.Select(p => dt.PrimaryKey.GetValue(p)), parameters), parameters, parentKeyColumn);
                    ILookup<string, object> byParent = rows.ToLookup(r => Convert.ToString(r.Item2), r => r.Item1);
                    foreach (object parent in parents)
                    {
                        IList items = property.GetValue(parent) as IList;
                        if (items == null)
                        {
                            continue;
                        }
                        List<object> children = byParent[Convert.ToString(dt.PrimaryKey.GetValue(parent))].ToList();
                        foreach (object child in children)
                        {
                            items.Add(child);
                        }
                        DataEntityBase parentEntity = parent as DataEntityBase;
                        if (parentEntity != null)
                        {
                            parentEntity.DataEntityState.PkSnapshotSet.Snapshots.Add(new PkSnapshot { TableName = TableName(itemType), Oids = children.Select(c => itemType.PrimaryKey.GetValue(c)).ToArray() });
                        }
                    }
                }
            }

            private void SaveRows(IDataEntityType dt, List<object> items, string parentKeyColumn, Func<object, object> parentKey)
            {
                ISimpleProperty pk = PrimaryKey(dt);
                List<ISimpleProperty> columns = Columns(dt);
                bool extraKey = parentKeyColumn != null && !columns.Any(c => c.Alias.Equals(parentKeyColumn, StringComparison.OrdinalIgnoreCase));
                // A row that declares its parent's key column and holds no value there takes its parent's key.
                ISimpleProperty keyColumn = parentKeyColumn == null ? null : columns.FirstOrDefault(c => c != pk && c.Alias.Equals(parentKeyColumn, StringComparison.OrdinalIgnoreCase));
                // Whether the table is a session's temporary one (listed in T_BAS_TEMPORARYTABLENAME), asked once, when a row first needs a key.
                Lazy<bool> temporary = new Lazy<bool>(() => Convert.ToInt32(DBUtils.ExecuteScalar(this.Context, "SELECT COUNT(1) FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME = @T",
                    new SqlParam("@T", DbType.String, TableName(dt).ToUpperInvariant()))) > 0);
                foreach (object item in items)
                {
                    object key = pk.GetValue(item);
                    if (IsEmpty(key))
                    {
                        key = NewKey(dt, pk, temporary);
                        pk.SetValue(item, key);
                    }
                    DataEntityBase entity = item as DataEntityBase;
                    SqlParam keyParam = Param("@PK", pk, key);
                    bool exists = (entity != null && entity.DataEntityState.FromDatabase)
                        || Convert.ToInt32(DBUtils.ExecuteScalar(this.Context, "SELECT COUNT(1) FROM " + TableName(dt) + " WHERE " + pk.Alias + " = @PK", new SqlParam[] { keyParam })) > 0;
                    if (keyColumn != null && IsEmpty(keyColumn.GetValue(item)))
                    {
                        keyColumn.SetValue(item, parentKey(item));
                    }
                    List<string> names = columns.Select(c => c.Alias).ToList();
                    List<SqlParam> parameters = columns.Select((c, i) => Param("@P" + i, c, c.GetValue(item))).ToList();
                    foreach (Tuple<IComplexProperty, ISimpleProperty> t in Inline(dt))
                    {
                        object owner = t.Item1.GetValue(item);
                        parameters.Add(Param("@P" + names.Count, t.Item2, owner == null ? null : t.Item2.GetValue(owner)));
                        names.Add(t.Item1.Name + "_" + t.Item2.Alias);
                    }
                    if (extraKey)
                    {
                        object value = parentKey(item);
                        names.Add(parentKeyColumn);
                        parameters.Add(new SqlParam("@P" + (names.Count - 1), DbTypeOf(value == null ? typeof(string) : value.GetType()), value ?? DBNull.Value));
                    }
                    string sql;
                    if (exists)
                    {
                        List<string> sets = names.Select((n, i) => n + " = @P" + i).Where((n, i) => i >= columns.Count || columns[i] != pk).ToList();
                        parameters.Add(keyParam);
                        sql = sets.Count == 0 ? null : "UPDATE " + TableName(dt) + " SET " + string.Join(", ", sets) + " WHERE " + pk.Alias + " = @PK";
                    }
                    else
                    {
                        sql = "INSERT INTO " + TableName(dt) + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.Select((n, i) => "@P" + i)) + ")";
                    }
                    if (sql != null)
                    {
                        DBUtils.Execute(this.Context, sql, parameters);
                    }
                }
                SaveLocaleValues(dt, items);
                foreach (ICollectionProperty property in Children(dt))
                {
                    IDataEntityType itemType = property.CollectionItemPropertyType;
                    if (itemType == null)
                    {
                        continue;
                    }
                    Dictionary<object, object> parentOf = new Dictionary<object, object>();
                    List<object> removed = new List<object>();
                    foreach (object item in items)
                    {
                        IEnumerable children = property.GetValue(item) as IEnumerable;
                        if (children == null)
                        {
                            continue;
                        }
                        foreach (object child in children)
                        {
                            if (child != null)
                            {
                                parentOf[child] = pk.GetValue(item);
                            }
                        }
                        DynamicObjectCollection rows = children as DynamicObjectCollection;
                        if (rows != null)
                        {
                            removed.AddRange(rows.DeleteRows.Where(r => r.DataEntityState.FromDatabase && !parentOf.ContainsKey(r)).Select(r => itemType.PrimaryKey.GetValue(r)));
                            rows.DeleteRows.Clear();
                        }
                    }
                    if (removed.Count > 0)
                    {
                        DeleteRows(itemType, removed);
                    }
                    SaveRows(itemType, parentOf.Keys.ToList(), pk.Alias, child => parentOf[child]);
                }
                foreach (DataEntityBase entity in items.OfType<DataEntityBase>())
                {
                    entity.DataEntityState.FromDatabase = true;
                    entity.DataEntityState.SetDirty(false);
                }
            }

            // Deletes the rows of the keys and, first, the rows of their collection properties.
            private void DeleteRows(IDataEntityType dt, List<object> keys)
            {
                if (keys.Count == 0)
                {
                    return;
                }
                ISimpleProperty pk = PrimaryKey(dt);
                foreach (ICollectionProperty property in Children(dt))
                {
                    IDataEntityType itemType = property.CollectionItemPropertyType;
                    if (itemType == null || itemType.PrimaryKey == null)
                    {
                        continue;
                    }
                    List<SqlParam> childParameters = new List<SqlParam>();
                    DataTable children = DBUtils.ExecuteDataSet(this.Context, "SELECT " + itemType.PrimaryKey.Alias + " FROM " + TableName(itemType) + " WHERE " + InList(pk.Alias, keys, childParameters), childParameters).Tables[0];
                    DeleteRows(itemType, children.Rows.Cast<DataRow>().Select(r => r[0]).ToList());
                }
                List<SqlParam> parameters = new List<SqlParam>();
                if (LocaleColumns(dt).Count > 0)
                {
                    DBUtils.Execute(this.Context, "DELETE FROM " + TableName(dt) + "_L WHERE " + InList(pk.Alias, keys, parameters), parameters);
                    parameters = new List<SqlParam>();
                }
                DBUtils.Execute(this.Context, "DELETE FROM " + TableName(dt) + " WHERE " + InList(pk.Alias, keys, parameters), parameters);
            }

            // Multi-language texts live in <table>_L: one row a locale (FLOCALEID), keyed by FPKID,
            // with the owner's key column and a column a text property.
            private void LoadLocaleValues(IDataEntityType dt, List<object> items)
            {
                List<ISimpleProperty> texts = LocaleColumns(dt);
                if (texts.Count == 0 || items.Count == 0 || dt.PrimaryKey == null)
                {
                    return;
                }
                ISimpleProperty pk = dt.PrimaryKey;
                List<SqlParam> parameters = new List<SqlParam>();
                string sql = "SELECT " + pk.Alias + ", FLOCALEID, " + string.Join(", ", texts.Select(t => t.Alias)) + " FROM " + TableName(dt)
                    + "_L WHERE " + InList(pk.Alias, items.Select(i => pk.GetValue(i)), parameters);
                ILookup<string, DataRow> rows = DBUtils.ExecuteDataSet(this.Context, sql, parameters).Tables[0].Rows.Cast<DataRow>().ToLookup(r => Convert.ToString(r[0]));
                foreach (object item in items)
                {
                    foreach (DataRow row in rows[Convert.ToString(pk.GetValue(item))])
                    {
                        for (int i = 0; i < texts.Count; i++)
                        {
                            LocaleValue value = texts[i].GetValue(item) as LocaleValue;
                            if (value == null)
                            {
                                value = new LocaleValue();
                                texts[i].SetValue(item, value);
                            }
                            value[Convert.ToInt32(row[1])] = row[i + 2] is DBNull ? null : Convert.ToString(row[i + 2]);
                        }
                    }
                    // The language rows show the texts of each locale.
                    DynamicObjectCollection textRows = LanguageRows(item);
                    foreach (int lcid in textRows == null ? new List<int>() : texts.Select(t => t.GetValue(item) as LocaleValue).Where(v => v != null).SelectMany(v => v.Keys).Distinct().ToList())
                    {
                        DynamicObject textRow = new DynamicObject(textRows.DynamicCollectionItemPropertyType);
                        textRow["LocaleId"] = lcid;
                        foreach (ISimpleProperty text in texts.Where(t => textRow.DynamicObjectType.Properties.ContainsKey(t.Name) && t.GetValue(item) != null))
                        {
                            textRow[text.Name] = ((LocaleValue)text.GetValue(item))[lcid];
                        }
                        textRows.Add(textRow);
                    }
                }
            }

            // The reserved MultiLanguageText rows of an object, when its type has them.
            private static DynamicObjectCollection LanguageRows(object item)
            {
                DynamicObject obj = item as DynamicObject;
                return obj != null && obj.DynamicObjectType.Properties.ContainsKey("MultiLanguageText") ? obj["MultiLanguageText"] as DynamicObjectCollection : null;
            }

            private void SaveLocaleValues(IDataEntityType dt, List<object> items)
            {
                List<ISimpleProperty> texts = LocaleColumns(dt);
                if (texts.Count == 0)
                {
                    return;
                }
                ISimpleProperty pk = dt.PrimaryKey;
                string table = TableName(dt) + "_L";
                foreach (object item in items)
                {
                    object key = pk.GetValue(item);
                    // Texts given as language rows are the texts of the locales that the text itself has no value for.
                    foreach (DynamicObject textRow in LanguageRows(item) ?? new DynamicObjectCollection(null))
                    {
                        foreach (ISimpleProperty text in texts.Where(t => textRow.DynamicObjectType.Properties.ContainsKey(t.Name)))
                        {
                            LocaleValue value = text.GetValue(item) as LocaleValue ?? new LocaleValue();
                            int lcid = Convert.ToInt32(textRow["LocaleId"]);
                            if (!string.IsNullOrEmpty(value[lcid]))
                            {
                                continue;
                            }
                            value[lcid] = textRow[text.Name] as string;
                            text.SetValue(item, value);
                        }
                    }
                    DBUtils.Execute(this.Context, "DELETE FROM " + table + " WHERE " + pk.Alias + " = @PK", Param("@PK", pk, key));
                    List<LocaleValue> values = texts.Select(t => t.GetValue(item) as LocaleValue).ToList();
                    foreach (int lcid in values.Where(v => v != null).SelectMany(v => v.Keys).Distinct().ToList())
                    {
                        List<SqlParam> parameters = new List<SqlParam>
                        {
                            new SqlParam("@FPKID", DbType.Int64, NextId(table)),
                            Param("@PK", pk, key),
                            new SqlParam("@FLOCALEID", DbType.Int32, lcid)
                        };
                        for (int i = 0; i < texts.Count; i++)
                        {
                            string text = values[i] == null ? null : values[i][lcid];
                            parameters.Add(new SqlParam("@T" + i, DbType.String, (object)text ?? DBNull.Value));
                        }
                        DBUtils.Execute(this.Context, "INSERT INTO " + table + " (FPKID, " + pk.Alias + ", FLOCALEID, " + string.Join(", ", texts.Select(t => t.Alias))
                            + ") VALUES (@FPKID, @PK, @FLOCALEID, " + string.Join(", ", texts.Select((t, i) => "@T" + i)) + ")", parameters);
                    }
                }
            }

            private static List<ISimpleProperty> LocaleColumns(IDataEntityType dt)
            {
                return dt.Properties.OfType<ISimpleProperty>()
                    .Where(p => p.PropertyType == typeof(LocaleValue))
                    .Where(p => !(p is ICustomAttributeProvider) || !((ICustomAttributeProvider)p).IsDefined(typeof(DbIgnoreAttribute), true))
                    .ToList();
            }

            // The collection properties whose rows are rows of a child table.
            private static List<ICollectionProperty> Children(IDataEntityType dt)
            {
                return dt.Properties.OfType<ICollectionProperty>()
                    .Where(p => !(p is ICustomAttributeProvider) || !((ICustomAttributeProvider)p).IsDefined(typeof(DbIgnoreAttribute), true)).ToList();
            }

            private static string TableName(IDataEntityType dt)
            {
                DataEntityTypeAttribute attribute = dt.GetCustomAttributes(typeof(DataEntityTypeAttribute), true).OfType<DataEntityTypeAttribute>().FirstOrDefault();
                return attribute != null && !string.IsNullOrEmpty(attribute.Alias) ? attribute.Alias : dt.Name;
            }

            private static ISimpleProperty PrimaryKey(IDataEntityType dt)
            {
                if (dt.PrimaryKey == null)
                {
                    throw new InvalidOperationException("Type " + dt.Name + " has no primary key.");
                }
                return dt.PrimaryKey;
            }

            private static List<ISimpleProperty> Columns(IDataEntityType dt)
            {
                return dt.Properties.OfType<ISimpleProperty>()
                    .Where(p => p.PropertyType != typeof(LocaleValue))
                    .Where(p => !(p is ICustomAttributeProvider) || !((ICustomAttributeProvider)p).IsDefined(typeof(DbIgnoreAttribute), true))
                    .ToList();
            }

            // The values of a primitive type a row holds, each in a column named after the property and the value's own column.
            private static List<Tuple<IComplexProperty, ISimpleProperty>> Inline(IDataEntityType dt)
            {
                return dt.Properties.OfType<IComplexProperty>().Where(p => !(p is ICollectionProperty) && p.ComplexPropertyType is DynamicObjectType
                        && ((DynamicObjectType)p.ComplexPropertyType).Flag == DataEntityTypeFlag.Primitive)
                    .SelectMany(p => Columns(p.ComplexPropertyType).Select(c => Tuple.Create(p, c))).ToList();
            }

            private object NewKey(IDataEntityType dt, ISimpleProperty pk, Lazy<bool> temporary)
            {
                Type type = Nullable.GetUnderlyingType(pk.PropertyType) ?? pk.PropertyType;
                if (type == typeof(string) || type == typeof(object))
                {
                    return Guid.NewGuid().ToString();
                }
                // A session's temporary table is dropped with its rows and has no sequence: its rows are numbered after its largest key, so
                // that no sequence is made for it (nor left behind when it is dropped).
                if (temporary.Value)
                {
                    object max = DBUtils.ExecuteScalar(this.Context, "SELECT MAX(" + pk.Alias + ") FROM " + TableName(dt));
                    return Convert.ChangeType((max == null || max is DBNull ? 0L : Convert.ToInt64(max)) + 1, type);
                }
                return Convert.ChangeType(NextId(TableName(dt)), type);
            }

            // A new number of a table's rows comes from the table's sequence, through which the program (its SequenceReader) numbers them too:
            // a MAX + 1 would give again a number the sequence has handed out or will hand out, and two saves at once the same number. It is
            // asked outside the save's transaction, where the reader makes a missing sequence and then reads it on a connection of its own.
            private long NextId(string table)
            {
                using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Suppress))
                {
                    return ServiceFactory.GetService<IDBService>(this.Context).GetSequenceInt64(this.Context, table, 1).First();
                }
            }

            private static bool IsEmpty(object key)
            {
                return key == null || key is DBNull || (key is string && ((string)key).Length == 0)
                    || ((key is int || key is long || key is short || key is decimal) && Convert.ToDecimal(key) == 0m);
            }

            private static string InList(string column, IEnumerable<object> keys, List<SqlParam> parameters)
            {
                List<string> names = new List<string>();
                foreach (object key in keys)
                {
                    string name = "@K" + parameters.Count;
                    parameters.Add(new SqlParam(name, DbTypeOf(key == null ? typeof(string) : key.GetType()), key));
                    names.Add(name);
                }
                return names.Count == 0 ? "1 = 0" : column + " IN (" + string.Join(", ", names) + ")";
            }

            private static SqlParam Param(string name, ISimpleProperty property, object value)
            {
                // A check box is stored as '1'/'0', untyped, so that a char(1), integer or boolean column takes it.
                if (value is bool)
                {
                    return new SqlParam(name, DbType.String, (bool)value ? "1" : "0");
                }
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type == typeof(object))
                {
                    type = value == null ? typeof(string) : value.GetType();
                }
                return new SqlParam(name, DbTypeOf(type), value ?? DBNull.Value);
            }

            private static DbType DbTypeOf(Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type.IsEnum)
                {
                    return DbType.Int32;
                }
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return DbType.Boolean;
                    case TypeCode.Int16: return DbType.Int16;
                    case TypeCode.Int32: return DbType.Int32;
                    case TypeCode.Int64: return DbType.Int64;
                    case TypeCode.Decimal: return DbType.Decimal;
                    case TypeCode.Double: return DbType.Double;
                    case TypeCode.DateTime: return DbType.DateTime;
                    case TypeCode.Object: return type == typeof(byte[]) ? DbType.Binary : DbType.String;
                    default: return DbType.String;
                }
            }

            private static List<object> Items(object value)
            {
                if (value == null)
                {
                    return new List<object>();
                }
                if (value is IEnumerable && !(value is string))
                {
                    return ((IEnumerable)value).Cast<object>().Where(o => o != null).ToList();
                }
                return new List<object> { value };
            }
        }
    }
}
