/*
 * Exports a form's view layouts (rows of T_META_OBJECTTYPEVIEW whose FDependencyObjectID is the
 * form id) as pre-insert data and imports them again. Generate reads rows directly with SQL. In
 * locale mode it reads the _L rows for one locale; otherwise it reads the full base rows. Each
 * kernel XML value is re-indented, has its UTF-8 header removed and is wrapped in CDATA.
 * ExecuteUpdate replaces locale rows with a delete-then-insert in SQL. Base views are deleted by
 * id and saved again through SaveService, using a DynamicObjectType cached per database and
 * metadata version.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using DBUtils = Kingdee.BOS.App.Data.DBUtils;
using IDataReader = System.Data.IDataReader;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Collections.Concurrent;
using System;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    public class BillMultiViewPIDService : AbstractInsertDataService
    {
        /// <summary>
        /// Shared cache of the BOS_BillMultiView runtime type. The key combines database id, form
        /// id and metadata version, so loading happens only once per version.
        /// </summary>
        private static ConcurrentDictionary<string, DynamicObjectType> dctDynamicObjectType = new ConcurrentDictionary<string, DynamicObjectType>();

        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            Form form = metaData.BusinessInfo.GetForm();
            if (IsGenerateMultiLanguageObject(iLocaleId))
            {
                string sqlStr = string.Empty;

                //获取界面样式数据
                BillMultiViews_L billMultiViews = null;
                // With an empty form id no query runs, billMultiViews stays null, and the method
                // returns null below.
                if (!StringUtils.IsEmpty(form.Id))
                {
                    billMultiViews = new BillMultiViews_L();
                    BillMultiView_L billMultiViewData = null;
                    // The left join to the base table supplies FDependencyObjectID for the filter.
                    // FLOCALEID limits the rows to the single locale being exported.
                    sqlStr = string.Format("select {0}.FPkid, {0}.FID, FName, FKernelXmlLang from {0} left join {1} on {1}.fid = {0}.fid where FDependencyObjectID  = '{2}' and FLOCALEID = '{3}'",
                                           "T_META_OBJECTTYPEVIEW_L",
                                           "T_META_OBJECTTYPEVIEW",
                                           form.Id, iLocaleId);
                    using (IDataReader reader = (IDataReader)DBUtils.ExecuteReader(ctx, sqlStr))
                    {
                        while (reader.Read())
                        {
                            billMultiViewData = new BillMultiView_L();
                            billMultiViewData.LocaleId = iLocaleId;
                            billMultiViewData.Id = DBReaderUtils.GetString(reader, "FID");
                            billMultiViewData.PkId = DBReaderUtils.GetString(reader, "FPkId");
                            billMultiViewData.Name = DBReaderUtils.GetString(reader, "FName");
                            // FormatXML re-indents the language XML and returns null or empty
                            // input unchanged, so the CDATA step below only runs when there is
                            // text.
                            billMultiViewData.KernelXmlLang = FormatXML(DBReaderUtils.GetString(reader, "FKernelXmlLang"));
                            
                            if(!string.IsNullOrWhiteSpace(billMultiViewData.KernelXmlLang)){
                                 // The UTF-8 XML declaration is removed before wrapping, so the
                                 // value can sit as raw text inside the CDATA section.
                                 billMultiViewData.KernelXmlLang = billMultiViewData.KernelXmlLang.Replace(PreInsertDataConst.XMLHead_UTF8, "");
                                //带CDATA
                                 billMultiViewData.KernelXmlLang = string.Format("<![CDATA[{0}]]>", billMultiViewData.KernelXmlLang);
                            }
                           
                            billMultiViews.Add(billMultiViewData);
                        }
                        reader.Close();
                    }
                }
                if (billMultiViews == null || billMultiViews.Items.Count == 0) return null;
                return CreateListPreDataStruct(billMultiViews);
            }
            else
            {
                string sqlStr = string.Empty;
                //获取form的表单数据
                BillMultiViews billMultiViews = new BillMultiViews();
                BillMultiView billMultiViewData = null;
                // Reads all columns of every view that depends on this form. Unlike the locale
                // branch, this branch has no empty-id check.
                sqlStr = string.Format(" SELECT * FROM {0} WHERE FDependencyObjectID='{1}' ", "T_META_OBJECTTYPEVIEW", form.Id);
                using (IDataReader reader = (IDataReader)DBUtils.ExecuteReader(ctx, sqlStr))
                {
                    while (reader.Read())
                    {
                        billMultiViewData = new BillMultiView();
                        billMultiViewData.Id = DBReaderUtils.GetString(reader, "FID");
                        billMultiViewData.DevType = DBReaderUtils.GetString(reader, "FDEVTYPE");
                        billMultiViewData.Version = DBReaderUtils.GetString(reader, "FVersion");
                        billMultiViewData.MainVersion = DBReaderUtils.GetString(reader, "FMainVersion");
                        // FMODIFIERID and FMODIFYDATE are read as strings and then converted, so a
                        // value that is not numeric, or not a date, throws here.
                        billMultiViewData.ModifierId = Convert.ToInt64(DBReaderUtils.GetString(reader, "FMODIFIERID"));
                        // Several text columns are trimmed, which removes any padding stored with
                        // them.
                        billMultiViewData.ComputerInfo = DBReaderUtils.GetString(reader, "FCOMPUTERINFO").Trim();
                        billMultiViewData.BaseObjectId = DBReaderUtils.GetString(reader, "FBASEOBJECTID").Trim();
                        billMultiViewData.ModifyDate = Convert.ToDateTime(DBReaderUtils.GetString(reader, "FMODIFYDATE"));
                        billMultiViewData.SupplierName = DBReaderUtils.GetString(reader, "FSUPPLIERNAME").Trim();
                        billMultiViewData.Password = DBReaderUtils.GetString(reader, "FPASSWORD").Trim();
                        billMultiViewData.KernelXml = FormatXML(DBReaderUtils.GetString(reader, "FKERNELXML"));
                        billMultiViewData.DependencyObjectId = DBReaderUtils.GetString(reader, "FDEPENDENCYOBJECTID").Trim();
                        billMultiViewData.InheritPath = DBReaderUtils.GetString(reader, "FINHERITPATH").Trim();
                        
                        if (!string.IsNullOrWhiteSpace(billMultiViewData.KernelXml))
                        {
                            billMultiViewData.KernelXml = billMultiViewData.KernelXml.Replace(PreInsertDataConst.XMLHead_UTF8, "");
                            billMultiViewData.KernelXml = string.Format("<![CDATA[{0}]]>", billMultiViewData.KernelXml);
                        }
                        billMultiViews.Add(billMultiViewData);
                    }
                    reader.Close();
                }
                if (billMultiViews.Items.Count > 0) return CreateListPreDataStruct(billMultiViews);
                return null;
            }
        }

        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            if (data == null)
            {
                return _results;
            }
            DynamicObjectType dynamicObjectType;
            MetaDataService service = new MetaDataService();
            string cacheKey = ctx.DBId + "BOS_BillMultiView"
                + service.GetFormMetaDataVerion(ctx, "BOS_BillMultiView");
            if (!dctDynamicObjectType.TryGetValue(cacheKey, out dynamicObjectType))
            {
                FormMetadata meta = (FormMetadata)service.Load(ctx, "BOS_BillMultiView", true);
                dynamicObjectType = meta.BusinessInfo.GetDynamicObjectType();
                dctDynamicObjectType[cacheKey] = dynamicObjectType;
            }
            // Locale rows skip the cached type and go straight to T_META_OBJECTTYPEVIEW_L through
            // SQL.
            if (IsMultiLanguageObject(data))
            {
                BillMultiViews_L billMultiViews = data as BillMultiViews_L;
                List<SqlObject> sqlObjectList = new List<SqlObject>();
                List<SqlParam> sqlParamList = null;
                foreach (BillMultiView_L viewData in billMultiViews.Items)
                {
                    if (!StringUtils.IsEmpty(viewData.PkId))
                    {

                        //删除语言表
                        string templatedeleteSql = "DELETE FROM {0} WHERE FPKID=@FPKID";
                        // The two deletes run at once, one by one, while the inserts are only
                        // collected for a later batch. They clear both the row with the same PkId
                        // and any other row for this view and locale, so the insert cannot produce
                        // a duplicate.
                        string sql = string.Format(templatedeleteSql, "T_META_OBJECTTYPEVIEW_L");
                        DBUtils.Execute(ctx, sql, new List<SqlParam> { new SqlParam("@FPKID", DbType.AnsiString, viewData.PkId) });

                        string templatedeleteSql1 = "DELETE FROM {0} WHERE FID=@FID and FLocaleID=@FLocaleID";
                        string sql1 = string.Format(templatedeleteSql1, "T_META_OBJECTTYPEVIEW_L");
                        DBUtils.Execute(ctx, sql1, new List<SqlParam> { new SqlParam("@FID", DbType.AnsiString, viewData.Id), new SqlParam("@FLocaleID", DbType.Int32, viewData.LocaleId) });
                        string sqlStr = string.Format("INSERT INTO {0}(FPKID, FID, FLocaleID, FName, FKernelXmlLang)", "T_META_OBJECTTYPEVIEW_L")
                                           + " VALUES (@FPKID,@FId, @FLocaleID, @FName, @FKernelXmlLang)";
                        sqlParamList = new List<SqlParam>();
                        sqlParamList.Add(new SqlParam("@FPKID", DbType.AnsiString, viewData.PkId));
                        sqlParamList.Add(new SqlParam("@FId", DbType.AnsiString, viewData.Id));
                        sqlParamList.Add(new SqlParam("@FLocaleID", DbType.Int32, viewData.LocaleId));
                        sqlParamList.Add(new SqlParam("@FName", DbType.String, viewData.Name));
                        // The kernel XML is bound as DbType.Xml, still carrying the CDATA wrapper
                        // added by Generate.
                        sqlParamList.Add(new SqlParam("@FKernelXmlLang", DbType.Xml, viewData.KernelXmlLang));
                        sqlObjectList.Add(new SqlObject(sqlStr, sqlParamList));
                    }
                }
                if (sqlObjectList.Count > 0)
                {
                    DBUtils.ExecuteBatch(ctx, sqlObjectList);
                }
                return _results;
            }

            BillMultiViews views = data as BillMultiViews;
            // Each base view is first removed by FID from T_META_OBJECTTYPEVIEW and then saved
            // whole through SaveService. A view that already exists is therefore replaced, not
            // merged.
            if (views.Items != null)
            {
                foreach (BillMultiView viewData in views.Items)
                {
                    string templatedeleteSql = "DELETE FROM {0} WHERE FID=@FID";
                    string sql = string.Format(templatedeleteSql, "T_META_OBJECTTYPEVIEW");
                    DBUtils.Execute(ctx, sql, new List<SqlParam> { new SqlParam("@FID", DbType.AnsiString, viewData.Id) });

                    SaveService saveService = new SaveService();
                    DynamicObject obj = viewData.BuildDynamicObject(dynamicObjectType);
                    saveService.Save(ctx, new[] { obj });
                    // Every saved view adds a success entry whose message holds its id. No error
                    // entries are added here.
                    _results.Add(new ExecuteResult() { IsError = false, Message = "viewId:" + viewData.Id, Path = "" });
                }
            }
            return _results;
        }

        private string FormatXML(string xml)
        {
            // Null or empty input is returned unchanged. Any other text must be well-formed XML,
            // or LoadXml throws.
            if (string.IsNullOrEmpty(xml)) return xml;
            StringBuilder xmlBuilder = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            // With a null XmlResolver, the parser does not fetch external DTDs or entities while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            using (StringWriter sw = new StringWriter(xmlBuilder))
            {
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    // Indented output is written with WriteTo, so an XML declaration in the source
                    // is written out too. Generate then strips that declaration.
                    xw.Formatting = Formatting.Indented;
                    doc.WriteTo(xw);
                }
            }
            return xmlBuilder.ToString();
        }
    }
}
