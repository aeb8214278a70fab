/*
 * Copies per-field visibility rows for one form out of T_META_SINGLEORGVISIBLE and back in.
 * Generate reads the form's FFieldKey/FNotVisible rows into a SingleOrgVisibles package.
 * ExecuteUpdate later writes each row of such a package only when that form and field pair is not
 * yet present.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData.Visible;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
namespace Kingdee.BOS.App.Core.PreInsertData
{
    public class SingleOrgVisiblePIDService : AbstractInsertDataService
    {
        private static Func<IDataRecord, SingleOrgVisible> dpv;

        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // Nothing is produced for the multi-language pass, since these rows have no
            // language-dependent text.
            if (IsGenerateMultiLanguageObject(iLocaleId)) return null;

            SingleOrgVisibles singleorgvisibles = new SingleOrgVisibles();
            string sSql = string.Format(@"SELECT FFieldKey,FNotVisible FROM {0} WHERE FFormId=@FFormId", "T_META_SINGLEORGVISIBLE");
            IEnumerable<IDataRecord> dpvs = DBUtils.ExecuteEnumerable(ctx, sSql, System.Data.CommandType.Text, new SqlParam("@FFormId", DbType.AnsiString, metaData.Id)).AsEnumerable();

            // Select is deferred, so the records are read and mapped only when AddRange enumerates
            // them below.
            IEnumerable<SingleOrgVisible> svs = dpvs.Select(p => new SingleOrgVisible()
            {
                FieldKey = DBReaderUtils.GetValue<string>(p, "FFieldKey"),
                NotVisible = DBReaderUtils.GetValue<int>(p, "FNotVisible"),
            });

            singleorgvisibles.FormId = metaData.Id;
            singleorgvisibles.items.AddRange(svs);
            // A form with no visibility rows yields null instead of an empty package.
            if (ListUtils.IsEmpty(singleorgvisibles.items)) return null;

            return base.CreateListPreDataStruct(singleorgvisibles);
        }

        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            SingleOrgVisibles singleorgvisibles = data as SingleOrgVisibles;
            // A null or empty package writes nothing and returns the base _results unchanged.
            if (ObjectUtils.IsNullOrEmpty(singleorgvisibles)) return _results;

            // NotVisible is an int, so it goes into the text as a plain number ({1}). Form id and
            // field key are bound twice with the same values, once for the existence check and
            // once for the insert. An existing row is left as it is, so running the import again
            // neither duplicates rows nor overwrites a changed FNotVisible.
            string sSql = @"IF NOT EXISTS(SELECT 1 FROM {0} WHERE FFieldKey=@FFieldKey AND FFormId=@FFormId) INSERT INTO {0}(FFormId,FFieldKey,FNotVisible) VALUES (@FNewFormId,@FNewFieldKey,{1}) ";

            List<SqlObject> sqlList = new List<SqlObject>();
            foreach (SingleOrgVisible sv in singleorgvisibles.items)
            {
                sqlList.Add(new SqlObject(string.Format(sSql, "T_META_SINGLEORGVISIBLE", sv.NotVisible), new List<SqlParam>()
                {
                    new SqlParam("@FFieldKey", DbType.AnsiString, sv.FieldKey),
                    new SqlParam("@FFormId", DbType.AnsiString, singleorgvisibles.FormId),
                    new SqlParam("@FNewFormId", DbType.AnsiString, singleorgvisibles.FormId),
                    new SqlParam("@FNewFieldKey", DbType.AnsiString, sv.FieldKey),
                }));
            }

            // Only one batch round trip is made, and none when the package had no items.
            if (!ListUtils.IsEmpty(sqlList))
            {
                DBUtils.ExecuteBatch(ctx, sqlList);

            }
            return _results;
        }
    }
}
