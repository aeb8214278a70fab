/*
 * Wraps one form-metadata service plug-in, chosen by the domain model, and forwards metadata
 * lifecycle calls to it: serialize, deserialize, resource get/load, read, table name, binder
 * creation, save and delete. When no plug-in exists, calls return empty or default results. The
 * constructor builds the plug-in by reflection through a (Context, DomainModel) constructor,
 * falling back to a fixed default class when the configured name does not resolve. Outside the
 * management site it also fills a static, process-wide table of extra after-read plug-ins, keyed
 * by database id then object id, when the current database is not yet in it. FireAfterRead runs
 * the main plug-in and then, only when IsRunTime is set, the extra plug-ins for the current form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Core.Metadata.ServicePlugIn.Args;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 服务端插件创建
    /// </summary>
    internal class MetadtaServicePlugInProxy
    {
        /// <summary>
        /// Assembly-qualified type name used when the domain model's class name cannot be resolved
        /// to a type.
        /// </summary>
        public const string plugIn = "Kingdee.BOS.App.Core.MetaServicePlugIn.FormMetaServicePlugIn,Kingdee.BOS.App.Core";
        /// <summary>
        /// Stays null when the domain model names no service class. Every forwarding method checks
        /// for this.
        /// </summary>
        private AbstractMetadtaServicePlugIn _plugIn;
        /// <summary>
        /// Must be set by the caller for the extra plug-ins in FireMetaPluginAfterRead to run at
        /// all.
        /// </summary>
        internal bool IsRunTime { get; set; }
        /// <summary>
        /// 插件堆栈列表
        /// </summary>
        private static ConcurrentDictionary<string, ConcurrentDictionary<string, List<AbstractDynamicFormMetaServicePlugIn>>> dicAllMetaPlugin;

        /// <summary>
        /// Kept so FireMetaPluginAfterRead can select the plug-in table for this database id.
        /// </summary>
        private Context context;

        public MetadtaServicePlugInProxy(Context ctx, DomainModel domainModel)
        {
            context = ctx;
            // With no class name configured, neither the plug-in nor the extension table is
            // created, and _plugIn stays null.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(domainModel.MetadataServiceClass))
            {
                Type plugInType = TypesContainer.GetOrRegister(domainModel.MetadataServiceClass);

                if (plugInType == null)
                    plugInType = TypesContainer.GetOrRegister(plugIn);

                // The chosen type is instantiated through its constructor taking Context and
                // DomainModel, and the result is cast to the plug-in base type.
                ConstructorInfo constructor = plugInType.GetConstructor(new Type[] { typeof(Context), typeof(DomainModel) });
                this._plugIn = (AbstractMetadtaServicePlugIn)constructor.Invoke(new object[] { ctx, domainModel });

                // On the management site this constructor never loads the extension table.
                bool isManage = KDConfiguration.Current.IsManagementSite;
                if (!isManage)
                {
                    // The table is loaded only when the static dictionary is missing or lacks this
                    // database id. Later proxies for the same database reuse the stored entry.
                    if (dicAllMetaPlugin == null || !dicAllMetaPlugin.Keys.Contains(context.DBId))
                    {
                        GetMetaPluginList(ctx);
                    }
                }
            }
            _domainModel = domainModel;
        }

        private void GetMetaPluginList(Context ctx)
        {
            if (dicAllMetaPlugin == null)
            {
                dicAllMetaPlugin = new ConcurrentDictionary<string, ConcurrentDictionary<string, List<AbstractDynamicFormMetaServicePlugIn>>>();
            }

            // A missing table stores an empty entry for this database, so later constructors find
            // the id and do not check again.
            if (!DBUtils.IsExistTable(ctx, "T_META_FORMMETASERVICEPLUGIN"))
            {
                dicAllMetaPlugin[ctx.DBId] = new ConcurrentDictionary<string, List<AbstractDynamicFormMetaServicePlugIn>>();
                return;
            }

            ConcurrentDictionary<string, List<AbstractDynamicFormMetaServicePlugIn>> dicPlugin = new ConcurrentDictionary<string, List<AbstractDynamicFormMetaServicePlugIn>>();
            // Ordering by object id then FSEQ makes each object's list hold its plug-ins in
            // sequence order. FireMetaPluginAfterRead calls them in that order.
            string str = @"SELECT FOBJECTID,FCLASSNAME FROM T_META_FORMMETASERVICEPLUGIN                             
                              ORDER BY FOBJECTID,FSEQ";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, str))
            {
                while (reader.Read())
                {
                    Type type = TypesContainer.GetOrRegister(DBReaderUtils.GetString(reader, "FCLASSNAME"));
                    // Class names that do not resolve are skipped. Types that do not derive from
                    // AbstractDynamicFormMetaServicePlugIn give null from the as-cast and are
                    // skipped too.
                    if (type == null)
                        continue;
                    var FObjectID = DBReaderUtils.GetString(reader, "FOBJECTID");
                    // One instance per row, built with a parameterless constructor. Because the
                    // table is static, these instances are shared by every proxy for the same
                    // database.
                    AbstractDynamicFormMetaServicePlugIn plugIn = System.Activator.CreateInstance(type) as AbstractDynamicFormMetaServicePlugIn;
                    if (plugIn != null)
                    {
                        // TryAdd keeps an existing list, so several rows with the same object id
                        // accumulate in one list.
                        dicPlugin.TryAdd(FObjectID, new List<AbstractDynamicFormMetaServicePlugIn>());
                        dicPlugin[FObjectID].Add(plugIn);
                    }
                }
            }
            // The finished dictionary is stored whole after reading, replacing any previous entry
            // for this database.
            dicAllMetaPlugin[ctx.DBId] = dicPlugin;
        }

        internal string Serialize(AbstractBusinessMetadata metadata)
        {
            if (this._plugIn != null)
            {
                var args = new SerializingArgs();
                // The plug-in receives the metadata before OnSerializing, and the xml it places in
                // args is returned. Without a plug-in the result is an empty string.
                this._plugIn.Metadata = metadata;
                this._plugIn.OnSerializing(args);
                return args.Xml;
            }
            else
            {
                return "";
            }
        }

        internal ResourceData GetMetadataResource(int localeId)
        {
            if (this._plugIn != null)
            {
                var args = new GetMetadataResourceArgs(localeId);
                this._plugIn.OnGetMetadataResource(args);
                return args.ResourceData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when there is no plug-in or the plug-in leaves args.Metadata unset.
        /// </summary>
        internal AbstractBusinessMetadata Deserializtion(string xml)
        {
            if (this._plugIn != null)
            {
                var args = new DeserializationArgs(xml);
                this._plugIn.OnDeserialization(args);
                return args.Metadata;
            }
            return null;
        }

        public AbstractBusinessMetadata Metadata
        {
            get
            {
                if (_plugIn != null)
                {
                    return _plugIn.Metadata;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this._plugIn != null)
                    _plugIn.Metadata = value;
            }
        }

        internal void LoadMetadataResource(ResourceData resource, int localeId)
        {
            if (this._plugIn != null)
            {
                var args = new OnLoadMetadataResourceArgs(resource, localeId);
                this._plugIn.OnLoadMetadataResource(args);
            }
        }

        internal void FireAfterRead()
        {
            if (this._plugIn != null)
            {
                this._plugIn.AfterRead(new AfterReadArgs());
            }
            // Extra plug-ins run after the main one and are reached even when _plugIn is null.
            FireMetaPluginAfterRead();
        }

        /// <summary>
        /// 触发元数据服务端插件扩展点
        /// </summary>
        private void FireMetaPluginAfterRead()
        {
            if (!IsRunTime)
                return;
            // Each gate returns silently: no table, metadata that is not FormMetadata, no entry
            // for this database, or no list for this metadata id.
            if (dicAllMetaPlugin == null || dicAllMetaPlugin.Count <= 0 || Metadata == null || !(Metadata is FormMetadata))
                return;
            if (!dicAllMetaPlugin.ContainsKey(context.DBId))
                return;
            List<AbstractDynamicFormMetaServicePlugIn> lstMetaPlugin; dicAllMetaPlugin[context.DBId].TryGetValue(Metadata.Id, out lstMetaPlugin);
            if (lstMetaPlugin != null)
            {
                for (int i = 0; i < lstMetaPlugin.Count; i++)
                {
                    //异常不影响原功能
                    var servicePlugIn = lstMetaPlugin[i];
                    try
                    {
                        // Each extra plug-in gets a fresh args object. An exception from one is
                        // swallowed, so the remaining plug-ins still run.
                        servicePlugIn.AfterRead(new AfterMetaReadArgs(Metadata as FormMetadata, context));
                    }
                    catch
                    {
                        //扩展插件异常不能影响原功能
                    }
                }
            }
        }
        /// <summary>
        /// The args object is returned even without a plug-in, carrying its default values.
        /// </summary>
        internal GetTableNameArgs FireOnGetTableName()
        {
            GetTableNameArgs args = new GetTableNameArgs();
            if (this._plugIn != null)
            {
                this._plugIn.OnGetTableName(args);
            }
            return args;
        }

        internal DcxmlBinder CreateDcxmlBinder()
        {
            DcxmlBinder binder = null;
            if (this._plugIn != null)
            {
                binder = _plugIn.CreateDcxmlBinder();
            }
            // Falls back to a binder over the stored domain model when the plug-in is absent or
            // returns null.
            if (binder == null)
            {
                binder = new DomainModleDcxmlBinder(_domainModel);
            }
            return binder;
        }

        /// <summary>
        /// Tried in order: the plug-in's full-locale binder, then its standard binder, then the
        /// domain model's full-locale binder.
        /// </summary>
        internal DcxmlBinder CreateFullLocaleValueDcxmlBinder()
        {
            DcxmlBinder binder = null;
            if (this._plugIn != null)
            {
                binder = this._plugIn.CreateFullLocaleValueDcxmlBinder();
                if (binder == null)
                {
                    binder = _plugIn.CreateDcxmlBinder();
                }
            }
            if (binder == null)
            {
                binder = _domainModel.GetFullLocaleValueDcxmlBinder();
            }
            return binder;
        }

        private DomainModel _domainModel;


        internal void FireOnLoadEmbedRefObject()
        {
            if (this._plugIn != null)
            {
                this._plugIn.OnLoadEmbedRefObject(new AfterReadArgs());
            }
        }

        /// <summary>
        /// Save and delete events reach only the main plug-in. The extra plug-ins are used only
        /// after read.
        /// </summary>
        internal void FireBeforeSave(BeforeSaveMetadataArgs args)
        {
            if (_plugIn != null)
            {
                _plugIn.BeforeSave(args);
            }
        }

        internal void FireAfterSave()
        {
            if (this._plugIn != null)
            {
                this._plugIn.AfterSave(new EventArgs());
            }
        }

        internal void FireAfterSaveTransaction()
        {
            if (this._plugIn != null)
            {
                this._plugIn.AfterSaveTransaction(new EventArgs());
            }
        }

        internal void FireAfterDelete()
        {
            if (this._plugIn != null)
            {
                this._plugIn.AfterDelete(new EventArgs());
            }
        }
    }
}
