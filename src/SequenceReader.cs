/*
 * Hands out primary-key values for ORM data entities, and creates, checks and advances the per-key
 * database objects behind them on MySQL, Oracle, PostgreSQL and SQL Server. AutoSetPrimaryKey
 * walks the entities, resolves a sequence key from attributes or the type name, and fills only
 * empty keys with a batch from GetSequence, which dispatches first on the key type and then on
 * Context.DatabaseType. Integer keys come from an object named by swapping a leading t_ for Z_ (z_
 * on PostgreSQL): a one-row counter table on MySQL, a native sequence on Oracle and PostgreSQL, an
 * identity table on SQL Server. When a draw fails with the error code checked there, the object is
 * created once, seeded one past the larger of the owning table's key maximum and 100000, and the
 * draw is retried. Repair methods push an existing sequence past the table maximum unless the key
 * is in a per-database no-repair list held in static state; string keys come from a remote id
 * service and Guid keys from SequentialGuid.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.MC.ServiceFacade.KDServiceClient;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
  /// <summary>
  /// Each instance is bound to one Context, which picks the database dialect and the DBId used for
  /// the no-repair cache. The cache and the creation lock are static, so they are shared by every
  /// instance in the process.
  /// </summary>
  public class SequenceReader : AppServerObject
  {
    /// <summary>
    /// Matches the 100000 floor that the table-maximum lookups below return whenever no usable
    /// maximum is found.
    /// </summary>
    private const int SYSTEM_MAX_VALUE = 100000;
    /// <summary>
    /// Maps a database id (Context.DBId) to the table names whose sequences must not be repaired.
    /// It is filled lazily by GetSequenceNoRepairTables and read by IsNoRepairTable.
    /// </summary>
    private static ConcurrentDictionary<string, ConcurrentBag<string>> _dctSequenceNoRepairTables;
    /// <summary>
    /// Serializes sequence creation among threads of this process. Each creator repeats its
    /// existence check inside the lock, so a second thread returns instead of creating the same
    /// object again.
    /// </summary>
    private static object lockObject = new object();
    /// <summary>
    /// Only Oracle sequence creation reads this: 0 produces NOCACHE, and any other value becomes
    /// the CACHE size.
    /// </summary>
    private readonly int _oracleSeqUseCacheCnt = 500;

    public SequenceReader(Context ctx)
      : base(ctx)
    {
    }

    /// <summary>
    /// A negative cache count is rejected here, so AutoCreateOracleSequence only ever sees 0
    /// (NOCACHE) or a positive CACHE size.
    /// </summary>
    public SequenceReader(Context ctx, int oracleSeqUseCacheCnt)
      : base(ctx)
    {
      if (oracleSeqUseCacheCnt < 0)
        throw new Exception("oracleSeqUseCacheCnt value Is a positive number");
      this._oracleSeqUseCacheCnt = oracleSeqUseCacheCnt;
    }

    /// <summary>
    /// Casts and forwards to the IEnumerable overload; the cast is needed because DynamicObjectType
    /// is passed as its IDataEntityType interface.
    /// </summary>
    public void AutoSetPrimaryKey(DynamicObject[] obj, DynamicObjectType dynamicObjectType)
    {
      this.AutoSetPrimaryKey((IEnumerable<object>) obj, (IDataEntityType) dynamicObjectType);
    }

    /// <summary>
    /// For each entity type met during the walk, reads the primary key's CLR type and calls
    /// SetPrimaryKey with a matching generator and an "is empty" test: 0 for int and long, null or
    /// empty for string, Guid.Empty for Guid. Types without a primary key are skipped, and any
    /// other key type throws.
    /// </summary>
    public void AutoSetPrimaryKey(IEnumerable<object> obj, IDataEntityType entityType)
    {
      // The walker callback receives one entity type together with its entities; the trailing true
      // is passed through to OrmUtils as given, so nested entity collections are reached through
      // the same callback.
      OrmUtils.DataEntityWalker(obj, entityType, (DataEntityWalkerCallback) (e =>
      {
        ISimpleProperty primaryKey = e.DataEntityType.PrimaryKey;
        if (primaryKey == null)
          return;
        // The int and long generators differ only in element type. Each may draw twice when the
        // first batch looks like it came from a freshly seeded sequence.
        if (primaryKey.PropertyType == typeof (int))
          this.SetPrimaryKey<int>(e.DataEntities, primaryKey, SequenceReader.GetSequenceName(e.DataEntityType), (key, count) =>
          {
            IEnumerable<int> sequence = this.GetSequence(key, count);
            // 100001 is one past the 100000 floor, the value a sequence is seeded with when no
            // table maximum was found. If that value comes back while the key's table already
            // holds rows, the sequence is pushed past the table's maximum for the current dialect
            // before the values are used.
            if (sequence.FirstOrDefault<int>() == 100001 && this.ExistRecodes(key))
            {
              if (this.Context.DatabaseType == DatabaseType.SqlServer)
              {
                string sqlServerSequenceTable = SequenceReader.GetSqlServerSequenceTableByKey(key);
                this.RepairSqlMaxValue(sqlServerSequenceTable, key, 100001L);
              }
              else if (this.Context.DatabaseType == DatabaseType.PostgreSQL)
              {
                string sequenceNameByKey = this.GetPostgreSQLSequenceNameByKey(key);
                this.RepairPostgreSQLMaxValue(sequenceNameByKey, key, 100001L);
              }
              else if (this.Context.DatabaseType == DatabaseType.MySql)
              {
                string tableByKey = SequenceReader.GetMySQLSequenceTableByKey(key);
                this.RepairMySQLMaxValue(tableByKey, key, 100001L);
              }
              else
              {
                string sequenceNameByKey = this.GetOracleSequenceNameByKey(key);
                this.RepairOracleMaxValue(sequenceNameByKey, key, 100001L);
              }
              // The first batch is discarded and a fresh batch of the same size is drawn from the
              // repaired sequence, so the entities never receive the values that could collide
              // with existing rows.
              sequence = this.GetSequence(key, count);
            }
            return sequence;
          }, value => value == 0);
        else if (primaryKey.PropertyType == typeof (long))
        {
          // Same flow as the int branch, but values come from GetSequence<long>; the repair still
          // starts from the 100001 threshold.
          IEnumerable<object> dataEntities = e.DataEntities;
          ISimpleProperty pkProperty = primaryKey;
          string sequenceName = SequenceReader.GetSequenceName(e.DataEntityType);
          Func<string, int, IEnumerable<long>> pkCreate = (key, count) =>
          {
            IEnumerable<long> sequence = this.GetSequence<long>(key, count);
            if (sequence.FirstOrDefault<long>() == 100001L && this.ExistRecodes(key))
            {
              if (this.Context.DatabaseType == DatabaseType.SqlServer)
              {
                string sqlServerSequenceTable = SequenceReader.GetSqlServerSequenceTableByKey(key);
                this.RepairSqlMaxValue(sqlServerSequenceTable, key, 100001L);
              }
              else if (this.Context.DatabaseType == DatabaseType.PostgreSQL)
              {
                string sequenceNameByKey = this.GetPostgreSQLSequenceNameByKey(key);
                this.RepairPostgreSQLMaxValue(sequenceNameByKey, key, 100001L);
              }
              else if (this.Context.DatabaseType == DatabaseType.MySql)
              {
                string tableByKey = SequenceReader.GetMySQLSequenceTableByKey(key);
                this.RepairMySQLMaxValue(tableByKey, key, 100001L);
              }
              else
              {
                string sequenceNameByKey = this.GetOracleSequenceNameByKey(key);
                this.RepairOracleMaxValue(sequenceNameByKey, key, 100001L);
              }
              sequence = this.GetSequence<long>(key, count);
            }
            return sequence;
          };
          Func<long, bool> defaultValueFunc = value => value == 0L;
          this.SetPrimaryKey<long>(dataEntities, pkProperty, sequenceName, pkCreate, defaultValueFunc);
        }
        else if (primaryKey.PropertyType == typeof (string))
        {
          IEnumerable<object> dataEntities = e.DataEntities;
          ISimpleProperty pkProperty = primaryKey;
          string sequenceName = SequenceReader.GetSequenceName(e.DataEntityType);
          // String keys ignore the sequence key and need no repair check, because
          // GetSequence<string> asks the remote id service for count new ids.
          Func<string, int, IEnumerable<string>> pkCreate = (key, count) => this.GetSequence<string>(key, count);
          Func<string, bool> defaultValueFunc = value => string.IsNullOrEmpty(value);
          this.SetPrimaryKey<string>(dataEntities, pkProperty, sequenceName, pkCreate, defaultValueFunc);
        }
        else if (primaryKey.PropertyType == typeof (Guid))
        {
          IEnumerable<object> dataEntities = e.DataEntities;
          ISimpleProperty pkProperty = primaryKey;
          string sequenceName = SequenceReader.GetSequenceName(e.DataEntityType);
          // Guid keys are produced locally; the sequence key is passed but GetGuidSequence does
          // not use it.
          Func<string, int, IEnumerable<Guid>> pkCreate = (key, count) => this.GetSequence<Guid>(key, count);
          Func<Guid, bool> defaultValueFunc = value => value == Guid.Empty;
          this.SetPrimaryKey<Guid>(dataEntities, pkProperty, sequenceName, pkCreate, defaultValueFunc);
        }
        else
          throw new ApplicationException(ResManager.LoadKDString("不支持的主键数据类型", "002002030002236", SubSystemType.FORM, new object[0]));
      }), true);
    }

    /// <summary>
    /// Makes sure the backing sequence object exists for an entity type with an int or long key,
    /// then recurses into its complex properties. String and Guid keys return before that
    /// recursion, so their nested types are not visited from here.
    /// </summary>
    public void AutoCreateSequenceTable(IDataEntityType entityType)
    {
      ISimpleProperty primaryKey = entityType.PrimaryKey;
      if (primaryKey == null)
        return;
      bool isInt32 = primaryKey.PropertyType == typeof (int);
      // String and Guid keys are generated without a database object, so there is nothing to
      // create for them.
      if (primaryKey.PropertyType == typeof (string) || primaryKey.PropertyType == typeof (Guid))
        return;
      string sequenceName = SequenceReader.GetSequenceName(entityType);
      // A key starting with v_ is treated as a view name, and no sequence is created for it.
      if (sequenceName.StartsWith("v_", StringComparison.InvariantCultureIgnoreCase))
        return;
      // Also skips a key whose "_v_" marker falls at index 1 to 4. Example: "t_v_org" has "_v_" at
      // index 1, so it is skipped; "t_bd_v_x" has it at index 5, so it is not.
      int viewMarkIndex = sequenceName.IndexOf("_v_", StringComparison.OrdinalIgnoreCase);
      if (viewMarkIndex > 0 && viewMarkIndex < 5)
        return;
      switch (this.Context.DatabaseType)
      {
        case DatabaseType.MySql:
          this.AutoCreateMySQLSequenceTable(SequenceReader.GetMySQLSequenceTableByKey(sequenceName), sequenceName, isInt32);
          break;
        case DatabaseType.PostgreSQL:
          this.AutoCreatePostgreSQLSequence(this.GetPostgreSQLSequenceNameByKey(sequenceName), sequenceName, isInt32);
          break;
        case DatabaseType.SqlServer:
          this.AutoCreateSqlServerSequenceTable(SequenceReader.GetSqlServerSequenceTableByKey(sequenceName), sequenceName, isInt32);
          break;
        case DatabaseType.Oracle:
        case DatabaseType.OracleServiceName:
        case DatabaseType.OracleDBName:
          this.AutoCreateOracleSequence(this.GetOracleSequenceNameByKey(sequenceName), sequenceName, isInt32);
          break;
        default:
          throw new SystemException(string.Format(ResManager.LoadKDString("未知的数据库类型{0}，请添加代码支持此数据库类型.", "002002030002239", SubSystemType.FORM, new object[0]), this.Context.DatabaseType));
      }
      // Nested entity types get their own sequence objects, each named from its own attributes or
      // type name.
      foreach (IComplexProperty complexProperty in OrmUtils.GetComplexProperties(entityType.Properties, true))
        this.AutoCreateSequenceTable(complexProperty.ComplexPropertyType);
    }

    /// <summary>
    /// Runs in two passes. The first collects the non-null entities whose key is null or satisfies
    /// defaultValueFunc, and the second draws exactly that many values in one call and assigns them
    /// in collection order. Entities that already have a key keep it and use up no sequence value.
    /// </summary>
    private void SetPrimaryKey<T>(IEnumerable<object> dataEntities, ISimpleProperty pkProperty, string key, Func<string, int, IEnumerable<T>> pkCreate, Func<T, bool> defaultValueFunc)
    {
      T pkValue;
      ForWriteList<object> forWriteList = new ForWriteList<object>();
      foreach (object dataEntity in dataEntities)
      {
        if (dataEntity != null)
        {
          pkValue = (T) pkProperty.GetValue(dataEntity);
          // The null test covers reference-typed keys such as string; value-typed keys rely on
          // defaultValueFunc alone.
          if ((object) pkValue == null || defaultValueFunc(pkValue))
            forWriteList.Add(dataEntity);
        }
      }
      // Nothing is drawn when every key is already set, which also avoids GetSequence's rejection
      // of a count of 0.
      if (forWriteList.Count <= 0)
        return;
      // The generator returns exactly forWriteList.Count values, so each MoveNext here lines up
      // one new value with one entity. Example: three entities with key 0 receive values n, n+1
      // and n+2 in the order they were found.
      IEnumerator<T> enumerator = pkCreate(key, forWriteList.Count).GetEnumerator();
      foreach (object dataEntity in forWriteList)
      {
        enumerator.MoveNext();
        pkProperty.SetValue(dataEntity, enumerator.Current);
      }
    }

    /// <summary>
    /// Picks the sequence key by precedence: the Key of a SequenceAttribute, then a non-empty Alias
    /// from DataEntityTypeAttribute, then the metadata Name. An empty alias falls through to the
    /// name.
    /// </summary>
    private static string GetSequenceName(IDataEntityType dt)
    {
      object[] customAttributes = ((ICustomAttributeProvider) dt).GetCustomAttributes(typeof (SequenceAttribute), true);
      if (customAttributes != null && customAttributes.Length > 0)
        return ((SequenceAttribute) customAttributes[0]).Key;
      customAttributes = ((ICustomAttributeProvider) dt).GetCustomAttributes(typeof (DataEntityTypeAttribute), true);
      if (customAttributes != null && customAttributes.Length > 0)
      {
        string alias = ((DataEntityTypeAttribute) customAttributes[0]).Alias;
        if (!string.IsNullOrEmpty(alias))
          return alias;
      }
      return ((IMetadata) dt).Name;
    }

    /// <summary>
    /// Receives the sequence key and uses it directly as the table name. It returns true when the
    /// query yields a row whose first column parses to a positive int, and false when there is no
    /// row.
    /// </summary>
    private bool ExistRecodes(string tableName)
    {
      // The table name is concatenated into the SQL, so it must be a plain identifier.
      string sql = " Select top 1 1 From " + tableName;
      using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, sql))
      {
        if (dataReader.Read())
          return int.Parse(dataReader[0].ToString()) > 0;
        return false;
      }
    }

    public IEnumerable<int> GetSequence(string key, int count)
    {
      return this.GetSequence<int>(key, count);
    }

    // One value of a sequence that needs no key (string or Guid).
    public IEnumerable<T> GetSequence<T>()
    {
      return this.GetSequence<T>(null, 1);
    }

    /// <summary>
    /// Rejects a count of 0 or less before dispatching. int and long need a non-empty key because
    /// it names the database sequence, while string and Guid accept a null key. Any other T throws
    /// NotImplementedException.
    /// </summary>
    public IEnumerable<T> GetSequence<T>(string key, int count)
    {
      if (count <= 0)
        throw new ArgumentOutOfRangeException(nameof (count));
      Type type = typeof (T);
      if (type == typeof (int))
      {
        if (string.IsNullOrEmpty(key))
          throw new ArgumentNullException(nameof (key));
        return (IEnumerable<T>) this.GetInt32Sequence(key, count);
      }
      if (type == typeof (long))
      {
        if (string.IsNullOrEmpty(key))
          throw new ArgumentNullException(nameof (key));
        return (IEnumerable<T>) this.GetInt64Sequence(key, count);
      }
      // Each branch returns the concrete generator cast to IEnumerable<T>; the cast succeeds
      // because T was just checked to be exactly that element type.
      if (type == typeof (string))
        return (IEnumerable<T>) this.GetStringSequence(key, count);
      if (type == typeof (Guid))
        return (IEnumerable<T>) this.GetGuidSequence(key, count);
      throw new NotImplementedException();
    }

    /// <summary>
    /// Lazily yields count new sequential Guids. Nothing is produced until the caller enumerates,
    /// and enumerating the result twice produces different Guids.
    /// </summary>
    private IEnumerable<Guid> GetGuidSequence(string key, int count)
    {
      for (int i = 0; i < count; ++i)
        yield return SequentialGuid.NewGuid();
    }

    /// <summary>
    /// Asks the id service at the configured management-site URL for count ids; key is not used.
    /// </summary>
    private IEnumerable<string> GetStringSequence(string key, int count)
    {
      ObjectIdServiceProxy idServiceProxy = new ObjectIdServiceProxy();
      idServiceProxy.HostURL = KDConfiguration.Current.ManagementSiteUrl;
      return idServiceProxy.GenerateNewId(count);
    }

    /// <summary>
    /// Picks the dialect-specific generator for 64-bit values. Each generator converts the raw
    /// database value with Convert.ToInt64, and the bool argument is only forwarded to sequence
    /// creation when a retry is needed.
    /// </summary>
    private IEnumerable<long> GetInt64Sequence(string key, int count)
    {
      switch (this.Context.DatabaseType)
      {
        case DatabaseType.MySql:
          return this.GetMySQLSequence<long>(key, count, true, id => Convert.ToInt64(id));
        case DatabaseType.Oracle:
        case DatabaseType.OracleServiceName:
        case DatabaseType.OracleDBName:
          return this.GetOracleSequence<long>(key, count, false, id => Convert.ToInt64(id));
        case DatabaseType.PostgreSQL:
          return this.GetPostgreSQLSequenceInt64(key, count, false);
        case DatabaseType.SqlServer:
          return this.GetSqlServerSequence<long>(key, count, true, id => Convert.ToInt64(id));
        default:
          throw new SystemException(string.Format(ResManager.LoadKDString("未知的数据库类型{0}，请添加代码支持此数据库类型.", "002002030002239", SubSystemType.FORM, new object[0]), this.Context.DatabaseType));
      }
    }

    /// <summary>
    /// Same dispatch as GetInt64Sequence, converting with Convert.ToInt32, so a sequence value
    /// above int.MaxValue makes the conversion throw.
    /// </summary>
    private IEnumerable<int> GetInt32Sequence(string key, int count)
    {
      switch (this.Context.DatabaseType)
      {
        case DatabaseType.MySql:
          return this.GetMySQLSequence<int>(key, count, true, id => Convert.ToInt32(id));
        case DatabaseType.Oracle:
        case DatabaseType.OracleServiceName:
        case DatabaseType.OracleDBName:
          return this.GetOracleSequence<int>(key, count, true, id => Convert.ToInt32(id));
        case DatabaseType.PostgreSQL:
          return this.GetPostgreSQLSequenceInt32(key, count, true);
        case DatabaseType.SqlServer:
          return this.GetSqlServerSequence<int>(key, count, true, id => Convert.ToInt32(id));
        default:
          throw new SystemException(string.Format(ResManager.LoadKDString("未知的数据库类型{0}，请添加代码支持此数据库类型.", "002002030002239", SubSystemType.FORM, new object[0]), this.Context.DatabaseType));
      }
    }

    /// <summary>
    /// When the object for key exists, repairs it against the table named by key unless that table
    /// is listed in the no-repair cache. When it does not exist, creates it seeded from that
    /// table's maximum. A repair draws and consumes one sequence value.
    /// </summary>
    public void VerifyAndCreateSequence(string key, bool isInt32)
    {
      switch (this.Context.DatabaseType)
      {
        case DatabaseType.MySql:
          string mySqlSequenceTable = SequenceReader.GetMySQLSequenceTableByKey(key);
          if (this.HasMySQLSequenceTable(mySqlSequenceTable))
          {
            // A listed table leaves its existing sequence exactly as it is.
            if (this.IsNoRepairTable(key))
              break;
            this.RepairMySQLSequence(key, mySqlSequenceTable, key, isInt32);
            break;
          }
          this.AutoCreateMySQLSequenceTable(mySqlSequenceTable, key, isInt32);
          break;
        case DatabaseType.Oracle:
        case DatabaseType.OracleServiceName:
        case DatabaseType.OracleDBName:
          string oracleSequenceName = this.GetOracleSequenceNameByKey(key);
          if (this.HasOracleSequence(oracleSequenceName))
          {
            if (this.IsNoRepairTable(key))
              break;
            this.RepairOracleSequence(key, oracleSequenceName, key, isInt32);
            break;
          }
          this.AutoCreateOracleSequence(oracleSequenceName, key, isInt32);
          break;
        case DatabaseType.PostgreSQL:
          string postgreSqlSequenceName = this.GetPostgreSQLSequenceNameByKey(key);
          if (this.HasPostgreSQLSequence(postgreSqlSequenceName))
          {
            if (this.IsNoRepairTable(key))
              break;
            this.RepairPostgreSQLSequence(key, postgreSqlSequenceName, key, isInt32);
            break;
          }
          this.AutoCreatePostgreSQLSequence(postgreSqlSequenceName, key, isInt32);
          break;
        case DatabaseType.SqlServer:
          string sqlServerSequenceTable = SequenceReader.GetSqlServerSequenceTableByKey(key);
          if (this.HasSqlServerSequenceTable(sqlServerSequenceTable))
          {
            if (this.IsNoRepairTable(key))
              break;
            this.RepairSqlServerSequence(key, sqlServerSequenceTable, key, isInt32);
            break;
          }
          this.AutoCreateSqlServerSequenceTable(sqlServerSequenceTable, key, isInt32);
          break;
        default:
          throw new SystemException(string.Format(ResManager.LoadKDString("未知的数据库类型{0}，请添加代码支持此数据库类型.", "002002030002239", SubSystemType.FORM, new object[0]), this.Context.DatabaseType));
      }
    }

    /// <summary>
    /// Reports whether the dialect's sequence object for key exists, without creating it.
    /// </summary>
    public bool HasSequenceByKey(string key)
    {
      switch (this.Context.DatabaseType)
      {
        case DatabaseType.MySql:
          return this.HasMySQLSequenceTable(SequenceReader.GetMySQLSequenceTableByKey(key));
        case DatabaseType.Oracle:
        case DatabaseType.OracleServiceName:
        case DatabaseType.OracleDBName:
          return this.HasOracleSequence(this.GetOracleSequenceNameByKey(key));
        case DatabaseType.PostgreSQL:
          return this.HasPostgreSQLSequence(this.GetPostgreSQLSequenceNameByKey(key));
        case DatabaseType.SqlServer:
          return this.HasSqlServerSequenceTable(SequenceReader.GetSqlServerSequenceTableByKey(key));
        default:
          throw new SystemException(string.Format(ResManager.LoadKDString("未知的数据库类型{0}，请添加代码支持此数据库类型.", "002002030002239", SubSystemType.FORM, new object[0]), this.Context.DatabaseType));
      }
    }

    /// <summary>
    /// Returns the object name that backs key in the current dialect; only PostgreSQL lower-cases
    /// it.
    /// </summary>
    public string GetSequenceNameByKey(string key)
    {
      switch (this.Context.DatabaseType)
      {
        case DatabaseType.MySql:
          return SequenceReader.GetMySQLSequenceTableByKey(key);
        case DatabaseType.Oracle:
        case DatabaseType.OracleServiceName:
        case DatabaseType.OracleDBName:
          return this.GetOracleSequenceNameByKey(key);
        case DatabaseType.PostgreSQL:
          return this.GetPostgreSQLSequenceNameByKey(key);
        case DatabaseType.SqlServer:
          return SequenceReader.GetSqlServerSequenceTableByKey(key);
        default:
          throw new SystemException(string.Format(ResManager.LoadKDString("未知的数据库类型{0}，请添加代码支持此数据库类型.", "002002030002239", SubSystemType.FORM, new object[0]), this.Context.DatabaseType));
      }
    }

    /// <summary>
    /// Creates the counter table Z_xxx with a single row that holds the last value handed out. The
    /// row is set to one past the owning table's maximum (at least 100001), and creation runs under
    /// the static lock and only if the table is still missing.
    /// </summary>
    private void AutoCreateMySQLSequenceTable(string seqName, string tableName, bool isInt32)
    {
      if (string.IsNullOrEmpty(tableName))
        throw new ArgumentNullException(tableName);
      // Names longer than 30 characters are rejected before any SQL runs.
      if (seqName.Length > 30)
        throw new ApplicationException(string.Format(ResManager.LoadKDString("哦，真糟糕，为表{0}建立的序列表时发现表名称太长了（超过了30个字符），尝试在BOS设计器中修订表名称。", "002002030002248", SubSystemType.FORM, new object[0]), tableName));
      lock (SequenceReader.lockObject)
      {
        if (this.HasMySQLSequenceTable(seqName))
          return;
        // Example: if the owning table's largest key is 250000, the counter row starts at 250001;
        // if the table is empty or missing, it starts at 100001.
        long mySqlTableMaxSeq = this.GetMySQLTableMaxSeq(tableName);
        long _seqValue = mySqlTableMaxSeq + 1L;
        string _sql = string.Format("/*dialect*/ CREATE TABLE {0}(Id bigint NOT NULL) ", seqName);
        // RequiresNew commits the table and its seed row independently of any ambient transaction,
        // so a caller that rolls back does not undo the creation.
        using (KDTransactionScope kdTransactionScope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
        {
          try
          {
            DBUtils.Execute(this.Context, _sql);
            _sql = string.Format("INSERT INTO {0} VALUES ({1});", seqName, _seqValue);
            DBUtils.Execute(this.Context, _sql);
          }
          catch (Exception)
          {
            throw;
          }
          kdTransactionScope.Complete();
        }
      }
    }

    /// <summary>
    /// Draws one value (consuming it) to learn the counter's position, then passes that value plus
    /// one to RepairMySQLMaxValue.
    /// </summary>
    private void RepairMySQLSequence(string key, string seqName, string tableName, bool isInt32)
    {
      long _seqValue;
      if (isInt32)
        _seqValue = (long) this.GetMySQLSequence<int>(key, 1, true, p => Convert.ToInt32(p)).First<int>();
      else
        _seqValue = this.GetMySQLSequence<long>(key, 1, true, p => Convert.ToInt64(p)).First<long>();
      long nextValue = _seqValue + 1L;
      this.RepairMySQLMaxValue(seqName, tableName, nextValue);
    }

    /// <summary>
    /// Does nothing while seqValue is already above the owning table's maximum. Otherwise it
    /// updates the counter row through LAST_INSERT_ID by adding the table maximum plus one to the
    /// stored Id.
    /// </summary>
    private void RepairMySQLMaxValue(string seqName, string tableName, long seqValue)
    {
      long tableMaxSeq = this.GetMySQLTableMaxSeq(tableName);
      if (seqValue > tableMaxSeq)
        return;
      long increment = tableMaxSeq + 1L;
      string sql = string.Format("/*dialect*/ UPDATE {0} SET Id=LAST_INSERT_ID(Id+{1});", seqName, increment);
      DBUtils.Execute(this.Context, sql);
    }

    /// <summary>
    /// Returns the owning table's largest key value, with 100000 as a floor. The floor is returned
    /// for an empty name, a missing table, no key column, a null maximum or a value that does not
    /// convert to long. Example: a maximum of 42 gives 100000, and a maximum of 250000 gives
    /// 250000.
    /// </summary>
    private long GetMySQLTableMaxSeq(string tableName)
    {
      if (string.IsNullOrEmpty(tableName))
        return 100000;
      if (!this.HasMySQLTable(tableName))
        return 100000;
      // Takes the first column listed for the table in KEY_COLUMN_USAGE as the key column; its
      // name is then formatted into the MAX query.
      string pkColumnSql = "/*dialect*/ SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE  \r\n                                           WHERE TABLE_NAME=?tableName";
      object pkColumnName = DBUtils.ExecuteScalar(this.Context, pkColumnSql, new List<SqlParam>()
      {
        new SqlParam("?tableName", DbType.String, tableName)
      });
      if (pkColumnName == DBNull.Value || pkColumnName == null)
        return 100000;
      string maxSeqSql = string.Format("/*dialect*/ select max(t.{0}) from {1} t", pkColumnName, tableName);
      object maxSeqValue = DBUtils.ExecuteScalar(this.Context, maxSeqSql);
      if (maxSeqValue == DBNull.Value || maxSeqValue == null)
        return 100000;
      long maxSeq = 100000;
      // A conversion failure keeps the 100000 default instead of throwing.
      try
      {
        maxSeq = Convert.ToInt64(maxSeqValue);
      }
      catch
      {
      }
      return Math.Max(maxSeq, 100000L);
    }

    private bool HasMySQLSequenceTable(string seqName)
    {
      return this.HasMySQLTable(seqName);
    }

    /// <summary>
    /// The check is limited to the current schema, so tables with the same name in other schemas do
    /// not count.
    /// </summary>
    private bool HasMySQLTable(string tableName)
    {
      string sql = "/*dialect*/ Select Count(*) From INFORMATION_SCHEMA.TABLES Where TABLE_SCHEMA = SCHEMA() And TABLE_NAME=?A";
      return Convert.ToDecimal(DBUtils.ExecuteScalar(this.Context, sql, new List<SqlParam>()
      {
        new SqlParam("?A", DbType.String, tableName)
      })) > 0M;
    }

    /// <summary>
    /// Maps a key to its counter table: a leading t_ (any case) is replaced with Z_, and any other
    /// key gets Z_ prefixed. Example: "T_BD_MATERIAL" becomes "Z_BD_MATERIAL", and "ORG" becomes
    /// "Z_ORG".
    /// </summary>
    public static string GetMySQLSequenceTableByKey(string tableName)
    {
      if (tableName.StartsWith("t_", StringComparison.OrdinalIgnoreCase))
        return "Z_" + tableName.Substring(2);
      return "Z_" + tableName;
    }

    /// <summary>
    /// Reserves count consecutive values with a single atomic update of the counter row, then
    /// rebuilds the range from the new top value. On the error code checked below it creates the
    /// counter table once and retries; any other failure, or a second failure, is rethrown.
    /// </summary>
    private IEnumerable<T> GetMySQLSequence<T>(string key, int count, bool isInt32, Func<object, T> convertFunc)
    {
      string tableName = SequenceReader.GetMySQLSequenceTableByKey(key);
      // LAST_INSERT_ID(expr) both stores id+count and makes that value the session's
      // LAST_INSERT_ID, so the following SELECT returns the new top of the reserved block without
      // a second read of the table.
      string seqSql = string.Format("/*dialect*/ UPDATE {0} SET id=LAST_INSERT_ID(id+{1});\r\n                                        SELECT LAST_INSERT_ID();\r\n            ", tableName, count);
      bool canRetry = true;
      T[] sequenceValues = new T[count];
      while (true)
      {
        try
        {
          long seq = 0;
          // The scope is completed, so the reservation commits even if the caller's transaction
          // later rolls back, and the same numbers are not handed out twice.
          using (KDTransactionScope kdTransactionScope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
          {
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, seqSql, true))
            {
              // Reads every row so that seq ends with the last value returned, which is the SELECT
              // LAST_INSERT_ID() result.
              while (dataReader.Read())
                seq = Convert.ToInt64(dataReader.GetValue(0));
              dataReader.Close();
            }
            kdTransactionScope.Complete();
          }
          // Fills the array backwards from the top. Example: the stored id is 100005 and count is
          // 3, the update sets it to 100008, and the array becomes [100006, 100007, 100008].
          for (int index = 0; index < count; ++index)
            sequenceValues[count - index - 1] = convertFunc(seq - (long) index);
          return sequenceValues;
        }
        catch (KDExceptionDatabase ex)
        {
          if (ex.InnerException is DbException)
          {
            if (canRetry && ((DbException) ex.InnerException).ErrorCode == -2147467259)
            {
              canRetry = false;
              this.AutoCreateMySQLSequenceTable(tableName, key, isInt32);
              continue;
            }
            canRetry = false;
          }
          throw;
        }
        catch (DbException ex)
        {
          if (canRetry && ex.ErrorCode == -2147467259)
          {
            canRetry = false;
            this.AutoCreateMySQLSequenceTable(tableName, key, isInt32);
            continue;
          }
          canRetry = false;
          throw;
        }
      }
    }

    /// <summary>
    /// Same mapping as the MySQL and SQL Server names; the result is not upper-cased here because
    /// HasOracleSequence does that when querying.
    /// </summary>
    private string GetOracleSequenceNameByKey(string key)
    {
      if (key.StartsWith("t_", StringComparison.OrdinalIgnoreCase))
        return "Z_" + key.Substring(2);
      return "Z_" + key;
    }

    /// <summary>
    /// Compares against user_sequences using the upper-cased name, because Oracle stores unquoted
    /// identifiers in upper case. Only sequences owned by the current schema are seen.
    /// </summary>
    private bool HasOracleSequence(string seqName)
    {
      string sql = "/*dialect*/ Select Count(*) From user_sequences Where Sequence_Name = :A";
      return Convert.ToDecimal(DBUtils.ExecuteScalar(this.Context, sql, new List<SqlParam>()
      {
        new SqlParam(":A", DbType.String, seqName.ToUpperInvariant())
      })) > 0M;
    }

    /// <summary>
    /// Draws count values from the Oracle sequence in one round trip and stores them in the order
    /// the rows arrive. On the checked error code it creates the sequence once and retries.
    /// </summary>
    private IEnumerable<T> GetOracleSequence<T>(string key, int count, bool isInt32, Func<Decimal, T> convertFunc)
    {
      string sequenceName = this.GetOracleSequenceNameByKey(key);
      // CONNECT BY LEVEL<=:count generates count rows from dual, and each row evaluates nextval,
      // so count=3 returns three distinct sequence values.
      string _sql = string.Format("/*dialect*/ Select  {0}.nextval as fkey From dual CONNECT BY LEVEL<=:count", sequenceName);
      bool canRetry = true;
      T[] sequenceValues = new T[count];
      while (true)
      {
        try
        {
          int index = 0;
          SqlParam sqlParam = new SqlParam(":count", DbType.Int32, count);
          // Suppress runs the draw outside any ambient transaction.
          using (new KDTransactionScope(TransactionScopeOption.Suppress))
          {
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, _sql, sqlParam))
            {
              // Oracle returns NUMBER, which is read as decimal and then narrowed by convertFunc
              // to int or long.
              while (dataReader.Read())
              {
                sequenceValues[index] = convertFunc(DBReaderUtils.GetValue<Decimal>(dataReader, 0));
                ++index;
              }
              dataReader.Close();
            }
          }
          return sequenceValues;
        }
        catch (KDExceptionDatabase ex)
        {
          if (ex.InnerException is DbException)
          {
            if (canRetry && ((DbException) ex.InnerException).ErrorCode == -2147467259)
            {
              canRetry = false;
              this.AutoCreateOracleSequence(sequenceName, key, isInt32);
              continue;
            }
            canRetry = false;
          }
          throw;
        }
        catch (DbException ex)
        {
          if (canRetry && ex.ErrorCode == -2147467259)
          {
            canRetry = false;
            this.AutoCreateOracleSequence(sequenceName, key, isInt32);
            continue;
          }
          canRetry = false;
          throw;
        }
      }
    }

    /// <summary>
    /// Creates the Oracle sequence under the static lock when it does not exist yet. MINVALUE and
    /// START WITH are both set to one past the owning table's maximum, so the first nextval is at
    /// least 100001.
    /// </summary>
    private void AutoCreateOracleSequence(string seqName, string tableName, bool isInt32)
    {
      if (seqName.Length > 30)
        throw new ApplicationException(string.Format(ResManager.LoadKDString("哦，真糟糕，为表{0}建立的序列{1}时发现表名称太长了（超过了30个字符），尝试在BOS设计器中修订表名称。", "002002030002242", SubSystemType.FORM, new object[0]), tableName, seqName));
      lock (SequenceReader.lockObject)
      {
        if (this.HasOracleSequence(seqName))
          return;
        long tableMaxSeq = this.GetOracleTableMaxSeq(tableName);
        long _seqValue = tableMaxSeq + 1L;
        string sql;
        // The instance's cache count decides the clause: 0 gives NOCACHE, and any positive value
        // gives CACHE with that size (500 by default).
        if (this._oracleSeqUseCacheCnt == 0)
          sql = string.Format("/*dialect*/ CREATE SEQUENCE {0}\r\n                                MINVALUE {1}\r\n                                START WITH {1}\r\n                                INCREMENT BY 1\r\n                                NOCACHE", seqName, _seqValue);
        else
          sql = string.Format("/*dialect*/ CREATE SEQUENCE {0}\r\n                                MINVALUE {1}\r\n                                START WITH {1}\r\n                                INCREMENT BY 1\r\n                                CACHE {2}", seqName, _seqValue, this._oracleSeqUseCacheCnt);
        try
        {
          DBUtils.Execute(this.Context, sql);
        }
        catch
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Draws one value to learn where the sequence stands, consuming it, then repairs from that
    /// value plus one.
    /// </summary>
    private void RepairOracleSequence(string key, string seqName, string tableName, bool isInt32)
    {
      long _seqValue;
      if (isInt32)
        _seqValue = (long) this.GetOracleSequence<int>(key, 1, true, p => Convert.ToInt32(p)).First<int>();
      else
        _seqValue = this.GetOracleSequence<long>(key, 1, true, p => Convert.ToInt64(p)).First<long>();
      long nextValue = _seqValue + 1L;
      this.RepairOracleMaxValue(seqName, tableName, nextValue);
    }

    /// <summary>
    /// Moves the sequence forward in three steps: temporarily set the increment to the gap, take
    /// one nextval to jump, then restore increment 1. Nothing happens while seqValue is already
    /// above the table maximum.
    /// </summary>
    private void RepairOracleMaxValue(string seqName, string tableName, long seqValue)
    {
      long tableMaxSeq = this.GetOracleTableMaxSeq(tableName);
      if (seqValue > tableMaxSeq)
        return;
      // Example: a table maximum of 150 and a seqValue of 120 give an increment of 31 for the
      // single jump.
      long increment = tableMaxSeq - seqValue + 1L;
      string increaseSql = string.Format("/*dialect*/ alter sequence {0} increment by {1}", seqName, increment);
      DBUtils.Execute(this.Context, increaseSql);
      string jumpSql = string.Format("/*dialect*/ select {0}.nextval from dual", seqName);
      DBUtils.Execute(this.Context, jumpSql);
      // The increment must be restored, or every later nextval would advance by the gap instead of
      // by 1.
      string resetSql = string.Format("/*dialect*/ alter sequence {0} increment by 1", seqName);
      DBUtils.Execute(this.Context, resetSql);
    }

    /// <summary>
    /// Same floor rules as the MySQL lookup, but both the table and its key column are found
    /// through the Oracle dictionary using the upper-cased name.
    /// </summary>
    private long GetOracleTableMaxSeq(string tableName)
    {
      if (string.IsNullOrEmpty(tableName))
        return 100000;
      string sql = "/*dialect*/ Select Count(*) From user_tables Where Table_Name = :A";
      if (Convert.ToDecimal(DBUtils.ExecuteScalar(this.Context, sql, new List<SqlParam>()
      {
        new SqlParam(":A", DbType.String, tableName.ToUpperInvariant())
      })) <= 0M)
        return 100000;
      // Picks the column of the table's 'P' (primary key) constraint; for a multi-column key
      // ExecuteScalar takes the first row returned.
      string pkColumnSql = "/*dialect*/ select b.column_name\r\n                          from user_constraints a, user_cons_columns b\r\n                         where a.table_name = :A\r\n                           AND a.CONSTRAINT_TYPE = 'P'\r\n                           and a.constraint_name = b.constraint_name";
      object pkColumnName = DBUtils.ExecuteScalar(this.Context, pkColumnSql, new List<SqlParam>()
      {
        new SqlParam(":A", DbType.String, tableName.ToUpperInvariant())
      });
      if (pkColumnName == DBNull.Value || pkColumnName == null)
        return 100000;
      string maxSeqSql = string.Format("/*dialect*/ select max(t.{0}) from {1} t", pkColumnName, tableName);
      object maxSeqValue = DBUtils.ExecuteScalar(this.Context, maxSeqSql);
      if (maxSeqValue == DBNull.Value || maxSeqValue == null)
        return 100000;
      long maxSeq = 100000;
      try
      {
        maxSeq = Convert.ToInt64(maxSeqValue);
      }
      catch
      {
      }
      return Math.Max(maxSeq, 100000L);
    }

    /// <summary>
    /// Creates the SQL Server sequence table: a bigint identity seeded one past the owning table's
    /// maximum, a filler int column, and a clustered primary key. The IF NOT EXISTS guard inside
    /// the SQL adds a database-side check to the in-process lock.
    /// </summary>
    private void AutoCreateSqlServerSequenceTable(string seqName, string tableName, bool isInt32)
    {
      if (string.IsNullOrEmpty(tableName))
        throw new ArgumentNullException(tableName);
      if (seqName.Length > 30)
        throw new ApplicationException(string.Format(ResManager.LoadKDString("哦，真糟糕，为表{0}建立的序列表时发现表名称太长了（超过了30个字符），尝试在BOS设计器中修订表名称。", "002002030002248", SubSystemType.FORM, new object[0]), tableName));
      string pkConstraintName;
      // Derives the constraint name from the table name. Example: "Z_BD_MATERIAL" gives
      // "PZ_BD_MATERIAL", and a name without Z_ gets PZ_ prefixed.
      if (seqName.StartsWith("Z_", StringComparison.OrdinalIgnoreCase))
        pkConstraintName = "PZ_" + seqName.Substring(2);
      else
        pkConstraintName = "PZ_" + seqName;
      lock (SequenceReader.lockObject)
      {
        if (this.HasSqlServerSequenceTable(seqName))
          return;
        long tableMaxSeq = this.GetSqlServerTableMaxSeq(tableName);
        long _seqValue = tableMaxSeq + 1L;
        // IDENTITY(seed,1) makes the first inserted row take _seqValue; the Column1 filler exists
        // so rows can be inserted to pull identity values.
        string sql = string.Format("/*dialect*/ \r\n                    IF NOT Exists(SELECT 1 FROM SYSOBJECTS WHERE name = '{0}')\r\n                    BEGIN\r\n                    CREATE TABLE {0}(\r\n                                \t[Id] [bigint] IDENTITY({1},1) NOT NULL,\r\n                                    [Column1] [int] NOT NULL\r\n                     CONSTRAINT [{2}] PRIMARY KEY CLUSTERED \r\n                    (\r\n                    \t[Id] ASC\r\n                    ))\r\n                    END", seqName, _seqValue, pkConstraintName);
        using (KDTransactionScope kdTransactionScope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
        {
          try
          {
            DBUtils.Execute(this.Context, sql);
          }
          catch (Exception)
          {
            throw;
          }
          kdTransactionScope.Complete();
        }
      }
    }

    /// <summary>
    /// Draws one identity value to find the table's position, then repairs from that value plus
    /// one.
    /// </summary>
    private void RepairSqlServerSequence(string key, string seqName, string tableName, bool isInt32)
    {
      long _seqValue;
      if (isInt32)
        _seqValue = (long) this.GetSqlServerSequence<int>(key, 1, true, p => Convert.ToInt32(p)).First<int>();
      else
        _seqValue = this.GetSqlServerSequence<long>(key, 1, true, p => Convert.ToInt64(p)).First<long>();
      long nextValue = _seqValue + 1L;
      this.RepairSqlMaxValue(seqName, tableName, nextValue);
    }

    /// <summary>
    /// When seqValue is not above the table maximum, reseeds the identity of the sequence table to
    /// the maximum plus one with DBCC CHECKIDENT.
    /// </summary>
    private void RepairSqlMaxValue(string seqName, string tableName, long seqValue)
    {
      long tableMaxSeq = this.GetSqlServerTableMaxSeq(tableName);
      if (seqValue > tableMaxSeq)
        return;
      long reseedValue = tableMaxSeq + 1L;
      string sql = string.Format("/*dialect*/ DBCC CHECKIDENT ({0}, RESEED, {1})", seqName, reseedValue);
      DBUtils.Execute(this.Context, sql);
    }

    /// <summary>
    /// Same floor rules as the other dialects; the key column is taken from
    /// INFORMATION_SCHEMA.KEY_COLUMN_USAGE, matched on the table name alone.
    /// </summary>
    private long GetSqlServerTableMaxSeq(string tableName)
    {
      if (string.IsNullOrEmpty(tableName))
        return 100000;
      if (!this.HasSqlServerTable(tableName))
        return 100000;
      string pkColumnSql = "/*dialect*/ SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE  \r\n                                           WHERE TABLE_NAME=@tableName";
      object pkColumnName = DBUtils.ExecuteScalar(this.Context, pkColumnSql, new List<SqlParam>()
      {
        new SqlParam("@tableName", DbType.String, tableName)
      });
      if (pkColumnName == DBNull.Value || pkColumnName == null)
        return 100000;
      string maxSeqSql = string.Format("/*dialect*/ select max(t.{0}) from {1} t", pkColumnName, tableName);
      object maxSeqValue = DBUtils.ExecuteScalar(this.Context, maxSeqSql);
      if (maxSeqValue == DBNull.Value || maxSeqValue == null)
        return 100000;
      long maxSeq = 100000;
      try
      {
        maxSeq = Convert.ToInt64(maxSeqValue);
      }
      catch
      {
      }
      return Math.Max(maxSeq, 100000L);
    }

    private bool HasSqlServerSequenceTable(string seqName)
    {
      return this.HasSqlServerTable(seqName);
    }

    private bool HasSqlServerTable(string tableName)
    {
      // xtype 'U' limits the match to user tables, so views or other objects with the same name
      // are not counted.
      string sql = "/*dialect*/ Select Count(*) From SysObjects Where xtype='U' And Name=@A";
      return Convert.ToDecimal(DBUtils.ExecuteScalar(this.Context, sql, new List<SqlParam>()
      {
        new SqlParam("@A", DbType.String, tableName)
      })) > 0M;
    }

    /// <summary>
    /// Same Z_ mapping as GetMySQLSequenceTableByKey.
    /// </summary>
    public static string GetSqlServerSequenceTableByKey(string tableName)
    {
      if (tableName.StartsWith("t_", StringComparison.OrdinalIgnoreCase))
        return "Z_" + tableName.Substring(2);
      return "Z_" + tableName;
    }

    /// <summary>
    /// Gets count identity values by inserting rows into the sequence table and rolling the inserts
    /// back. The identity counter keeps advancing even though the rows are removed, so the table
    /// stays empty. On the checked error code it creates the table once and retries; more rows than
    /// requested triggers one cleanup and retry.
    /// </summary>
    private IEnumerable<T> GetSqlServerSequence<T>(string key, int count, bool isInt32, Func<object, T> convertFunc)
    {
      string tableName = SequenceReader.GetSqlServerSequenceTableByKey(key);
      // Runs inside a savepoint if the connection already has a transaction, or in a new
      // transaction otherwise, and rolls back on both success and failure, re-raising any error.
      // Up to 100 values come from single-row inserts with SCOPE_IDENTITY saved in a table
      // variable; larger counts lock the table, bulk-insert count rows from a cross join of
      // spt_values, and read back every id in the table.
      string seqSql = string.Format("/*dialect*/ DECLARE @icount INT\r\n                    SET NOCOUNT ON\r\n                    SET @icount=0\r\n                    DECLARE @OutIdTable TABLE (Id BIGINT)\r\n                    DECLARE @lastValue INT\r\n\t\t\t\t\tDECLARE @trancount int\r\n\r\n                    set @trancount=@@TRANCOUNT\r\n\t\t\t\t\r\n                    if @trancount>0\r\n                        save transaction sp\r\n                    else\r\n                        begin transaction\r\n\r\n                begin try\r\n\t\t\t\t\tif @count<=100\r\n\t\t\t\t\t\tbegin\r\n\t\t\t\t\t\tWHILE @icount<@count\r\n\t\t\t\t\t\t\tBEGIN\r\n                        INSERT INTO {0}\r\n                                ( Column1 )\r\n                        VALUES  ( 0  -- Column1 - int\r\n                                );\r\n                        INSERT INTO @OutIdTable\r\n                                ( Id )\r\n\t\t\t\t\t\t\t\tVALUES  (SCOPE_IDENTITY());\r\n                        SET @icount=@icount + 1\r\n\t\t\t\t\t\t\tEND\r\n\t\t\t\t\t\t\tSELECT id FROM @OutIdTable;\r\n\t\t\t\t\t\tend\r\n\t\t\t\t\telse\r\n\t\t\t\t\t\tbegin\r\n\t\t\t\t\t\t\tupdate {0} with(tablock) set Column1=Column1;\r\n\t\t\t\t\t\t\texec sp_executesql N'insert into {0}(column1)\r\n\t\t\t\t\t\t\t\tselect top(@count) 1 from master..spt_values x cross join master..spt_values y  cross join (select top 200 * from master..spt_values) n',N'@count int',@count=@count;\r\n\t\t\t\t\t\t\tselect id from {0} with(tablock);\r\n\t\t\t\t\t\tend\r\n\r\n                    if @trancount>0\r\n                        rollback transaction sp\r\n                    else\r\n                        rollback transaction\r\n                end try\r\n                begin catch\r\n                    if @trancount>0\r\n                        rollback transaction sp\r\n                    else\r\n                        rollback transaction\r\n\r\n                    declare @errmessage nvarchar(4000)\r\n\t                declare @errserverity int\r\n\t                declare @errstate int\r\n\t                select @errmessage=ERROR_MESSAGE(),@errserverity=ERROR_SEVERITY(),@errstate=ERROR_STATE()\r\n\t                raiserror(@errmessage,@errserverity,@errstate)\r\n               end catch\r\n\r\n            ", tableName);
      bool canRetry = true;
      T[] sequenceValues = new T[count];
      while (true)
      {
        try
        {
          // The scope is left uncompleted; the script has already rolled its own inserts back, and
          // only the identity values are kept.
          using (new KDTransactionScope(TransactionScopeOption.RequiresNew))
          {
            int index = 0;
            SqlParam sqlParam = new SqlParam("@count", DbType.Int32, count);
            using (IDataReader dataReader = DBUtils.ExecuteReader(this.Context, seqSql, sqlParam, true))
            {
              while (dataReader.Read())
              {
                sequenceValues[index] = convertFunc(dataReader.GetValue(0));
                ++index;
              }
              dataReader.Close();
            }
          }
          return sequenceValues;
        }
        catch (KDExceptionDatabase ex)
        {
          if (ex.InnerException is DbException)
          {
            if (canRetry && ((DbException) ex.InnerException).ErrorCode == -2146232060)
            {
              canRetry = false;
              this.AutoCreateSqlServerSequenceTable(tableName, key, isInt32);
              continue;
            }
            canRetry = false;
          }
          throw;
        }
        catch (DbException ex)
        {
          if (canRetry && ex.ErrorCode == -2146232060)
          {
            canRetry = false;
            this.AutoCreateSqlServerSequenceTable(tableName, key, isInt32);
            continue;
          }
          canRetry = false;
          throw;
        }
        catch (IndexOutOfRangeException)
        {
          if (canRetry)
          {
            canRetry = false;
            using (KDTransactionScope kdTransactionScope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
            {
              // Deleting all rows does not reset the identity counter, so the retry still receives
              // values above those already issued.
              string sql = string.Format("delete from {0} where 1 = 1;", tableName);
              DBUtils.Execute(this.Context, sql);
              kdTransactionScope.Complete();
            }
            continue;
          }
          throw;
        }
      }
    }

    /// <summary>
    /// Lower-cases the whole key before mapping, because PostgreSQL folds unquoted identifiers to
    /// lower case. Example: "T_BD_MATERIAL" becomes "z_bd_material".
    /// </summary>
    private string GetPostgreSQLSequenceNameByKey(string key)
    {
      string sequenceName;
      string lowerKey = key.ToLowerInvariant();
      if (lowerKey.StartsWith("t_"))
        sequenceName = "z_" + lowerKey.Substring(2);
      else
        sequenceName = "z_" + lowerKey;
      return sequenceName;
    }

    /// <summary>
    /// relkind 'S' restricts the pg_class match to sequences.
    /// </summary>
    private bool HasPostgreSQLSequence(string seqName)
    {
      string sql = "/*dialect*/ Select count(*) from pg_class where relkind = 'S' and relname = :A";
      return Convert.ToDecimal(DBUtils.ExecuteScalar(this.Context, sql, new List<SqlParam>()
      {
        new SqlParam(":A", DbType.String, seqName.ToLowerInvariant())
      })) > 0M;
    }

    /// <summary>
    /// Reserves count consecutive values with nextval followed by setval, then builds the range
    /// from the first value. On the checked error code it creates the sequence once and retries.
    /// </summary>
    private int[] GetPostgreSQLSequenceInt32(string key, int count, bool isInt32)
    {
      string postgreSqlSequenceNameByKey = this.GetPostgreSQLSequenceNameByKey(key);
      // ExecuteScalar returns the result of the first statement, the nextval, while setval moves
      // the sequence to the last reserved value. Example: nextval 500 with count 3 sets the
      // sequence to 502, returns [500, 501, 502], and the next nextval gives 503.
      string _sql = string.Format("/*dialect*/ select nextval('{0}'); select setval('{0}', currval('{0}') + :count -1);", postgreSqlSequenceNameByKey);
      bool canRetry = true;
      int[] sequenceValues = new int[count];
      while (true)
      {
        try
        {
          SqlParam sqlParam = new SqlParam(":count", DbType.Int32, count);
          // Suppress runs the draw outside any ambient transaction.
          using (new KDTransactionScope(TransactionScopeOption.Suppress))
          {
            int firstValue = Convert.ToInt32(DBUtils.ExecuteScalar(this.Context, _sql, new List<SqlParam>()
            {
              sqlParam
            }));
            for (int index = 0; index < count; ++index)
              sequenceValues[index] = firstValue + index;
          }
          return sequenceValues;
        }
        catch (KDExceptionDatabase ex)
        {
          if (ex.InnerException is DbException)
          {
            if (canRetry && ((DbException) ex.InnerException).ErrorCode == -2147467259)
            {
              canRetry = false;
              this.AutoCreatePostgreSQLSequence(postgreSqlSequenceNameByKey, key, isInt32);
              continue;
            }
            canRetry = false;
          }
          throw;
        }
        catch (DbException ex)
        {
          if (canRetry && ex.ErrorCode == -2147467259)
          {
            canRetry = false;
            this.AutoCreatePostgreSQLSequence(postgreSqlSequenceNameByKey, key, isInt32);
            continue;
          }
          canRetry = false;
          throw;
        }
      }
    }

    /// <summary>
    /// Same block reservation as GetPostgreSQLSequenceInt32, returned as long values.
    /// </summary>
    private long[] GetPostgreSQLSequenceInt64(string key, int count, bool isInt32)
    {
      string postgreSqlSequenceNameByKey = this.GetPostgreSQLSequenceNameByKey(key);
      string _sql = string.Format("/*dialect*/ select nextval('{0}'); select setval('{0}', currval('{0}') + :count -1);", postgreSqlSequenceNameByKey);
      bool canRetry = true;
      long[] sequenceValues = new long[count];
      while (true)
      {
        try
        {
          SqlParam sqlParam = new SqlParam(":count", DbType.Int32, count);
          using (new KDTransactionScope(TransactionScopeOption.Suppress))
          {
            long firstValue = Convert.ToInt64(DBUtils.ExecuteScalar(this.Context, _sql, new List<SqlParam>()
            {
              sqlParam
            }));
            for (int index = 0; index < count; ++index)
              sequenceValues[index] = firstValue + (long) index;
          }
          return sequenceValues;
        }
        catch (KDExceptionDatabase ex)
        {
          if (ex.InnerException is DbException)
          {
            if (canRetry && ((DbException) ex.InnerException).ErrorCode == -2147467259)
            {
              canRetry = false;
              this.AutoCreatePostgreSQLSequence(postgreSqlSequenceNameByKey, key, isInt32);
              continue;
            }
            canRetry = false;
          }
          throw;
        }
        catch (DbException ex)
        {
          if (canRetry && ex.ErrorCode == -2147467259)
          {
            canRetry = false;
            this.AutoCreatePostgreSQLSequence(postgreSqlSequenceNameByKey, key, isInt32);
            continue;
          }
          canRetry = false;
          throw;
        }
      }
    }

    /// <summary>
    /// Creates the PostgreSQL sequence under the static lock when it is still missing, with
    /// MINVALUE and START set to one past the owning table's maximum.
    /// </summary>
    private void AutoCreatePostgreSQLSequence(string seqName, string tableName, bool isInt32)
    {
      if (seqName.Length > 30)
        throw new ApplicationException(string.Format(ResManager.LoadKDString("哦，真糟糕，为表{0}建立的序列{1}时发现表名称太长了（超过了30个字符），尝试在BOS设计器中修订表名称。", "002002030002242", SubSystemType.FORM, new object[0]), tableName, seqName));
      lock (SequenceReader.lockObject)
      {
        if (this.HasPostgreSQLSequence(seqName))
          return;
        long postgreSqlTableMaxSeq = this.GetPostgreSQLTableMaxSeq(tableName);
        long _seqValue = postgreSqlTableMaxSeq + 1L;
        // The cache size is fixed at 500 here; the Oracle cache setting of this instance does not
        // apply.
        string sql = string.Format("/*dialect*/ CREATE SEQUENCE {0}\r\n                                INCREMENT 1\r\n                                MINVALUE {1}\r\n                                START {1}\r\n                                CACHE 500", seqName, _seqValue);
        try
        {
          DBUtils.Execute(this.Context, sql);
        }
        catch
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Draws one value to find the sequence's position, consuming it, then repairs from that value
    /// plus one.
    /// </summary>
    private void RepairPostgreSQLSequence(string key, string seqName, string tableName, bool isInt32)
    {
      long _seqValue;
      if (isInt32)
        _seqValue = (long) this.GetPostgreSQLSequenceInt32(key, 1, true).First<int>();
      else
        _seqValue = this.GetPostgreSQLSequenceInt64(key, 1, false).First<long>();
      long nextValue = _seqValue + 1L;
      this.RepairPostgreSQLMaxValue(seqName, tableName, nextValue);
    }

    /// <summary>
    /// Leaves the sequence alone while seqValue is above the table maximum; otherwise sets it to
    /// the maximum plus one.
    /// </summary>
    private void RepairPostgreSQLMaxValue(string seqName, string tableName, long seqValue)
    {
      long sequenceTableMaxSeq = this.GetPostgreSQLTableMaxSeq(tableName);
      if (seqValue > sequenceTableMaxSeq)
        return;
      long newValue = sequenceTableMaxSeq + 1L;
      // setval with its default flag marks the value as already used, so the next nextval returns
      // the maximum plus two.
      string _sql = string.Format("/*dialect*/ select nextval('{0}'); select setval('{0}', {1})", seqName, newValue);
      DBUtils.Execute(this.Context, _sql);
    }

    /// <summary>
    /// Same floor rules as the other dialects, using pg_class for existence and pg_constraint for
    /// the primary-key column, both matched on the lower-cased name.
    /// </summary>
    private long GetPostgreSQLTableMaxSeq(string tableName)
    {
      if (string.IsNullOrEmpty(tableName))
        return 100000;
      string sql = "/*dialect*/ select Count(*) from pg_class where relname = :A";
      if (Convert.ToDecimal(DBUtils.ExecuteScalar(this.Context, sql, new List<SqlParam>()
      {
        new SqlParam(":A", DbType.String, tableName.ToLowerInvariant())
      })) <= 0M)
        return 100000;
      // conkey[1] picks the first column of the primary-key constraint, so only that column's
      // maximum is used for a composite key.
      string pkColumnSql = "/*dialect*/ select pg_attribute.attname\r\n                        from pg_constraint  \r\n                        inner join pg_class on pg_constraint.conrelid = pg_class.oid \r\n                        inner join pg_attribute on pg_attribute.attrelid = pg_class.oid and  pg_attribute.attnum = pg_constraint.conkey[1] \r\n                        where pg_class.relname = :A and pg_constraint.contype='p'";
      object pkColumnName = DBUtils.ExecuteScalar(this.Context, pkColumnSql, new List<SqlParam>()
      {
        new SqlParam(":A", DbType.String, tableName.ToLowerInvariant())
      });
      if (pkColumnName == DBNull.Value || pkColumnName == null)
        return 100000;
      string maxSeqSql = string.Format("/*dialect*/ select max(t.{0}) from {1} t", pkColumnName, tableName);
      object maxSeqValue = DBUtils.ExecuteScalar(this.Context, maxSeqSql);
      if (maxSeqValue == DBNull.Value || maxSeqValue == null)
        return 100000;
      long maxSeq = 100000;
      try
      {
        maxSeq = Convert.ToInt64(maxSeqValue);
      }
      catch
      {
      }
      return Math.Max(maxSeq, 100000L);
    }

    /// <summary>
    /// Builds the no-repair table list for ctx.DBId from the form ids stored in
    /// T_BAS_SEQUNCENOREPAIRFORMS and stores it in the static dictionary. If the store table is
    /// missing, an empty list is cached so the lookup is not repeated.
    /// </summary>
    private void GetSequenceNoRepairTables(Context ctx)
    {
      if (SequenceReader._dctSequenceNoRepairTables == null)
        SequenceReader._dctSequenceNoRepairTables = new ConcurrentDictionary<string, ConcurrentBag<string>>();
      // Any failure is swallowed; in that case no entry may be stored for this DBId, and
      // IsNoRepairTable tries to load it again on its next call.
      try
      {
        if (!DBUtils.IsExistTable(ctx, "T_BAS_SEQUNCENOREPAIRFORMS"))
        {
          SequenceReader._dctSequenceNoRepairTables[ctx.DBId] = new ConcurrentBag<string>();
        }
        else
        {
          ConcurrentBag<string> concurrentBag = new ConcurrentBag<string>();
          string _sql = string.Format("SELECT FOBJECTID FROM {0}", "T_BAS_SEQUNCENOREPAIRFORMS");
          List<string> stringList = new List<string>();
          string _item;
          using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, _sql))
          {
            while (dataReader.Read())
            {
              _item = DBReaderUtils.GetString(dataReader, "FOBJECTID");
              stringList.Add(_item);
            }
          }
          foreach (string formId in stringList)
          {
            MetaDataService service = new MetaDataService();
            FormMetadata formMetadata = (FormMetadata) null;
            try
            {
              // A form whose metadata cannot be loaded becomes null and takes the fallback branch
              // below instead of stopping the whole load.
              formMetadata = service.Load(ctx, formId, true) as FormMetadata;
            }
            catch
            {
            }
            if (formMetadata == null)
            {
              // Without metadata, the form id itself is stored as a table name.
              concurrentBag.Add(formId);
            }
            else
            {
              foreach (Entity entry in formMetadata.BusinessInfo.Entrys)
              {
                // Only entities with a non-blank table name and the MASTER schema type add their
                // table.
                if (!entry.TableName.IsNullOrEmptyOrWhiteSpace() && entry.SchemaType == SchemaType.MASTER)
                {
                  concurrentBag.Add(entry.TableName);
                  // Tables with multi-language text fields also list their _L companion table;
                  // example: "T_BD_X" adds "T_BD_X_L".
                  if (entry.Fields.Any<Field>(a => a is MultiLangTextField))
                    concurrentBag.Add(entry.TableName + "_L");
                  if (entry.SplitTables != null)
                  {
                    // Each split table adds the base name plus its suffix, so suffix "A" on
                    // "T_BD_X" adds "T_BD_X_A".
                    foreach (SplitTable splitTable in entry.SplitTables)
                      concurrentBag.Add(entry.TableName + "_" + splitTable.Suffix);
                  }
                }
              }
              // Tables used by multi-select base-data and multi-select assistant fields are added
              // as well.
              IEnumerable<MulBaseDataField> mulBaseDataFields = formMetadata.BusinessInfo.GetFieldList().Where<Field>(p => p is MulBaseDataField).Select<Field, MulBaseDataField>(p => (MulBaseDataField) p);
              foreach (MulBaseDataField mulBaseDataField in mulBaseDataFields)
                concurrentBag.Add(mulBaseDataField.TableName);
              IEnumerable<MulAssistantField> mulAssistantFields = formMetadata.BusinessInfo.GetFieldList().Where<Field>(p => p is MulAssistantField).Select<Field, MulAssistantField>(p => (MulAssistantField) p);
              foreach (MulAssistantField mulAssistantField in mulAssistantFields)
                concurrentBag.Add(mulAssistantField.TableName);
            }
          }
          // The finished list replaces any previous entry for this database id.
          SequenceReader._dctSequenceNoRepairTables[ctx.DBId] = concurrentBag;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Tells whether tableName is in the current database's no-repair list, comparing
    /// case-insensitively. The list is loaded on first use only when this is not the management
    /// site; there, an unloaded cache makes the answer false.
    /// </summary>
    private bool IsNoRepairTable(string tableName)
    {
      bool isManagementSite = KDConfiguration.Current.IsManagementSite;
      if (!isManagementSite && (SequenceReader._dctSequenceNoRepairTables == null || !SequenceReader._dctSequenceNoRepairTables.ContainsKey(this.Context.DBId)))
        this.GetSequenceNoRepairTables(this.Context);
      return SequenceReader._dctSequenceNoRepairTables != null && SequenceReader._dctSequenceNoRepairTables.ContainsKey(this.Context.DBId) && SequenceReader._dctSequenceNoRepairTables[this.Context.DBId].Contains<string>(tableName, (IEqualityComparer<string>) StringComparer.OrdinalIgnoreCase);
    }
  }
}
