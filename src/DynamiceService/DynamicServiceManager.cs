/*
 * Stores form service models as XML in t_meta_dynamicservicemodel and reads them back. Form id,
 * operation id and status are kept in their own columns beside the serialized metadata, so rows
 * can be filtered without parsing XML. Writes serialize the model through one shared
 * DataContractSerializer wrapper, and reads select the fmetadata column and deserialize it. New
 * checks that no other service already claims the same form and operation before it inserts, while
 * Update rewrites the row by service id. Each public method fetches IDBService from ServiceHelper
 * on every call.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.DynamicService;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Kingdee.BOS.App.Core.DynamiceService
{
    public class DynamicServiceManager : IDynamiceServiceModelManager
    {
        private class FormServiceModelSerializer
        {
            /// <summary>
            /// Created once, when the nested class is first used, and reused by every read and
            /// write.
            /// </summary>
            private static DCSerializer<FormServiceModel>ser = new DCSerializer<FormServiceModel>();
            public static FormServiceModel Deserialize(string xml)
            {
                return ser.Deserilize(xml);
            }
            internal static string Serialize(FormServiceModel model)
            {
                return ser.Serilize(model);
            }
        }
        public IEnumerable<FormServiceModel> GetByFormId(Context ctx, string formid)
        {
            IDBService svc = ServiceHelper.GetService<IDBService>();
            string sql = "SELECT * FROM T_META_DYNAMICSERVICEMODEL";
            List<SqlParam> ps = new List<SqlParam>();
            if (!ObjectUtils.IsNullOrEmpty(formid))
            {
                // A null or empty formid skips the filter, so the method then returns every stored
                // model, the same as GetAll.
                sql += " WHERE FFORMID=@FFORMID";
                ps.Add(new SqlParam("@FFORMID", System.Data.DbType.AnsiString, formid));
            }
            DynamicObjectCollection rs = svc.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, ps.ToArray());
            // Select is deferred, so the XML is deserialized only when the caller enumerates the
            // result. Malformed metadata therefore throws at that point, and each new enumeration
            // deserializes again.
            return rs.Select(r => FormServiceModelSerializer.Deserialize(r["fmetadata"].ToString()));
        }

        public void Delete(Context ctx, string svcId)
        {
            IDBService svc = ServiceHelper.GetService<IDBService>();
            string sql = "delete from t_meta_dynamicservicemodel where fid=@fid";
            svc.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, new SqlParam[] { new SqlParam("@fid", System.Data.DbType.AnsiString, svcId) });
        }

        public FormServiceModel Get(Context ctx, string svcId)
        {
            IDBService svc = ServiceHelper.GetService<IDBService>();
            string sql = "select fmetadata from t_meta_dynamicservicemodel where fid=@fid";
            // First throws InvalidOperationException when no row has this id, so a missing service
            // surfaces here as an exception, not as null.
            string xml = svc.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, new SqlParam[] { new SqlParam("@fid", System.Data.DbType.AnsiString, svcId) }).First()["fmetadata"].ToString();
            return FormServiceModelSerializer.Deserialize(xml);
        }

        public void New(Context ctx, FormServiceModel model)
        {
            IDBService svc = ServiceHelper.GetService<IDBService>();
            string svcId = model.ServiceId;
            string fid = model.FormId;
            string opid = model.OperationId;
            // Must run before the insert. It rejects a model whose form and operation pair already
            // belongs to another service id.
            this.ValidateSave(svc, ctx, svcId, fid, opid);
            string xml = FormServiceModelSerializer.Serialize(model);
            string sql = "insert t_meta_dynamicservicemodel(fid,fformid,foperationid,fmetadata,fstatus) values(@fid,@fformid,@foperationId,@fmetadata,@fstatus)";
            // Status is stored as the character '1' for true and '0' for false.
            List<SqlParam> ps = new List<SqlParam>()
            {
                new SqlParam("@fid", System.Data.DbType.AnsiString,svcId),
                new SqlParam("@fformid", System.Data.DbType.AnsiString,fid),
                new SqlParam("@foperationId", System.Data.DbType.AnsiString,opid),
                new SqlParam("@fmetadata", System.Data.DbType.Xml,xml),
                new SqlParam("@fstatus", System.Data.DbType.AnsiString,model.Status?'1':'0'),
            };
            svc.Execute(ctx, sql, ps);
        }

        public void Update(Context ctx, FormServiceModel model)
        {
            IDBService svc = ServiceHelper.GetService<IDBService>();
            string svcId = model.ServiceId;
            string fid = model.FormId;
            string opid = model.OperationId;
            string xml = FormServiceModelSerializer.Serialize(model);
            // No ValidateSave call precedes this write. The row is matched only by fid, and every
            // other column is overwritten from the model.
            string sql = "update  t_meta_dynamicservicemodel set fformid=@fformid,foperationid=@foperationid,fmetadata=@fmetadata,fstatus=@fstatus where fid=@fid";
            List<SqlParam> ps = new List<SqlParam>()
            {
                new SqlParam("@fformid", System.Data.DbType.AnsiString,fid),
                new SqlParam("@foperationId", System.Data.DbType.AnsiString,opid),
                new SqlParam("@fmetadata", System.Data.DbType.Xml,xml),
                new SqlParam("@fstatus", System.Data.DbType.AnsiString,model.Status?'1':'0'),
                new SqlParam("@fid", System.Data.DbType.AnsiString,svcId),
            };
            svc.Execute(ctx, sql, ps);
        }

        private void ValidateSave(IDBService svc,Context ctx, string svcId, string fid, string opId)
        {
            // Counts rows with the same form and operation but a different fid, so a service saved
            // again under its own id does not count against itself. For example, if service A
            // already maps form F operation Save, saving service B with F and Save gives a count
            // of 1 and throws. Saving A again gives 0.
            string sql = "select count(0) from  t_meta_dynamicservicemodel where fformid=@fformid and foperationid=@foperationid and  fid!=@fid";
            SqlParam[] ps = new SqlParam[] { new SqlParam("@fformid", System.Data.DbType.AnsiString, fid),
                new SqlParam("@foperationId", System.Data.DbType.AnsiString,opId)
                ,new SqlParam("@fid",System.Data.DbType.AnsiString,svcId)
            };
            int count = DBUtils.ExecuteScalar<int>(ctx, sql, 0, ps);
            if (count > 0)
            {
                // The message is a localized resource with the operation id placed into {0}.
                throw new Kingdee.BOS.KDBusinessException("#####", string.Format(ResManager.LoadKDString("操作{0}已经定义为服务，不可以再定义", "002002030021237", SubSystemType.BASE), opId));
            }
        }
        public IEnumerable<FormServiceModel> GetAll(Context ctx)
        {
            IDBService svc = ServiceHelper.GetService<IDBService>();
            string sql = "select * from t_meta_dynamicservicemodel";
            DynamicObjectCollection rs = svc.ExecuteDynamicObject(ctx, sql, null, null, System.Data.CommandType.Text, new SqlParam[] { });
            return rs.Select(r => FormServiceModelSerializer.Deserialize(r["fmetadata"].ToString()));
        }


        private class DCSerializer<T> : IDisposable
        {
            DataContractSerializer Ser;
            public DCSerializer()
            {
                this.Ser = new DataContractSerializer(typeof(T));
            }
            public string Serilize(T model)
            {
                // A null model yields null rather than an empty XML string.
                if (model == null)
                {
                    return null;
                }
                StringBuilder sb = new StringBuilder();
                // The writer must be disposed before sb is read, because disposing flushes the
                // buffered XML into the builder.
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    Ser.WriteObject(writer, model);
                }
                return sb.ToString();
            }
            public T Deserilize(string xml)
            {
                T model = default(T);
                // A null xml skips parsing and returns default(T).
                if (xml != null)
                {
                    // XmlWriter writing to a StringBuilder declares UTF-16 in its header, so the
                    // text is read as text, not as bytes of another encoding.
                    using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                    {
                        model = (T)Ser.ReadObject(reader);
                    }
                }
                return model;
            }

            public void Dispose()
            {
                // Only drops the serializer reference. Any later Serilize or Deserilize call on
                // this instance would dereference null.
                this.Ser = null;
            }
        }
    }
}
