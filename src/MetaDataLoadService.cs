/*
 * Loads a business object's metadata from the metadata tables and returns it as one deserialized
 * AbstractBusinessMetadata instance. The constructor reads the object's type row (model type,
 * development type, base object, versions, inheritance path, package) and builds a plug-in proxy
 * and a DCXML serializer for that model type. Load then collects the object, its bases and its
 * extension rows into an ObjectTypeTree, bulk-reads their kernel XML and per-locale XML, and
 * deserializes the nodes in tree order, each layer on top of the one before. Runtime loads first
 * try a versioned BSON copy in t_Meta_ObjectTypeCache and write one after a full load.
 * Thread-static stacks keyed by object id make a nested load of an id that is already loading on
 * the same thread return the instance in progress.
 */
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.JSON.DynamicObjectSerialization;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Each instance serves one object id. The constructor already queries the database, and
    /// GetObjectTypeTree rewrites _inheritPath, which SetExtPropertyValue later copies onto the
    /// result. Call one of Load, PreLoad or Merge on an instance; they rely on that order of steps.
    /// </summary>
    public class MetaDataLoadService : AppServerObject
    {
        #region 私有变量

        /// <summary>
        /// Appended to every cache version string by GetMetaDataVer. Cached rows are matched by
        /// exact string equality, so changing this value makes every existing cache row miss.
        /// </summary>
        private const string METAFORMATVERSION = "7.0";

        /// <summary>
        /// Holds the requested id until InitialContext replaces it with the stored FID of the
        /// matching row. After that it is the root of the tree, the stack key and the fallback
        /// cache key.
        /// </summary>
        private string _id = string.Empty;

        private string _extId = string.Empty;

        /// <summary>
        /// Filled from the type row, then replaced by the layout view row's base object when a view
        /// id was given.
        /// </summary>
        private string _baseObjectId = string.Empty;

        /// <summary>
        /// 是否找到业务对象
        /// </summary>
        private bool _found = false;

        /// <summary>
        /// Selects the runtime or design stack, turns the cache on, rejects Extend objects in
        /// CheckMetaData, and leaves the object's own id out of the rebuilt inheritance path.
        /// </summary>
        private bool _bRunTime = false;

        /// <summary>
        /// When true, IsInheritElement also treats the object's own node as inherited, unless a
        /// layout view id is set.
        /// </summary>
        private bool _bGetBaseObject = false;

        /// <summary>
        /// Passed through to every ObjectTypeTree built here.
        /// </summary>
        private bool _bLoadSubObject = false;

        /// <summary>
        /// A value of 0 or 600 means the model type is read from the form-type row. Any other value
        /// is used to build the proxy before the row is read. Negative values are made positive in
        /// both paths.
        /// </summary>
        private int _elementTypeID = 0;

        /// <summary>
        /// Read from FDevType. Nodes with the Extend type are never deserialized as a base layer in
        /// GetMetaData.
        /// </summary>
        private Enu_DevType _devType;

        /// <summary>
        /// Built for the domain model of _elementTypeID. Its Metadata property is reassigned before
        /// each event, so it always holds the last metadata set.
        /// </summary>
        private MetadtaServicePlugInProxy _proxy;

        /// <summary>
        /// Shared by every Add call, which resets its culture and locale flags each time. Callers
        /// must not assume any setting left over from a previous node.
        /// </summary>
        private DcxmlSerializer _dcxmlSerializer;

        private string _version;

        /// <summary>
        /// Part of the cache version. A different main version makes the cached copy unusable.
        /// </summary>
        private string _mainversion;

        private string _layoutViewID = string.Empty;

        /// <summary>
        /// Set only when the layout view row is found.
        /// </summary>
        private string _layoutViewVersion;

        /// <summary>
        /// 全局元数据使用
        /// </summary>
        [ThreadStatic]
        private static Stack<KeyValuePair<string, AbstractBusinessMetadata>> _loadStack;

        /// <summary>
        /// Design-time counterpart of _loadStack. It is thread-static as well, so each thread has
        /// its own pending loads.
        /// </summary>
        [ThreadStatic]
        private static Stack<KeyValuePair<string, AbstractBusinessMetadata>> _designLoadStack;

        /// <summary>
        /// 依赖关系
        /// </summary>
        private string _dependencyObjectID;

        /// <summary>
        /// 继承路径，按照继承顺序记载
        /// </summary>
        private string _inheritPath = "";

        /// <summary>
        /// Filled from the type row's FSUPPLIERNAME column and copied onto the metadata by
        /// SetExtPropertyValue.
        /// </summary>
        private ISV _isv;

        /// <summary>
        /// Taken from the type row, and replaced by the layout view row's package id when a view is
        /// loaded.
        /// </summary>
        private string _packageId;

        /// <summary>
        /// Defaults to T_META_OBJECTTYPE. A plug-in can replace it in SetTableName. Every tree and
        /// kernel-XML query uses it.
        /// </summary>
        private string TableName
        {
            get;
            set;
        }

        private string LangTableName
        {
            get;
            set;
        }

        /// <summary>
        /// Read from configuration after InitialContext. When true, the tree queries also fetch
        /// FSEQ from T_META_OBJECTTYPE_E and number same-base extensions through
        /// SetNodesDefaultSeq.
        /// </summary>
        private bool supportParallelExtend;
        #endregion

        #region 构造函数
        /// <summary>
        /// Always builds a design-time loader, because it passes false for bRunTime, and then
        /// stores the extension id.
        /// </summary>
        public MetaDataLoadService(Context ctx, string id, string extId) : this(ctx, id, false)
        {
            this._extId = extId;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="id">业务对象标识或单据类型标识</param>
        /// <param name="bRunTime">是否运行时</param>
        /// <param name="bGetBaseObject">是否获取基类业务对象</param>
        /// <param name="modelTypeID">业务对象类型，为0时从数据库中查询</param>
        /// <param name="layoutViewId">视图Id</param>
        /// <param name="bLoadSubObject">加载扩展元数据是否加载子集 true 会加载扩展元数据的元数据;false 不加载</param>
        public MetaDataLoadService(Context ctx, string id, bool bRunTime, bool bGetBaseObject = false, int modelTypeID = 0, string layoutViewId = null, bool bLoadSubObject = false) : base(ctx)
        {
            this._id = id;
            this._bRunTime = bRunTime;
            this._bGetBaseObject = bGetBaseObject;
            this._elementTypeID = modelTypeID;
            this._isv = new ISV();
            // Both table names must be set before InitialContext, because SetTableName may replace
            // them and the type-row query reads TableName.
            this.TableName = "T_META_OBJECTTYPE";
            this.LangTableName = "T_META_OBJECTTYPE_L";
            this._layoutViewID = layoutViewId;//视图
            this._bLoadSubObject = bLoadSubObject;
            // Runs after every field above is assigned, because it reads _elementTypeID,
            // _layoutViewID and _bRunTime and may throw if the object is missing.
            this.InitialContext();
            this.supportParallelExtend = KDConfiguration.Current.IsEnableParallelExtendMetaData;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitialContext()
        {
            // Follows one of two paths. When the model type is known, the proxy is built first, so
            // a plug-in can redirect the table before the type row is read from it. Otherwise the
            // row is read through FormDBUtils.GetFormType, and its model type then selects the
            // domain model and proxy. Both paths call CheckMetaData before any layout-view work.
            DomainModelReader reader = new DomainModelReader(Context);
            DomainModel _domainModel = null;
            if (_elementTypeID != 0 && _elementTypeID != 600)
            {
                if (_elementTypeID < 0)
                {
                    _elementTypeID = -_elementTypeID;
                }
                _domainModel = reader.GetDomainModel(_elementTypeID);
                //联合体元数据的创建
                _proxy = new MetadtaServicePlugInProxy(Context, _domainModel);//创建元数据服务对象
                _proxy.IsRunTime = _bRunTime;

                this.SetTableName();

                // The object id is bound as a parameter. Only FSUPPLIERNAME and FPackageId are
                // read back among the extra columns.
                string sql = string.Format("select FID,fModelTypeid,FDevType,FBaseObjectID,FVersion,FMainVersion,FInheritPath,{0},{1},FPackageId" +
                    " from {2} WHERE FID=@FormID ", ("FSUPPLIERNAME"), ("FPASSWORD"),TableName);

                using (IDataReader objectTypeReader = DBUtils.ExecuteReader(Context, sql, new SqlParam("@FormID", DbType.AnsiString, _id)))
                {
                    if (objectTypeReader.Read())
                    {
                        // Takes the stored id rather than the caller's string, so later
                        // comparisons and cache keys use the stored form.
                        _id = DBReaderUtils.GetString(objectTypeReader, ("FID"));
                        _elementTypeID = DBReaderUtils.GetInt(objectTypeReader, "fModelTypeid");
                        _devType = (Enu_DevType)DBReaderUtils.GetInt(objectTypeReader, "FDevType");
                        _baseObjectId = DBReaderUtils.GetString(objectTypeReader, "FBaseObjectID");
                        _version = DBReaderUtils.GetString(objectTypeReader, "FVersion");
                        _mainversion = DBReaderUtils.GetString(objectTypeReader, "FMainVersion");
                        _isv.Name = DBReaderUtils.GetString(objectTypeReader, ("FSUPPLIERNAME")).Trim();
                        _isv.ISVSignal = DBReaderUtils.GetString(objectTypeReader, ("FSUPPLIERNAME")).Trim();
                        _packageId = DBReaderUtils.GetString(objectTypeReader, ("FPackageId"));
                        // Set only when a row exists. CheckMetaData turns a missing row into an
                        // exception.
                        _found = true;
                        _inheritPath = DBReaderUtils.GetString(objectTypeReader, "FInheritPath");
                    }
                    objectTypeReader.Close();
                }
                this.CheckMetaData();
            }
            else
            {
                List<string> dynamicPropNames;
                using (IDataReader formTypeReader = FormDBUtils.GetFormType(_id, Context, out dynamicPropNames))
                {
                    if (formTypeReader.Read())
                    {
                        _id = DBReaderUtils.GetString(formTypeReader, ("FID"));
                        _elementTypeID = DBReaderUtils.GetInt(formTypeReader, ("fModelTypeid"));
                        _devType = ((Enu_DevType)(DBReaderUtils.GetInt(formTypeReader, ("FDevType"))));
                        _baseObjectId = DBReaderUtils.GetString(formTypeReader, ("FBaseObjectID"));
                        _version = DBReaderUtils.GetString(formTypeReader, ("FVersion"));
                        _mainversion = DBReaderUtils.GetString(formTypeReader, ("FMainVersion"));

                        _isv.Name = DBReaderUtils.GetString(formTypeReader, ("FSUPPLIERNAME")).Trim();
                        _isv.ISVSignal = DBReaderUtils.GetString(formTypeReader, ("FSUPPLIERNAME")).Trim();
                        // FPackageId is read from this row only when GetFormType did not list it
                        // among its dynamic property names.
                        if (!dynamicPropNames.Contains("FPackageId"))
                        {
                            _packageId = DBReaderUtils.GetString(formTypeReader, ("FPackageId"));
                        }

                        _inheritPath = DBReaderUtils.GetString(formTypeReader, ("FInheritPath"));
                        _found = true;
                    }
                    formTypeReader.Close();
                }
                this.CheckMetaData();

                // The model type now comes from the database row, so its sign is stripped here,
                // after the read, before the domain model is looked up.
                if (_elementTypeID < 0)
                {
                    _elementTypeID = -_elementTypeID;
                }
                _domainModel = reader.GetDomainModel(_elementTypeID);
                //联合体元数据的创建
                _proxy = new MetadtaServicePlugInProxy(Context, _domainModel);//创建元数据服务对象
                _proxy.IsRunTime = _bRunTime;

                // Runs after the type row is read in this path, so a plug-in's table name affects
                // only the tree and XML queries, not the type lookup.
                this.SetTableName();

            }

            // The view row replaces the base object id and package id and supplies the view
            // version and dependency id. If the row is missing, the values from the type row stay.
            if (!string.IsNullOrWhiteSpace(_layoutViewID))
            {
                using (IDataReader layoutViewReader = FormDBUtils.GetLayoutViewByID(_layoutViewID, Context))
                {
                    if (layoutViewReader.Read())
                    {
                        _layoutViewVersion = DBReaderUtils.GetString(layoutViewReader, ("fversion"));
                        _baseObjectId = DBReaderUtils.GetString(layoutViewReader, ("fbaseobjectid"));
                        _dependencyObjectID = DBReaderUtils.GetString(layoutViewReader, ("fdependencyobjectid"));
                        _packageId = DBReaderUtils.GetString(layoutViewReader, ("fpackageid"));
                    }
                    layoutViewReader.Close();
                }
            }

            // The binder starts with the invariant culture. Add sets the culture again for every
            // node, so this is only the initial state.
            CultureInfo culture = new CultureInfo("");
            DcxmlBinder binder = this._proxy.CreateDcxmlBinder();

            binder.Culture = culture;
            if (binder is DomainModleDcxmlBinder)
                (binder as DomainModleDcxmlBinder).IsRuntime = this._bRunTime;

            // The one serializer used by all later deserialization in this instance.
            _dcxmlSerializer = new DcxmlSerializer(binder);
        }

        /// <summary>
        /// 设置加载的元数据时操作数据库的主表和多语言表
        /// </summary>
        private void SetTableName()
        {
            // A plug-in may redirect both tables. The names are replaced only when the plug-in
            // returns a non-null TableName.
            GetTableNameArgs args = _proxy.FireOnGetTableName();

            //插件只扩展当前的业务对象
            if (args.TableName != null)
            {
                this.TableName = args.TableName;
                this.LangTableName = args.LangTableName;
            }
        }

        /// <summary>
        /// 检查业务对象或者单据类型是否存在
        /// </summary>
        private void CheckMetaData()
        {
            // Throws for any id that matched no row, whichever path InitialContext took.
            if (!_found)
            {
                throw new KDException(MsgCodeString.KDException, string.Format(ResManager.LoadKDString("标识为“{0}”的业务对象不存在，或者被删除。", "002002030001945", Kingdee.BOS.Resource.SubSystemType.AppCore, new object[0]), _id));
            }
            //运行时不允许单独加载扩展元数据。
            if (_bRunTime && _devType == Enu_DevType.Extend)
            {
                throw new Exception(string.Format(ResManager.LoadKDString("在运行时不允许加载标识为“{0}”的业务对象。", "002002030001948", Kingdee.BOS.Resource.SubSystemType.AppCore, new object[0]), _id));
            }
        }
        #endregion

        #region 元数据的加载顺序
        /// <summary>
        /// 获取某一业务对象类型的业务对象树,layoutViewId视图
        /// </summary>
        /// <returns></returns>
        internal ObjectTypeTree GetObjectTypeTree(string layoutViewId = "")
        {
            // Builds the flat node list for the tree. It collects the object, its direct base and
            // every id in its inheritance path, then selects those rows plus every Extend row
            // whose FInheritPath contains any of them. For example, with id B, base A and path
            // ",A,", the ids are {B, A} (the HashSet drops the repeated A), and the filter is FID
            // IN('B','A') OR (Extend AND (path LIKE '%,B,%' OR path LIKE '%,A,%')).
            List<MetaDataNode> nodes = new List<MetaDataNode>();
            HashSet<string> loadedObjectTypeIds = new HashSet<string>();//存放需要的BOS对象
            loadedObjectTypeIds.Add(_id);
            string strSql = string.Empty;
            // Model type 600 gets a single root node without looking up any base or extension
            // rows.
            if (_elementTypeID == 600)
            {
                nodes.Add(new MetaDataNode
                {
                    Id = _id,
                    BaseObjectId = "",
                    DevType = (int)_devType,
                });
            }
            else
            {
                if (!StringUtils.IsEmpty(_baseObjectId))
                {
                    loadedObjectTypeIds.Add(_baseObjectId);
                }

                if (!StringUtils.IsEmpty(_inheritPath))
                {
                    // Splitting ",A,B," yields empty entries at both ends. The check below skips
                    // them.
                    foreach (var id in _inheritPath.Split(','))
                    {
                        if (!StringUtils.IsEmpty(id))
                        {
                            loadedObjectTypeIds.Add(id);
                        }
                    }
                }

                // 这种业务对象树是全新的业务对象 MetaDataNode的集合
                if (supportParallelExtend)
                {
                    // The LEFT JOIN keeps rows that have no sequence row. Nodes whose Seq ends up
                    // 0 are numbered afterwards by SetNodesDefaultSeq.
                    strSql = string.Format(@"SELECT a.FID,a.FBASEOBJECTID,a.FDEVTYPE,b.FSEQ FROM {0} a LEFT JOIN {1} b ON a.FID=b.FID WHERE a.FID IN('{2}') OR (a.FDEVTYPE={3} AND ({4})) ",
                        TableName, "T_META_OBJECTTYPE_E", string.Join("','", loadedObjectTypeIds), (int)Enu_DevType.Extend,
                        string.Join(" OR ", loadedObjectTypeIds.Select(p => string.Format("a.FINHERITPATH LIKE '%,{0},%'", p))));
                    using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
                    {
                        while (reader.Read())
                        {
                            nodes.Add(new MetaDataNode
                            {
                                Id = DBReaderUtils.GetValue<string>(reader, "FID"),
                                BaseObjectId = DBReaderUtils.GetValue<string>(reader, "FBASEOBJECTID"),
                                DevType = DBReaderUtils.GetValue<int>(reader, "FDEVTYPE"),
                                Seq = DBReaderUtils.GetValue<int>(reader, "FSEQ")
                            });
                        }
                    }
                    SetNodesDefaultSeq(nodes);
                }
                else
                {
                    strSql = string.Format(@"select FID,FBaseObjectID,fdevtype from {0} where FID IN('{1}')
                    OR (fdevtype={2} AND ({3})) ", TableName, string.Join("','", loadedObjectTypeIds), (int)Enu_DevType.Extend,
                    string.Join(" OR ", loadedObjectTypeIds.Select(p => string.Format("FInheritPath like '%,{0},%'", p))));
                    using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
                    {
                        while (reader.Read())
                        {
                            nodes.Add(new MetaDataNode
                            {
                                Id = DBReaderUtils.GetValue<string>(reader, "FID"),
                                BaseObjectId = DBReaderUtils.GetValue<string>(reader, "FBaseObjectID"),
                                DevType = DBReaderUtils.GetValue<int>(reader, "fdevtype"),
                            });
                        }
                    }
                }
            }
            // ObjectTypeTree arranges the flat rows under _id. Only ids that end up in the tree
            // are used for the XML queries that follow.
            ObjectTypeTree tree = new ObjectTypeTree(_id, nodes, _bRunTime, true, _bLoadSubObject, supportParallelExtend);

            //BOS的kernelXml开始加载,一次性获取所有kernelxml,避免零散查询数据库
            string ids = string.Format("'{0}'", string.Join("','", tree.GetNodeIds()));
            MetaDataNode node = null;
            strSql = string.Format("select fid,FKernelXml from {0} where fid in({1})", this.TableName, ids);

            using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
            {
                while (reader.Read())
                {
                    // Rows for ids that GetNode does not find are ignored.
                    node = tree.GetNode(DBReaderUtils.GetString(reader, "fid"));
                    if (node != null)
                    {
                        node.KernelXml = DBReaderUtils.GetString(reader, "FKernelXml");
                    }
                }
            }
            //BOS的kernelXml开始加载
            strSql = string.Format("select fid,FLocaleID,FKernelXmlLang from {0} where fid in({1})", this.LangTableName, ids);
            using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
            {
                while (reader.Read())
                {
                    int locale = DBReaderUtils.GetInt(reader, "FLocaleID");
                    // Only locales in the context's SysLanguageIds are kept. Each one becomes a
                    // KernelXmlLang entry that Add deserializes after the main XML.
                    if (Context.SysLanguageIds.Contains(locale))
                    {
                        node = tree.GetNode(DBReaderUtils.GetString(reader, "fid"));
                        if (node != null)
                            node.KernelXmlLang[DBReaderUtils.GetInt(reader, "FLocaleID")] = DBReaderUtils.GetString(reader, "FKernelXmlLang");
                    }
                }
            }

            // The view tree is built only when a view id is given and the view table exists.
            // Otherwise LayoutObjectTree stays unset.
            if (!string.IsNullOrWhiteSpace(layoutViewId) && DBUtils.IsExistTable(Context, "T_META_OBJECTTYPEVIEW"))
            {
                tree.LayoutObjectTree = GetLayoutTree(layoutViewId);
            }
            // Rebuilds the inheritance path from the tree's non-extend nodes. At runtime the
            // object's own id is left out. For nodes A and B, where B is the object, runtime gives
            // ",A," and design time gives ",A,B,". The wrapping commas let the LIKE '%,X,%'
            // filters match the first and last entries too. An empty list stays "".
            if (_bRunTime)
            {
                _inheritPath = string.Join(",", tree.GetNonExtendNodeIds().Where(p => p != _id).ToArray());
            }
            else
            {
                _inheritPath = string.Join(",", tree.GetNonExtendNodeIds());
            }
            if (_inheritPath.Length > 0)
            {
                _inheritPath = string.Format(",{0},", _inheritPath);
            }
            return tree;
        }

        /// <summary>
        /// 设置节点默认排序，依据和基类对象的先后排序，如果都没有那么就依据节点xml定义的先后顺序
        /// </summary>
        /// <param name="nodes"></param>
        private void SetNodesDefaultSeq(List<MetaDataNode> nodes)
        {
            // Groups Extend nodes by base object and numbers only groups with more than one
            // member. If every Seq is 0, the nodes get 1, 2, 3 in list order. Otherwise, for
            // example with Seq values {0, 5, 0}: the minimum 0, minus the count 3, minus 666 gives
            // -669, so the two unset nodes get -668 and -667. They sort before every assigned
            // sequence and keep their list order.
            if (nodes == null || nodes.Count == 0)
            {
                return;
            }
            var sameBasenodes = nodes.Where(node => !string.IsNullOrWhiteSpace(node.BaseObjectId) && node.DevType == (int)Enu_DevType.Extend)
                .GroupBy(node => node.BaseObjectId).ToDictionary(group => group.Key, group => group.ToList());
            foreach (var basenodes in sameBasenodes.Values)
            {
                if (basenodes.Count > 1)
                {
                    // The grouped lists keep the order of the nodes list, which is the order the
                    // database returned them in.
                    if (basenodes.All(node => node.Seq == 0))//都未赋值顺序，那么按节点顺序来
                    {
                        int seq = 0;
                        foreach (var node in basenodes)
                        {
                            node.Seq = ++seq;
                        }
                    }
                    else
                    {
                        int seq = basenodes.Min(node => node.Seq) - basenodes.Count - 666;
                        foreach (var node in basenodes)
                        {
                            if (node.Seq == 0)
                            {
                                node.Seq = ++seq;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取某一业务对象视图类型的业务对象树
        /// </summary>
        /// <returns></returns>
        private ObjectTypeTree GetLayoutTree(string layoutViewId)
        {
            // Reads every row of T_META_OBJECTTYPEVIEW without a filter and lets ObjectTypeTree
            // keep the nodes reachable from the view id. A null base id becomes "". The tree is
            // built with runtime false.
            List<MetaDataNode> nodes = new List<MetaDataNode>();
            string strSql = string.Format("select {0},{1},{2} from {3}", "FID", "FBaseObjectID", "fdevtype", "T_META_OBJECTTYPEVIEW");
            IEnumerable<MetaDataNode> nodeList = DBUtils.ExecuteEnumerable(this.Context, strSql, CommandType.Text).Select<IDataRecord, MetaDataNode>(p => new MetaDataNode
            {
                Id = DBReaderUtils.GetValue<string>(p, "FID"),
                BaseObjectId = DBReaderUtils.GetValue<string>(p, "FBaseObjectID") == null ? "" : DBReaderUtils.GetValue<string>(p, "FBaseObjectID"),
                DevType = DBReaderUtils.GetValue<int>(p, "fdevtype")
            });
            nodes = nodeList.ToList<MetaDataNode>();
            ObjectTypeTree tree = new ObjectTypeTree(layoutViewId, nodes, false, true, _bLoadSubObject);
            // Fetches the view nodes' XML in one query per table, as GetObjectTypeTree does for
            // the object tree.
            string ids = string.Format("'{0}'", string.Join("','", tree.GetNodeIds()));
            MetaDataNode node = null;
            strSql = string.Format("select fid,FKernelXml from {0} where fid in({1})", "T_META_OBJECTTYPEVIEW", ids);
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, strSql))
            {
                while (reader.Read())
                {
                    node = tree.GetNode(DBReaderUtils.GetString(reader, "fid"));
                    if (node != null)
                    {
                        node.KernelXml = DBReaderUtils.GetString(reader, "FKernelXml");
                    }
                }
            }

            strSql = string.Format("select fid,FLocaleID,FKernelXmlLang from {0} where fid in({1})", "T_META_OBJECTTYPEVIEW_L", ids);
            using (IDataReader reader2 = DBUtils.ExecuteReader(Context, strSql))
            {
                while (reader2.Read())
                {
                    int localeId = DBReaderUtils.GetInt(reader2, "FLocaleID");
                    // Filters by the context's UseLanguageIds, whereas the object tree filters by
                    // SysLanguageIds.
                    if (Context.UseLanguageIds.Contains(localeId))
                    {
                        node = tree.GetNode(DBReaderUtils.GetString(reader2, "fid"));
                        if (node != null)
                            node.KernelXmlLang[DBReaderUtils.GetInt(reader2, "FLocaleID")] = DBReaderUtils.GetString(reader2, "FKernelXmlLang");
                    }
                }
            }
            return tree;
        }
        #endregion

        #region 元数据的序列化、反序列化
        /// <summary>
        /// 加载元数据，带缓存
        /// </summary>
        /// <returns></returns>
        public AbstractBusinessMetadata Load(string layoutViewId = "")
        {
            //运行时才会缓存元数据
            AbstractBusinessMetadata meta = null;
            // A cache hit returns at once. LoadFromDistribudeCache has already applied the
            // extended properties and fired AfterRead on it.
            if (_bRunTime && (meta = LoadFromDistribudeCache(layoutViewId)) != null)
            {
                return meta;
            }

            AbstractBusinessMetadata metadata = null;

            // A hit means this id is already being loaded higher up on this thread. The instance
            // in progress is returned without another Push or AfterRead.
            if (!TryLoadFromStack(_id, out metadata, _bRunTime))
            {
                // Must run before SetExtPropertyValue, because it rewrites _inheritPath, which
                // that method copies onto the result.
                ObjectTypeTree tree = GetObjectTypeTree(layoutViewId);
                //反序列化
                if (!string.IsNullOrWhiteSpace(layoutViewId))
                {
                    //视图
                    var baseMetadata = GetMetaData(null, tree.RootNode);//获取业务对象
                    //原始的名称
                    var baseName = (baseMetadata.Name.Clone() as LocaleValue);
                    //应用视图后的元数据
                    metadata = GetMetaData(baseMetadata, tree.LayoutObjectTree.RootNode); //应用视图
                    //在运行时设置成业务对象的名称
                    //在设计期需要设置成视图的名称
                    if (this._bRunTime && metadata is FormMetadata)
                    {
                        (metadata as FormMetadata).BusinessInfo.GetForm().Name = baseName;
                    }

                    // With a view, the base object is deserialized first, and then the view's
                    // nodes are layered over it. The Id is then forced back to the object id, and
                    // HasExtends reflects only the view tree's sub nodes.
                    metadata.Id = _id;
                    if (tree.LayoutObjectTree.RootNode != null)
                        metadata.HasExtends = tree.LayoutObjectTree.RootNode.SubNodes.Count() > 0;
                }
                else
                {
                    metadata = GetMetaData(null, tree.RootNode, null); //普通元数据
                    // HasExtends is true when the root has at least one sub node, even if that
                    // node is not an extension row.
                    metadata.HasExtends = tree.RootNode.SubNodes.Count() > 0;
                    //单据转换规则默认
                    if (_elementTypeID == 790
                        && tree.RootNode.SubNodes.Count > 1)
                    {
                        // When the model type is 790 and the root has more than one sub node, the
                        // last sub node's row in t_meta_ConvertRule sets the Status, IsDefault and
                        // Invisible flags (a value of 1 means true). Only the first row is read.
                        // If no row exists, the deserialized values stay.
                        List<SqlParam> param = new List<SqlParam>();
                        var node = tree.RootNode.SubNodes.Last();
                        string sql = "select FSTATUS,FISDEFAULT,FINVISIBLE from t_meta_ConvertRule where fid =@NODEID";
                        param.Add(new SqlParam("@NODEID", KDDbType.AnsiString, node.Id));
                        var convertMetaData = (metadata as ConvertRuleMetaData);
                        using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql, param))
                        {
                            while (reader.Read())
                            {
                                convertMetaData.Rule.Status = DBReaderUtils.GetValue<int>(reader, "FSTATUS") == 1;
                                convertMetaData.Rule.IsDefault = DBReaderUtils.GetValue<int>(reader, "FISDEFAULT") == 1;
                                convertMetaData.Rule.Invisible = DBReaderUtils.GetValue<int>(reader, "FINVISIBLE") == 1;
                                break;
                            }
                        }
                    }
                }
                if (metadata != null)
                    metadata.FirstNonExtendObjectID = tree.FirstNonExtendNodeID;
                // The entry is pushed before AfterRead, so a nested load of the same id during the
                // event finds this instance. The finally block pops it even when a step throws, so
                // no stale entry is left behind.
                Push(_id, metadata, _bRunTime);
                try
                {
                    if (_bRunTime)
                    {
                        // The cache is written before SetExtPropertyValue. LoadFromDistribudeCache
                        // applies those properties again after reading, so a cached copy ends up
                        // with the same values.
                        SetDistribudeCache(layoutViewId, metadata);
                    }
                    SetExtPropertyValue(metadata);
                    _proxy.Metadata = (metadata);
                    _proxy.FireAfterRead();
                }
                finally
                {
                    Pop(_bRunTime);
                }
            }
            return metadata;
        }

        /// <summary>
        /// Works like Load without a layout view and without a cache read. The root node's XML
        /// comes from the caller, and every other node is read from the database. At runtime the
        /// result is still written to the cache under the object id.
        /// </summary>
        public AbstractBusinessMetadata PreLoad(string xml)
        {
            AbstractBusinessMetadata metadata = null;
            if (!TryLoadFromStack(_id, out metadata, _bRunTime))
            {
                ObjectTypeTree tree = GetObjectTypeTreeForXmlEdit(xml);
                //反序列化
                metadata = GetMetaData(null, tree.RootNode, null);   //普通元数据
                metadata.HasExtends = tree.RootNode.SubNodes.Count() > 0;
                //单据转换规则默认
                if (_elementTypeID == 790
                    && tree.RootNode.SubNodes.Count > 1)
                {
                    List<SqlParam> param = new List<SqlParam>();
                    var node = tree.RootNode.SubNodes.Last();
                    string sql = "select FSTATUS,FISDEFAULT,FINVISIBLE from t_meta_ConvertRule where fid =@NODEID";
                    param.Add(new SqlParam("@NODEID", KDDbType.AnsiString, node.Id));
                    var convertMetaData = (metadata as ConvertRuleMetaData);
                    using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql, param))
                    {
                        while (reader.Read())
                        {
                            convertMetaData.Rule.Status = DBReaderUtils.GetValue<int>(reader, "FSTATUS") == 1;
                            convertMetaData.Rule.IsDefault = DBReaderUtils.GetValue<int>(reader, "FISDEFAULT") == 1;
                            convertMetaData.Rule.Invisible = DBReaderUtils.GetValue<int>(reader, "FINVISIBLE") == 1;
                            break;
                        }
                    }
                }
                if (metadata != null)
                    metadata.FirstNonExtendObjectID = tree.FirstNonExtendNodeID;
                Push(_id, metadata, _bRunTime);
                try
                {
                    if (_bRunTime)
                    {
                        // An empty view id makes GetCacheKey return _id, so this overwrites the
                        // object's normal cache row.
                        SetDistribudeCache("", metadata);
                    }
                    SetExtPropertyValue(metadata);
                    _proxy.Metadata = (metadata);
                    _proxy.FireAfterRead();
                }
                finally
                {
                    Pop(_bRunTime);
                }
            }
            return metadata;
        }

        /// <summary>
        /// 获取某一业务对象类型的业务对象树
        /// </summary>
        /// <returns></returns>
        internal ObjectTypeTree GetObjectTypeTreeForXmlEdit(string xml)
        {
            // Builds the same node set as GetObjectTypeTree, but gives the root node the caller's
            // XML. It builds no layout tree.
            List<MetaDataNode> nodes = new List<MetaDataNode>();
            HashSet<string> loadedObjectTypeIds = new HashSet<string>();//存放需要的BOS对象
            loadedObjectTypeIds.Add(_id);
            string strSql = string.Empty;
            if (_elementTypeID == 600)
            {
                nodes.Add(new MetaDataNode
                {
                    Id = _id,
                    BaseObjectId = "",
                    DevType = (int)_devType,
                });
            }
            else
            {
                if (!StringUtils.IsEmpty(_baseObjectId))
                {
                    loadedObjectTypeIds.Add(_baseObjectId);
                }

                if (!StringUtils.IsEmpty(_inheritPath))
                {
                    foreach (var id in _inheritPath.Split(','))
                    {
                        if (!StringUtils.IsEmpty(id))
                        {
                            loadedObjectTypeIds.Add(id);
                        }
                    }
                }

                if (supportParallelExtend)
                {
                    strSql = string.Format(@"SELECT a.FID,a.FBASEOBJECTID,a.FDEVTYPE,b.FSEQ FROM {0} a LEFT JOIN {1} b ON a.FID=b.FID WHERE a.FID IN('{2}') OR (a.FDEVTYPE={3} AND ({4})) ",
                        TableName, "T_META_OBJECTTYPE_E", string.Join("','", loadedObjectTypeIds), (int)Enu_DevType.Extend,
                        string.Join(" OR ", loadedObjectTypeIds.Select(p => string.Format("a.FINHERITPATH LIKE '%,{0},%'", p))));
                    using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
                    {
                        while (reader.Read())
                        {
                            nodes.Add(new MetaDataNode
                            {
                                Id = DBReaderUtils.GetValue<string>(reader, "FID"),
                                BaseObjectId = DBReaderUtils.GetValue<string>(reader, "FBASEOBJECTID"),
                                DevType = DBReaderUtils.GetValue<int>(reader, "FDEVTYPE"),
                                Seq = DBReaderUtils.GetValue<int>(reader, "FSEQ")
                            });
                        }
                    }
                    SetNodesDefaultSeq(nodes);
                }
                else
                {
                    strSql = string.Format(@"select FID,FBaseObjectID,fdevtype from {0} where FID IN('{1}')
                    OR (fdevtype={2} AND ({3})) ", TableName, string.Join("','", loadedObjectTypeIds), (int)Enu_DevType.Extend,
                    string.Join(" OR ", loadedObjectTypeIds.Select(p => string.Format("FInheritPath like '%,{0},%'", p))));
                    using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
                    {
                        while (reader.Read())
                        {
                            nodes.Add(new MetaDataNode
                            {
                                Id = DBReaderUtils.GetValue<string>(reader, "FID"),
                                BaseObjectId = DBReaderUtils.GetValue<string>(reader, "FBaseObjectID"),
                                DevType = DBReaderUtils.GetValue<int>(reader, "fdevtype"),
                            });
                        }
                    }
                }
            }
            ObjectTypeTree tree = new ObjectTypeTree(_id, nodes, _bRunTime, true, _bLoadSubObject, supportParallelExtend);

            //BOS的kernelXml开始加载,一次性获取所有kernelxml,避免零散查询数据库
            string[] tempids = tree.GetNodeIds();
            // The object's own id is removed from the fetch list, so database XML cannot overwrite
            // the supplied XML. As a result, no per-locale XML is loaded for the root either.
            tempids = tempids.Except(new[] { _id }).ToArray();
            //只加载扩展的不要覆盖当前的xml
            string ids = string.Format("'{0}'", string.Join("','", tempids));
            MetaDataNode node = null;
            node = tree.GetNode(_id);
            if (node != null)
            {
                node.KernelXml = xml;//初始化为传进来的XML
            }

            //BOS的kernelXml开始加载,一次性获取所有kernelxml,避免零散查询数据库
            strSql = string.Format("select fid,FKernelXml from {0} where fid in({1})", this.TableName, ids);
            using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
            {
                while (reader.Read())
                {
                    node = tree.GetNode(DBReaderUtils.GetString(reader, "fid"));
                    if (node != null)
                    {
                        node.KernelXml = DBReaderUtils.GetString(reader, "FKernelXml");
                    }
                }
            }
            //BOS的kernelXml开始加载
            strSql = string.Format("select fid,FLocaleID,FKernelXmlLang from {0} where fid in({1})", this.LangTableName, ids);
            using (IDataReader reader = DBUtils.ExecuteReader(Context, strSql))
            {
                while (reader.Read())
                {
                    int locale = DBReaderUtils.GetInt(reader, "FLocaleID");
                    if (Context.SysLanguageIds.Contains(locale))
                    {
                        node = tree.GetNode(DBReaderUtils.GetString(reader, "fid"));
                        if (node != null)
                            node.KernelXmlLang[DBReaderUtils.GetInt(reader, "FLocaleID")] = DBReaderUtils.GetString(reader, "FKernelXmlLang");
                    }
                }
            }
            // Rebuilds the inheritance path the same way as GetObjectTypeTree, so
            // SetExtPropertyValue sees the same format.
            if (_bRunTime)
            {
                _inheritPath = string.Join(",", tree.GetNonExtendNodeIds().Where(p => p != _id).ToArray());
            }
            else
            {
                _inheritPath = string.Join(",", tree.GetNonExtendNodeIds());
            }
            if (_inheritPath.Length > 0)
            {
                _inheritPath = string.Format(",{0},", _inheritPath);
            }
            return tree;
        }
        #endregion

        /// <summary>
        /// Loads the object and applies only the extension nodes whose ids are in extendFormIds. A
        /// null or empty array applies all of them. It uses no cache and does not set the
        /// convert-rule flags.
        /// </summary>
        public AbstractBusinessMetadata Merge(string[] extendFormIds)
        {
            AbstractBusinessMetadata metadata = null;
            if (!TryLoadFromStack(_id, out metadata, _bRunTime))
            {
                ObjectTypeTree tree = GetObjectTypeTree(null);
                //反序列化
                metadata = GetMetaData(null, tree.RootNode, extendFormIds);
                if (metadata != null)
                    metadata.FirstNonExtendObjectID = tree.FirstNonExtendNodeID;
                Push(_id, metadata, _bRunTime);
                try
                {
                    SetExtPropertyValue(metadata);
                    _proxy.Metadata = (metadata);
                    _proxy.FireAfterRead();
                }
                finally
                {
                    Pop(_bRunTime);
                }
            }
            return metadata;
        }

        #region 业务对象返回堆栈管理
        /// <summary>
        /// 进入堆栈
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="metadata"></param>
        private static void Push(string formId, AbstractBusinessMetadata metadata, bool bRunTime)
        {
            // Each thread creates its stack on first use. Runtime and design loads go onto
            // separate stacks.
            if (bRunTime)
            {
                if (_loadStack == null)
                {
                    _loadStack = new Stack<KeyValuePair<string, AbstractBusinessMetadata>>();
                }
                _loadStack.Push(new KeyValuePair<string, AbstractBusinessMetadata>(formId, metadata));
            }
            else
            {
                if (_designLoadStack == null)
                {
                    _designLoadStack = new Stack<KeyValuePair<string, AbstractBusinessMetadata>>();
                }
                _designLoadStack.Push(new KeyValuePair<string, AbstractBusinessMetadata>(formId, metadata));
            }
        }

        /// <summary>
        /// 退出堆栈
        /// </summary>
        /// <param name="bRunTime"></param>
        private static void Pop(bool bRunTime)
        {
            // The stack is reset to null once it is empty, so an idle thread holds no stack and
            // TryLoadFromStack takes its null branch.
            if (bRunTime)
            {
                if (_loadStack != null)
                    _loadStack.Pop();
                if (_loadStack.Count == 0)
                    _loadStack = null;
            }
            else
            {
                if (_designLoadStack != null)
                    _designLoadStack.Pop();
                if (_designLoadStack.Count == 0)
                    _designLoadStack = null;
            }
        }

        /// <summary>
        /// 从堆栈中尝试找出并返回元数据
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="metadata"></param>
        /// <param name="bRunTime"></param>
        private static bool TryLoadFromStack(string formId, out AbstractBusinessMetadata metadata, bool bRunTime)
        {
            // Only the stack that matches the runtime flag is searched, so a design-time load
            // never returns an instance from a runtime load of the same id. The ids are compared
            // ignoring case.
            if (bRunTime)
            {
                if (_loadStack != null)
                    foreach (var item in _loadStack)
                    {
                        if (string.Equals(formId, item.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            metadata = item.Value;
                            return true;
                        }
                    }
            }
            else
            {
                if (_designLoadStack != null)
                    foreach (var item in _designLoadStack)
                    {
                        if (string.Equals(formId, item.Key, StringComparison.OrdinalIgnoreCase))
                        {
                            metadata = item.Value;
                            return true;
                        }
                    }
            }
            metadata = null;
            return false;
        }
        #endregion

        /// <summary>
        /// 加载内嵌的业务对象（特指基础资料与单据头的关系）
        /// </summary>
        /// <param name="meta"></param>
        internal void LoadEmbedRefObject(AbstractBusinessMetadata meta)
        {
            // The proxy is pointed at the given metadata before the event fires, because the
            // plug-in event works on _proxy.Metadata. The flag is set afterwards.
            _proxy.Metadata = (meta);
            _proxy.FireOnLoadEmbedRefObject();
            meta.EmbedRefObjectLoaded = true;
        }

        #region 元数据属性设置

        private void SetExtPropertyValue(AbstractBusinessMetadata metaData)
        {
            // Copies the values gathered in the constructor and in GetObjectTypeTree onto the
            // metadata. Both full loads and cache hits call this, so the copied fields stay the
            // same either way.
            metaData.ModelTypeId = _elementTypeID;
            metaData.BaseObjectId = _baseObjectId;
            metaData.DevType = _devType;

            metaData.Version = _version;
            metaData.MainVersion = _mainversion;
            metaData.LayoutViewVersion = _layoutViewVersion;
            metaData.DependencyObjectId = _dependencyObjectID;
            metaData.InheritPath = _inheritPath;
            metaData.ISV = _isv;
            metaData.PackageId = _packageId;

            if (_bRunTime)
            {
                // At runtime the metadata id, the old id and the form id are all forced to the
                // object id. This holds for every runtime result, including view-based ones.
                metaData.OldId = metaData.Id = _id;
                if (metaData is FormMetadata)
                {
                    BusinessInfo info = (metaData as FormMetadata).BusinessInfo;
                    info.GetForm().Id = _id;
                }
            }

            if (metaData is NotePrintMetadata)
            {
                var np = metaData as NotePrintMetadata;
                // Only the first row is used. If there is no row, ExtID, LocaleID, Status and
                // Disabled keep their deserialized values. The reader is disposed in finally even
                // if a read throws.
                var dr = FormDBUtils.GetNotePrintExtendObject(_id, Context);
                try
                {
                    if (dr.Read())
                    {
                        np.ExtID = DBReaderUtils.GetString(dr, "FPKID");
                        np.LocaleID = DBReaderUtils.GetInt(dr, "FLocaleID");
                        np.Status = DBReaderUtils.GetInt(dr, "FStatus");
                        np.Disabled = DBReaderUtils.GetInt(dr, "FDisabled");
                    }
                    dr.Close();
                }
                finally { if (dr != null) dr.Dispose(); }
            }
        }
        #endregion

        #region 元数据获取
        /// <summary>
        /// 对当前配置的元数据服务进行解析处理
        /// </summary>
        /// <param name="baseMetadata"></param>
        /// <param name="node"></param>
        /// <param name="subNodeIds"></param>
        private AbstractBusinessMetadata GetMetaData(AbstractBusinessMetadata baseMetadata, MetaDataNode node, string[] subNodeIds = null)
        {
            // Walks the tree depth-first. A non-extend node is deserialized over the current
            // metadata. Each accepted sub node is added, and its own subtree is processed by
            // recursion. The walk then continues with the next sibling, and the current metadata
            // is returned once it reaches a null node. For example, with a root R, sub nodes E1
            // and E2, and the filter {E2}, E1 and everything below it are skipped.
            if (node == null)
            {
                return baseMetadata;
            }
            if (node.DevType != (int)Enu_DevType.Extend)
            {
                baseMetadata = Add(baseMetadata, node);
            }
            bool modifyNode = false;
            //子结点
            foreach (var subNode in node.SubNodes)
            {
                //子结点加上
                modifyNode = true;
                // A null or empty filter accepts every sub node.
                if (subNodeIds != null && subNodeIds.Length > 0)
                {
                    modifyNode = subNodeIds.Contains(subNode.Id);
                }
                if (modifyNode)
                {
                    Add(baseMetadata, subNode);
                    baseMetadata = GetMetaData(baseMetadata, subNode, subNodeIds);
                }
            }
            //兄弟结点
            return GetMetaData(baseMetadata, node.NextNode, subNodeIds);
        }

        /// <summary>
        /// 判断是否能够继承
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool IsInheritElement(MetaDataNode node)
        {
            //不继承自身
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(_layoutViewID))
            {
                // With a view, every node except the view itself is inherited. Without one,
                // _bGetBaseObject makes every node inherited. Otherwise only the object's own node
                // is not. The result sets the binder's IsInheritElement before each node is
                // deserialized.
                return !node.Id.Equals(_layoutViewID, StringComparison.OrdinalIgnoreCase);
            }
            if (_bGetBaseObject) //是否获取基类业务对象
            {
                return true;
            }
            return !node.Id.Equals(_id, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 把制定对象元素添加到元数据里面
        /// </summary>
        /// <param name="baseMetadata"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private AbstractBusinessMetadata Add(AbstractBusinessMetadata baseMetadata, MetaDataNode node)
        {
            // A node that names a base object cannot be the first layer. If no metadata exists
            // yet, this throws with the node id and base id.
            if (!StringUtils.IsEmpty(node.BaseObjectId) && baseMetadata == null)
            {
                throw new Exception(string.Format(ResManager.LoadKDString("标识为“{0}”的基类对象“{1}”不存在，或者被删除。", "002002030007930", Kingdee.BOS.Resource.SubSystemType.AppCore, new object[0]), node.Id, node.BaseObjectId));
            }
            //反系列化基类
            CultureInfo culture = new CultureInfo(2052);
            // The main XML is read with culture 2052 and OnlyLocaleVale false. These settings are
            // reset for every node, because the locale pass below leaves the serializer in a
            // different state.
            _dcxmlSerializer.Binder.Culture = culture;
            _dcxmlSerializer.OnlyLocaleVale = false;
            _dcxmlSerializer.ResetLoacaleValueBy2052 = true;
            if (_dcxmlSerializer.Binder is DomainModleDcxmlBinder)
                (_dcxmlSerializer.Binder as DomainModleDcxmlBinder).IsInheritElement = IsInheritElement(node);
            // An empty main XML throws, naming the loaded object's id and the table, not the id of
            // the node that failed.
            if (string.IsNullOrWhiteSpace(node.KernelXml))
            {
                string errorMsg = ResManager.LoadKDString("标示为[{0}]的业务对象xml元数据为空字符串, 请检查表格{1}", "002002030026318", Kingdee.BOS.Resource.SubSystemType.AppCore, _id, TableName);
                throw new KDBusinessException("bos", errorMsg);
            }
            // Deserializes onto baseMetadata, so every earlier layer provides the starting state
            // for this one.
            AbstractBusinessMetadata meta = _dcxmlSerializer.DeserializeFromString(node.KernelXml, baseMetadata) as AbstractBusinessMetadata;
            meta.RunTime = _bRunTime;
            _proxy.Metadata = (meta);

            //反序列化多语言
            //在反序列化，如果遇到多语，对于LocaleString的处理有两种情况,所有值都反序列化  OnlyLocaleVale=false;
            //1.当前是登录语言，那么后面的LocaleString,只会反序列化LocaleValue的值并忽略 OnlyLocaleVale=true
            //2.当前不是登录语言，对于LocaleString一定是有当前语言的值存在，因此不用处理
            _dcxmlSerializer.OnlyLocaleVale = true;
            // Switches the binder culture to each stored locale in turn and merges that locale's
            // XML into the same metadata. Empty entries are skipped.
            foreach (var kv in node.KernelXmlLang)
            {
                var locale = kv.Key;//KernelXmlLang 的语言
                _dcxmlSerializer.Binder.Culture = new CultureInfo(locale);
                string xml = node.KernelXmlLang[locale];
                if (!string.IsNullOrEmpty(xml))
                    meta = _dcxmlSerializer.DeserializeFromString(xml, meta) as AbstractBusinessMetadata;
            }
            // Each non-extend layer with an id appends its id and a clone of its name. After a
            // full walk the list holds one entry per such layer, in deserialization order.
            if (!string.IsNullOrWhiteSpace(meta.Id) && meta.DevType != Enu_DevType.Extend)
            {
                meta.InheritPathDescription.Add(new Tuple<string, LocaleValue>(meta.Id, (meta.Name.Clone() as LocaleValue)));
            }

            return meta;
        }
        #endregion

        #region 分布式缓存优化

        /// <summary>
        /// 获取分布式缓存Key，主BOSID或者视图ID
        /// </summary>
        /// <param name="layoutViewId"></param>
        /// <returns></returns>
        private string GetCacheKey(string layoutViewId)
        {
            // The view id, when given, replaces the object id as the key, so the object's cache
            // row and each view's cache row are kept apart.
            if (!StringUtils.IsEmpty(layoutViewId))
            {
                return layoutViewId;
            }
            return _id;
        }

        private string GetMetaDataVer()
        {
            // Joins the main version, all system language ids and the format constant without
            // separators. For example, main version "A" and languages {1, 2} give "A127.0". A
            // change to the main version or to the language set gives a different string.
            return string.Format("{0}{1}{2}", this._mainversion, string.Join<int>("", this.Context.SysLanguageIds), METAFORMATVERSION);
        }

        /// <summary>
        /// 从分布式缓存中加载业务对象
        /// </summary>
        /// <returns></returns>
        private AbstractBusinessMetadata LoadFromDistribudeCache(string layoutViewId = "")
        {
            // Returns null when no row exists, when the stored version differs, or when anything
            // throws. Load then falls back to a full build.
            try
            {
                string sql = string.Format("select {0} FROM t_Meta_ObjectTypeCache where FId=@id", "FValue,FVerSion");
                byte[] result = null;
                using (IDataReader reader = DBUtils.ExecuteReader(Context, sql, new SqlParam("@id", KDDbType.AnsiString, this.GetCacheKey(layoutViewId))))
                {
                    if (reader.Read())
                    {
                        string ver = this.GetMetaDataVer();
                        string resultVer = DBReaderUtils.GetString(reader, "FVersion");
                        //如果服务器发布了主版本，语言变更，元数据变更导致缓存无效
                        if (ver.Equals(resultVer))
                        {
                            result = DBReaderUtils.GetValue<byte[]>(reader, "FValue");
                        }
                    }
                    reader.Close();
                }
                if (result != null)
                {
                    // Cached values are stored with full locale values, so reading them back uses
                    // the full-locale binder and a JSON serializer with IsLocaleValueFull.
                    DcxmlBinder binder = _proxy.CreateFullLocaleValueDcxmlBinder();
                    DcJsonSerializer json = new DcJsonSerializer(binder);
                    json.IsLocaleValueFull = true;
                    AbstractBusinessMetadata metaData = (AbstractBusinessMetadata)json.DeserializeFromBSON(result, null);
                    // A cached copy gets the same finishing steps as a fresh load: the runtime
                    // flag, the extended properties and the AfterRead event.
                    metaData.RunTime = _bRunTime;
                    this.SetExtPropertyValue(metaData);
                    _proxy.Metadata = (metaData);
                    _proxy.FireAfterRead();
                    return metaData;
                }
            }
            catch
            {
                //缓存读取失败时按正常方式加载
            }
            return null;
        }

        /// <summary>
        /// 设置分布式缓存
        /// 运行时才有必要加载到缓存中
        /// </summary>
        /// <returns></returns>
        private void SetDistribudeCache(string layoutViewId, AbstractBusinessMetadata meta)
        {
            // Replaces the cache row by deleting and then inserting under the same key. Both
            // statements run in a RequiresNew scope and are completed together. Any failure is
            // swallowed, so a caching error never fails the load.
            try
            {
                string delete = @" delete from t_Meta_ObjectTypeCache where FId=@id";
                string insert = @"insert into t_Meta_ObjectTypeCache(FId,FValue,FVersion) values(@id,@value,@version)";
                DcxmlBinder binder = this._proxy.CreateFullLocaleValueDcxmlBinder();
                DcJsonSerializer json = new DcJsonSerializer(binder);
                json.SerializeComplexProperty = true;
                json.IsLocaleValueFull = true;

                SqlParam p1 = new SqlParam("@id", KDDbType.AnsiString, this.GetCacheKey(layoutViewId));
                // The whole metadata is stored as BSON with complex properties included, together
                // with the current version string that LoadFromDistribudeCache compares against.
                SqlParam p2 = new SqlParam("@value", KDDbType.Binary, json.SerializeToBSON(meta, null));
                SqlParam p3 = new SqlParam("@version", KDDbType.AnsiString, this.GetMetaDataVer());

                //同时把本实例设置成分布式缓存
                using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.Execute(this.Context, delete, p1);
                    DBUtils.Execute(this.Context, insert, new List<SqlParam> { p1, p2, p3 });
                    scope.Complete();
                }
            }
            catch
            {
                //序列化失败，也不进行后续处理
            }
        }
        #endregion
    }
}
