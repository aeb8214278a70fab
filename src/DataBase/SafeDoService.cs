/*
 * Runs SQL by key rather than by raw text. The static constructor fills one shared, thread-safe
 * map from GUID-string keys to fixed statements. The SafeDo and SafeDoDataSet overloads look up a
 * statement, optionally fill its {0}-style placeholders with string.Format, and pass it with any
 * SqlParam list to an IDBService fetched from ServiceHelper. A second path starts with
 * AddDynamicContent, which decodes script text and caches it for twenty minutes under a new GUID.
 * SafeDoDynamic, SafeDoDataSetDynamic and SafeXTDoDynamic later run that text by the same GUID, so
 * AddDynamicContent must come first, in the same cache area. SafeXTDoDynamic also splits the text
 * into statements, runs them one by one and can log each to an hourly file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web.Hosting;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.DataBase
{
    /// <summary>
    /// Instances keep no state of their own: the script table is static and shared by every
    /// instance and thread, and each method fetches its database service on demand.
    /// </summary>
    public class SafeDoService : ISafeDoService
    {
        /// <summary>
        /// Prefix written before every statement that SafeXTDoDynamic builds when bDialect is true.
        /// It is the same marker several registered scripts begin with, and the trailing newline
        /// keeps it on its own line ahead of the statement text.
        /// </summary>
        private const string _dialect = "/*dialect*/\n";
        /// <summary>
        /// Written only during Register and read afterwards, so lookups need no locking. The
        /// default string comparer is ordinal and case-sensitive: a key passed in lowercase will
        /// not find an entry registered in uppercase.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> SqlScripts;
        /// <summary>
        /// The runtime runs a static constructor once, before the type is first used, so the table
        /// is complete before any GetSqlScriptById call can read it.
        /// </summary>
        static SafeDoService()
        {
            SqlScripts = new ConcurrentDictionary<string, string>();
            Register();
        }

        private static void Register()
        {
            // The "select 1" form only tests whether a matching row exists; callers read the row
            // count, not the value.
            SqlScripts.TryAdd("02D20424-FE2A-4DEB-8F54-85A2B37703CB", @"select 1 from T_BAS_FileServerFileInfo WHERE FFILESTORAGE=@FFILESTORAGE");
            SqlScripts.TryAdd("0AAC714C-A20D-4431-8DBE-632A7667C2DA", @"SELECT T_META_OBJECTTYPEVIEW.FID, FName FROM T_META_OBJECTTYPEVIEW 
  LEFT JOIN T_META_OBJECTTYPEVIEW_L ON T_META_OBJECTTYPEVIEW.FID = T_META_OBJECTTYPEVIEW_L.FID
  WHERE FDependencyObjectID = @FDependencyObjectID and FLocaleId = @FLocaleId ORDER BY FName DESC");
            // CHARINDEX(...) = 1 matches rows whose FINHERITPATH begins with @FINHERITPATH. The
            // update therefore reaches the row with FID as well as every row whose path starts
            // with the given prefix.
            SqlScripts.TryAdd("272006ED-6BC8-42A9-906C-A3EC30E28CE8", @"UPDATE T_META_OBJECTTYPE SET FSUBSYSID=@FSUBSYSID WHERE FID = @FID OR CHARINDEX(@FINHERITPATH,FINHERITPATH) = 1");
            SqlScripts.TryAdd("EADF67B1-B196-402B-B2F3-094EDAEBEB80", @"UPDATE T_META_NEEDTYPEBILL SET FSUBSYSTEMID=@FSUBSYSTEMID WHERE FBILLFORMID=@FBILLFORMID");
            // This entry and the next filter on different parameter names, so each needs its own
            // SqlParam entry with the matching name.
            SqlScripts.TryAdd("52204313-D378-4559-B98C-814B4E763642", @"UPDATE T_SEC_OBJECTTYPEPERMISSION SET FPERMISSIONOBJECTID = ' ' WHERE FOBJECTTYPEID=@FOBJECTTYPEIDONE");
            SqlScripts.TryAdd("AF351D27-FAB5-4966-976E-AF61D6AB926C", @"UPDATE T_SEC_OBJECTTYPEPERMISSION SET FPERMISSIONCONTROL = @FPERMISSIONCONTROL,FFIELDCONTROL=@FFIELDCONTROL WHERE FOBJECTTYPEID=@FOBJECTTYPEIDTWO");
            SqlScripts.TryAdd("D57F25D9-3D63-4D4C-90E5-71D94902DDDB", @"select a.fid as fid , b.fname from t_meta_convertRule a left join t_meta_convertRule_l b on a.fid = b.fid where a.ftargetformid = @ftargetformid and b.flocaleid = @flocaleid");
            SqlScripts.TryAdd("F90B32CA-6B6B-48D9-85F0-B7F81A80A290", @"SELECT * FROM t_meta_lookupclass WHERE fformid=@fformid");
            SqlScripts.TryAdd("5CC2DAEC-7228-459B-88B0-832F47B0DAD7", @"SELECT * FROM t_meta_objecttypeview_l WHERE FID=@FID");
            
            // Three close variants of this lookup are registered: this one also joins the
            // installed-package table and sorts by name, the one at A09B0B84 has no sort, and the
            // one at 200DF47D also skips rows marked disabled.
            SqlScripts.TryAdd("99836E80-AF3A-400F-9954-55350FB8472F", @"select a.fid, lang.fname from t_meta_objecttype a left join t_meta_objecttype_l lang on a.fid = lang.fid 
  left join T_META_NOTEPRINTEXTEND ext on a.fid = ext.fid left join t_bos_installedpackage pkg on a.fpackageid = pkg.fpkgid 
  where a.fmodeltypeid = 600 and a.FBaseObjectID = @FBaseObjectID and (ext.flocaleid is null or ext.flocaleid = @flocaleid) and lang.flocaleid = @flocaleid order by fname asc");
            // Takes no parameters; the filter value is fixed in the text.
            SqlScripts.TryAdd("D5645908-C2EC-4770-A848-BC30E6FB0947", @"SELECT FDETAILFUNCID FROM T_META_CONSOLEDETAIL WHERE FDetailFuncId='57356f7f66935c'");
            // Insert, update, list and delete for the same table. The update leaves FCreateDate
            // untouched and sets only FModifyDate, which the list query sorts on, newest first.
            SqlScripts.TryAdd("E1D6C934-2DC8-4C55-958B-8336FE8C45F8", @"INSERT INTO T_BAS_CUSTOMREFERENCE (FID,FSourcePath,FItemName,FVersionInfo, FModifyDate, FCreateDate) VALUES (@FID,@FSourcePath,@FItemName,@FVersionInfo,@FModifyDate,@FCreateDate)");
            SqlScripts.TryAdd("DEEAC4A0-4584-43D0-8FDF-79F3DB15FEA6", @"UPDATE T_BAS_CUSTOMREFERENCE SET FSourcePath=@FSourcePath,FItemName=@FItemName,FVersionInfo=@FVersionInfo,FModifyDate=@FModifyDate WHERE FID=@FID");
            SqlScripts.TryAdd("7DF6A293-3799-4CD9-93EB-7F7F6DDFBE45", @"SELECT FID, FSourcePath, FItemName, FVersionInfo FROM T_BAS_CUSTOMREFERENCE order by FMODIFYDATE desc");
            SqlScripts.TryAdd("FFCD3DA7-E8BC-4848-99D1-FC7A628AFA85", @"delete from T_BAS_CUSTOMREFERENCE where FID = @FID");
            SqlScripts.TryAdd("E6FCF14A-559F-488A-BB91-4637840E0170", @"select FBASEOBJECTID  from t_meta_objecttype where fdevtype = @fdevtype");
            SqlScripts.TryAdd("6ABDEE16-B89F-4743-AB56-BBDE825B7B94", @"select distinct FDEPENDENCYOBJECTID from t_meta_objecttypeview where fpackageid is null");
            SqlScripts.TryAdd("3CEFF6F5-EDDA-4263-AF4C-849F3DD2A66E", @"SELECT 1 FROM T_META_OBJECTTYPEVIEW WHERE FDEPENDENCYOBJECTID = @FDEPENDENCYOBJECTID");

            SqlScripts.TryAdd("A09B0B84-76E2-4D1A-8E06-0E964C1BA35E", @"SELECT A.FID FID, LANG.FNAME FNAME FROM T_META_OBJECTTYPE A LEFT JOIN T_META_OBJECTTYPE_L LANG ON A.FID = LANG.FID 
  LEFT JOIN T_META_NOTEPRINTEXTEND EXT ON A.FID = EXT.FID WHERE A.FMODELTYPEID = 600 AND A.FBASEOBJECTID = @FBASEOBJECTID  AND (EXT.FLOCALEID IS NULL OR EXT.FLOCALEID = @FLOCALEID) AND LANG.FLOCALEID = @FLOCALEID");

            SqlScripts.TryAdd("200DF47D-75F0-4742-86BE-72E0B2F3EF66", @"select a.fid, lang.fname from t_meta_objecttype a left join t_meta_objecttype_l lang on a.fid = lang.fid 
  left join T_META_NOTEPRINTEXTEND ext on a.fid = ext.fid 
  where a.fmodeltypeid = 600 and a.FBaseObjectID =@FBaseObjectID and (ext.fdisabled is null or ext.fdisabled = 0) and (ext.flocaleid is null or ext.flocaleid = @flocaleid) and lang.flocaleid = @flocaleid order by fname asc");
            // Only raises the stored maximum: the row changes only when its current fnummax is
            // below @fnummax2. Example: stored 10, with both parameters 8, matches no row, so
            // nothing is written.
            SqlScripts.TryAdd("93534FAC-382D-432F-8F47-1ADDBE81EB0A", @"update T_BAS_BILLCODES set fnummax=@fnummax1 where fruleid=@fruleid and fnummax<@fnummax2");
            SqlScripts.TryAdd("77B82580-2037-4E23-BEC2-6AF45E95864C", @"SELECT A.FID, A.FCONDITIONTYPEID, A.FOPERATE, B.FNAME FROM T_MDL_FILTERCONDITION A 
  INNER JOIN T_MDL_FILTERCONDITION_L B ON A.FID = B.FID AND B.FLOCALEID = @FLOCALEID ORDER BY A.FCONDITIONTYPEID, A.FID");
            // Same text as the 7DF6A293 entry apart from an extra space, registered under its own
            // key.
            SqlScripts.TryAdd("C5320287-4064-4791-A17C-B4C70C82D24E", @"SELECT FID, FSourcePath, FItemName, FVersionInfo FROM T_BAS_CUSTOMREFERENCE  order by FMODIFYDATE desc");
            SqlScripts.TryAdd("BC369D7D-8AFD-4D27-8C03-4B09F9C86ABE", @"SELECT FNAME FROM T_META_FORMENUM_L WHERE FLOCALEID = @FLOCALEID");
            SqlScripts.TryAdd("B2125446-6486-4317-B05A-6EBDD2E87C06", @"SELECT TOP 3 FID FROM T_META_FORMENUM");
            SqlScripts.TryAdd("C94BB547-6735-4252-8109-D74B83F62EC0", @"SELECT FFORMID,FGROUPKEY,FTABLENAME,FSPLITCHAR FROM T_BAS_FULLPATHGROUPINFO WHERE FSTATUS >0");
            // Grouping on both selected columns returns each distinct number and description pair
            // once.
            SqlScripts.TryAdd("2339D047-09C1-467B-8BAA-EE4C7B13EA2D", @"SELECT FNUMBER,FDESCRIPTION FROM T_IOS_SOURCECONFIG WHERE FCreateType<>'RECEIVE;PAY' GROUP BY FNUMBER ,FDESCRIPTION");
            SqlScripts.TryAdd("23679493-B698-4586-B905-5B332F6DC172", @"select 1 from t_mdl_WebTestConfig where FobjectID = @FobjectID");
            // FSelectedRow=0 adds a constant zero column under that name to every row.
            SqlScripts.TryAdd("379FF071-6146-4AAB-A903-F7DB5F4432BB", @"select FSelectedRow=0,FSCHEMEID,FNUMBER,FNAME,FREMARK From t_BAS_AutoTest Order by FNUMBER");
            // Actions are found through their entries' FENTRYID, so this delete must run before
            // the entry delete that follows. If the entries went first, the subquery would find
            // nothing and the actions would stay.
            SqlScripts.TryAdd("B68CBD0F-F16D-499E-B47E-2DBB2DE311E1", @"DELETE T_BAS_AUTOTESTENTRYACTION Where FENTRYID in (select FENTRYID From t_BAS_AutoTestEntry WHERE FSCHEMEID=@FSCHEMEID)");
            SqlScripts.TryAdd("33DD243C-BF38-4CDD-AEA8-B3345CE5AF20", @"DELETE t_BAS_AutoTestEntry WHERE FSCHEMEID=@FSCHEMEID");
            SqlScripts.TryAdd("91119427-898F-4D3B-8C28-B00591CA1AC2", @"DELETE t_BAS_AutoTest WHERE FSCHEMEID=@FSCHEMEID");
            // Looks for another report with the same localized name. Excluding @FReportID lets a
            // report keep its own name when edited; the next entry is the form used when there is
            // no id yet.
            SqlScripts.TryAdd("F54152C9-DC6A-4612-A270-89FD6BB89459", @"SELECT l1.FNAME FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId 
  WHERE l1.FNAME = @FNAME and r1.FReportID <> @FReportID");
            SqlScripts.TryAdd("24239A14-22B4-494E-A266-9DAD090F7F78", @"SELECT l1.FNAME FROM t_BOS_DevReport r1 LEFT JOIN t_BOS_DevReport_l l1 ON r1.FReportID=l1.FReportID AND l1.FLocaleId=@FLocaleId WHERE l1.FNAME = @FNAME");
            // {0} must be filled through an args overload with a list that is already quoted, such
            // as 'a','b'. The inner joins drop any object that lacks the localized row or the
            // model-type rows.
            SqlScripts.TryAdd("1EA4EF3C-40CF-4647-A9C1-CF9120298B66", @"select t1.fid,t2.fname,t1.fmodeltypeid,t4.fname as fmodeltypename from t_meta_objecttype t1 
  inner join t_meta_objecttype_l t2 on t2.flocaleid = 2052 and t2.fid=t1.fid 
  inner join t_mdl_domainmodetype t3 on t3.fid = t1.fmodeltypeid 
  inner join t_mdl_domainmodetype_l t4 on t4.flocaleid = 2052 and  t4.fid = t3.fid 
  where t1.fid in ({0}) order by t1.fmodeltypeid desc");
            // {0} is a table name used three times here: args "T_X" reads T_X and joins T_X_L.
            // This entry returns top-level rows, the ones with FParentId = 0, and the next one
            // returns children of the row whose FNUMBER equals @FNUMBER.
            SqlScripts.TryAdd("305E53E6-B0F3-4809-BC2D-61A9BAC76252", @"SELECT a.FId, a.FNumber, b.FName FROM {0} a LEFT JOIN {0}_L b ON (a.FID = b.FID AND b.FLocaleId = @FLocaleId) WHERE a.FParentId = 0 ORDER BY a.FParentId,a.FNumber,b.FName");
            SqlScripts.TryAdd("99A48D00-05AA-4B62-B74C-3AA31D13FB2C", @"SELECT a.FId, a.FNumber, b.FName FROM {0} a LEFT JOIN {0}_L b ON (a.FID = b.FID AND b.FLocaleId = @FLocaleId) 
  WHERE a.FParentId IN (SELECT FID FROM {0} WHERE FNUMBER = @FNUMBER) ORDER BY a.FParentId,a.FNumber,b.FName");
            // {0} already sits inside single quotes, so several names must be passed joined by ','
            // with the quotes between them, such as A','B.
            SqlScripts.TryAdd("076F2B9D-5890-4622-AAF7-A68404156BAB", @"SELECT FTABLENAME FROM T_BAS_FULLPATHGROUPINFO WHERE FSTATUS >0 AND FTABLENAME IN ('{0}')");
            // Both patterns are bound as separate parameters, so the caller supplies any %
            // wildcards inside the values.
            SqlScripts.TryAdd("1FA9D259-8242-412D-A323-4C3A0F75A707", @"SELECT * FROM T_IOS_SOURCECONFIG WHERE FCONFIGVALUE LIKE @FCONFIGVALUE1 OR FCONFIGVALUE LIKE @FCONFIGVALUE2");
            SqlScripts.TryAdd("51884F1A-A5E4-4699-B0AA-1B9717230D87", @"SELECT FEnable,FNumber,FId,FFormID,FDescription,FPluginPath,FConfigValue FROM T_IOS_SourceConfig WHERE FFormID=@FFormID");
            // ISNULL turns the empty-table case into 0, so the caller always gets one row.
            SqlScripts.TryAdd("522FEE87-DDE3-4CE0-9BE3-71071EBB9669", @"SELECT ISNULL(MAX(FID),0) as FMaxID FROM T_IOS_SourceConfig");
            SqlScripts.TryAdd("AE841939-1B6C-4463-BF9A-300547361300", @"UPDATE T_IOS_SourceConfig SET FEnable=@FEnable WHERE FID=@FID");
            SqlScripts.TryAdd("EFB24CBF-7754-4FEC-8A0E-9C8FDD6631EE", @"DELETE T_IOS_SourceConfig WHERE FID=@FID");
            SqlScripts.TryAdd("F5931C91-102C-459B-B229-593F29DFF728", @"UPDATE T_IOS_SourceConfig SET FNumber=@FNumber,FFormID=@FFormID,FDescription=@FDescription,FPluginPath=@FPluginPath,FConfigValue=@FConfigValue,FCreateType=@FCreateType WHERE FID=@FId");
            SqlScripts.TryAdd("88F70B98-F976-4A92-9609-2B8D7DB96463", @"INSERT INTO T_IOS_SourceConfig (FNumber,FFormID,FDescription,FPluginPath,FConfigValue,FCreateType,FId) VALUES (@FNumber,@FFormID,@FDescription,@FPluginPath,@FConfigValue,@FCreateType,@FId)");
            // {0} is any table name. The query fetches one row, for example to read the column
            // layout.
            SqlScripts.TryAdd("619225DF-0EC8-4222-BD90-588647813A8E", @"select top 1 * from {0}");
            SqlScripts.TryAdd("28B941AE-782F-4241-A201-0F3694D3541F", @"SELECT 1 FROM T_IOS_SOURCECONFIG WHERE (FCONFIGVALUE LIKE @FCONFIGVALUE1 OR FCONFIGVALUE LIKE @FCONFIGVALUE2) AND FNumber<>@FNumber");
            SqlScripts.TryAdd("369B4256-9B47-4291-8004-2110FD113FE3", @"SELECT A.FID,A.FFORMID,A.FFIELD FROM T_IOS_SETTLEMENTFIELD A WHERE A.FFORMID= 'IOS_ARSettlement'");
            SqlScripts.TryAdd("09021C0E-18AE-4921-8E9F-08AB62E3E5DC", @"SELECT A.FID,A.FDEVTYPE,A.FBASEOBJECTID,A.FPACKAGEID,L.FNAME FROM T_META_CONVERTRULE A 
  LEFT JOIN T_META_CONVERTRULE_L L ON A.FID = L.FID AND L.FLOCALEID = @FLOCALEID 
  WHERE A.FSOURCEFORMID = @FSOURCEFORMID AND A.FTARGETFORMID = @FTARGETFORMID AND A.FDEVTYPE = '0'");
            
            SqlScripts.TryAdd("6B1B36F6-9D8D-4FAC-A219-C25B164D1CBD", @"SELECT FEnable,FNumber,FId,FFormID,FDescription,FPluginPath,FConfigValue,FExtConfigValue,FISSYSTEM,FCUSTCONFIGVALUE FROM T_IOS_SourceConfig WHERE FFormID=@FFormID");
            // Only looks at ids above 100000 and yields 100001 when there are none, so ids taken
            // from it stay in that range.
            SqlScripts.TryAdd("DAC96301-AD60-4741-AB84-932F57A42DD1", @"SELECT ISNULL(MAX(FID),100001) as FMaxID FROM T_IOS_SourceConfig WHERE FID > 100000");
            SqlScripts.TryAdd("E42F263A-62AF-417C-84B1-D934AFEA9143", @"INSERT INTO T_IOS_SourceConfig (FNumber,FFormID,FDescription,FPluginPath,FExtConfigValue,FCreateType,FIOSItemType,FId,FCustConfigValue) VALUES (@FNumber,@FFormID,@FDescription,@FPluginPath,@FExtConfigValue,@FCreateType,@FIOSItemType,@FId,@FCustConfigValue)");
            SqlScripts.TryAdd("8F2EE46D-FA13-4C43-B007-90CAAF4C58AE", @"UPDATE T_IOS_SourceConfig SET FNumber=@FNumber,FFormID=@FFormID,FDescription=@FDescription,FPluginPath=@FPluginPath,FExtConfigValue=@FExtConfigValue,FCreateType=@FCreateType,FIOSItemType=@FIOSItemType,FCustConfigValue=@FCustConfigValue WHERE FID=@FId");
            SqlScripts.TryAdd("7BB71D50-9C8E-4191-B219-882C44EB96A4", @"INSERT INTO T_IOS_SourceConfig (FNumber,FFormID,FDescription,FPluginPath,FConfigValue,FExtConfigValue,FCreateType,FIOSItemType,FId,FCustConfigValue) VALUES (@FNumber,@FFormID,@FDescription,@FPluginPath,@FConfigValue,@FExtConfigValue,@FCreateType,@FIOSItemType,@FId,@FCustConfigValue)");
            SqlScripts.TryAdd("10B27C34-879D-4584-9242-363C4D3A0499", @"UPDATE T_IOS_SourceConfig SET FNumber=@FNumber,FFormID=@FFormID,FDescription=@FDescription,FPluginPath=@FPluginPath,FConfigValue=@FConfigValue,FExtConfigValue=@FExtConfigValue,FCreateType=@FCreateType,FIOSItemType=@FIOSItemType,FCustConfigValue=@FCustConfigValue WHERE FID=@FId");
            // These four entries form two pairs. Each pair runs the same XML-node test in two
            // database syntaxes (the .exist() method and the EXISTSNODE function), and the caller
            // picks the one that matches its database.
            SqlScripts.TryAdd("E37C4EF1-61FD-41EA-9E0D-002079B58972", @"/*dialect*/ select fid from t_meta_Objecttype where FKernelXML.exist('//SNSubEntryEntity')=1");
            SqlScripts.TryAdd("C4C7D7C0-5A72-4AAC-94F1-2404A3A96511", @"/*dialect*/ select fid from t_meta_Objecttype where EXISTSNODE(FKernelXML,'//SNSubEntryEntity')=1");
            SqlScripts.TryAdd("8B3B4D03-4CB9-4EA6-8050-A250CF0A3D90", @"/*dialect*/ select fid from t_meta_Objecttype where FKernelXML.exist('//TaxDetailSubEntryEntity')=1");
            SqlScripts.TryAdd("EF9C9E51-A271-4269-83EC-19F939C66850", @"/*dialect*/ select fid from t_meta_Objecttype where EXISTSNODE(FKernelXML,'//TaxDetailSubEntryEntity')=1");
            // {0} takes a comma-separated list of scheme ids. The left joins still return a scheme
            // row when it has no entries.
            SqlScripts.TryAdd("FECDE853-76C0-471C-8FBC-584CCF6AA2F2", @"select d.FNumber FSchemeNumber,d.FName FSchemeName,a.FENTRYID,a.FSEQID,a.FUNITTESTID,b.FNAME FUNITTESTNAME,a.FEXP,c.FParam,c.FCustomParams,c.FTestPlugIn 
  From t_BAS_AutoTest d left join t_BAS_AutoTestEntry a on a.FSCHEMEID=d.FSCHEMEID left join T_BAS_UNITTESTDETAIL_L b on a.FUnitTestID=b.FDETAILFUNCID 
  left join T_BAS_UNITTESTDETAIL c on a.FUnitTestID=c.FDETAILFUNCID Where a.FSCHEMEID in ({0}) Order by d.FNumber,a.FSEQID");
            // Both localized joins filter on the same @FLOCALEID, so one parameter serves both
            // unit-test name columns.
            SqlScripts.TryAdd("3D839859-D1E6-4094-9D04-09C15058A4FB", @"select a.FEntryID,FSEQID,a.FUNITTESTID,b.FNAME FUNITTESTNAME,a.FCHILDUNITTESTID,d.FNAME FCHILDUNITTESTNAME,a.FEXP,c.FOBJECTID ,e.FOBJECTID FCHILDOBJECTID
  From t_BAS_AutoTestEntry a Left join T_BAS_UNITTESTDETAIL_L b on a.FUnitTestID=b.FDETAILFUNCID And b.FLOCALEID=@FLOCALEID
  Left Join T_BAS_UNITTESTDETAIL c on b.FDETAILFUNCID=c.FDETAILFUNCID Left join T_BAS_UNITTESTDETAIL_L d on a.FChildUnitTestID=d.FDETAILFUNCID And d.FLOCALEID=@FLOCALEID
  Left Join T_BAS_UNITTESTDETAIL e on d.FDETAILFUNCID=e.FDETAILFUNCID Where FSCHEMEID=@FSCHEMEID Order By FSEQID");
            SqlScripts.TryAdd("B7DD70EE-7BA7-4E70-9414-241F6A446D2B", @"select FENTRYID,FUnitTestID,FACTIONID,FSEQID,FACTIONTYPE,FACTIONSOURCE,FEntityName,FEntityKey,FFieldName,FFieldKey,FRowNum,FFieldCtlType,FFieldValueType,FFieldValue,FNoMatchMsg,FDelay 
  From T_BAS_AUTOTESTENTRYACTION Where FENTRYID=@FENTRYID And FUnitTestID=@FUnitTestID Order By FSEQID");
            SqlScripts.TryAdd("E2DCB954-1304-446F-AE03-7EB963282BB1", @"select FOBJECTID,FTYPE From T_BAS_UNITTESTDETAIL Where FDETAILFUNCID=@FDETAILFUNCID");
            SqlScripts.TryAdd("2265DE0D-6B71-460E-BEF2-530D722D90C8", @"select FOBJECTID From T_BAS_UNITTESTDETAIL Where FDETAILFUNCID=@FDETAILFUNCID");
            SqlScripts.TryAdd("5437AD57-560F-4DB1-962D-368AA187CEA6", @"select FNUMBER,FNAME,FREMARK From t_BAS_AutoTest Where FSCHEMEID=@FSCHEMEID");
            SqlScripts.TryAdd("8675D5D6-C5B0-4F9C-852A-8700F219979A", @"INSERT INTO t_BAS_AutoTest (FNumber,FName,FRemark,FSCHEMEID) VALUES (@FNumber,@FName,@FRemark,@FSCHEMEID)");
            SqlScripts.TryAdd("1F9D0747-6D89-4A18-A3A2-E0207446A9D1", @"UPDATE t_BAS_AutoTest SET FNumber=@FNumber,FName=@FName,FRemark=@FRemark WHERE FSCHEMEID=@FSCHEMEID");
            // Save order for a test scheme: first remove the actions through their entries, then
            // the entries, then insert new entries and actions. Swapping the first two steps would
            // leave actions the subquery can no longer reach.
            SqlScripts.TryAdd("4CCFE03F-6329-4F5F-AADB-13E2CA9C407E", @"DELETE T_BAS_AUTOTESTENTRYACTION Where FENTRYID in (select FENTRYID From T_BAS_AUTOTESTENTRY where FSCHEMEID=@FSCHEMEID)");
            SqlScripts.TryAdd("93C10605-BA9A-40C1-896F-BEE8DB69059F", @"Delete From T_BAS_AUTOTESTENTRY WHERE FSCHEMEID=@FSCHEMEID");
            SqlScripts.TryAdd("9840B6A2-CFA7-4FA9-A8C2-29B2245185D6", @"INSERT INTO T_BAS_AUTOTESTENTRY (FSCHEMEID,FSEQID,FUNITTESTID,FCHILDUNITTESTID,FEXP,FENTRYID) VALUES (@FSCHEMEID,@FSEQID,@FUNITTESTID,@FCHILDUNITTESTID,@FEXP,@FENTRYID)");
            SqlScripts.TryAdd("16EFEDEE-DF25-4B09-A9DC-C1B38C9A2EFE", @"INSERT INTO T_BAS_AUTOTESTENTRYACTION (FENTRYID,FUnitTestID,FSEQID,FACTIONTYPE,FACTIONSOURCE,FEntityName,FEntityKey,FFieldName,FFieldKey,FRowNum,FFieldCtlType,FFieldValueType,FFieldValue,FNoMatchMsg,FDelay,FACTIONID) 
  VALUES (@FENTRYID,@FUnitTestID,@FSEQID,@FACTIONTYPE,@FACTIONSOURCE,@FEntityName,@FEntityKey,@FFieldName,@FFieldKey,@FRowNum,@FFieldCtlType,@FFieldValueType,@FFieldValue,@FNoMatchMsg,@FDelay,@FACTIONID)");
            SqlScripts.TryAdd("6D113C20-B7EA-42AE-9FB3-48FFEE09FDDE", @"SELECT * FROM T_BOS_SECRETKEY WHERE FID='EncryptField'");
            // The IF EXISTS guard lets the update run only when a row still carries the old id
            // @FOBJECTID1. The next entry does the same for another table.
            SqlScripts.TryAdd("EB37FF62-D840-48B7-99F6-9A516DA85B9E", @"if exists(select 1 from t_meta_consoledetail where FOBJECTID=@FOBJECTID1 and (FOBJECTID=@FOBJECTID2 or FOBJECTID<>@FOBJECTID2)) update t_meta_consoledetail set FOBJECTID=@FOBJECTID2 where FOBJECTID=@FOBJECTID1");
            SqlScripts.TryAdd("BC845FEA-CED2-4CDF-BE52-CDCB54E047BA", @"if exists(select 1 from T_BAS_MOBILECONSOLE where FOBJECTID=@FOBJECTID1 and (FOBJECTID=@FOBJECTID2 or FOBJECTID<>@FOBJECTID2)) update T_BAS_MOBILECONSOLE set FOBJECTID=@FOBJECTID2 where FOBJECTID=@FOBJECTID1");
            // Updates the matching rows to the given subsystem and version only when at least one
            // of them has a different fsubsysid.
            SqlScripts.TryAdd("AD5FD4D7-F784-49DD-8A26-0133A3AF5B0A", @"if exists(select 1 from T_META_OBJECTTYPE where fbaseobjectid=@fbaseobjectid and fsubsysid<>@fsubsysid and fmodeltypeid=600 and (FVersion=@FVersion or FVersion<>@FVersion)) update T_META_OBJECTTYPE set fsubsysid=@fsubsysid, FVersion=@FVersion where fbaseobjectid=@fbaseobjectid and fmodeltypeid=600");
            // Finds a view with the same localized name under the same dependency object, other
            // than @FID itself, for a duplicate-name check.
            SqlScripts.TryAdd("D8A5BDAD-F0A4-452C-90D9-090E8EBD0F1D", @"SELECT t1_L.FLOCALEID AS FLOCALEID FROM T_META_OBJECTTYPEVIEW t1 LEFT JOIN T_META_OBJECTTYPEVIEW_L t1_L ON t1.FID=t1_L.FID 
  WHERE (t1.FID <> @FID) AND t1_L.FNAME = @FNAME AND t1_L.FLOCALEID = @FLOCALEID AND t1.FDependencyObjectId = @FDependencyObjectId");
            SqlScripts.TryAdd("480AE340-27DE-4182-A5BF-C38401E4AFB5", @"select 1 from t_meta_convertlookup where FSOURCEFORMID=@FSOURCEFORMID or FTARGETFORMID=@FTARGETFORMID");
            // The CONCAT wildcard matches any value that contains @FPARAOBJID, so "AB" also
            // deletes rows for "XABY", not just exact matches. The next entry applies the same
            // rule to another table.
            SqlScripts.TryAdd("A8C92206-85E3-47B7-9C3C-8F2D1C785FC3", @"DELETE FROM T_BAS_FormParameter WHERE FPARAOBJID =@FPARAOBJID OR FPARAOBJID LIKE CONCAT('%',CONCAT(@FPARAOBJID,'%'))");
            SqlScripts.TryAdd("FAB6BA68-73B5-44AE-93D4-D61D1B7776D3", @"DELETE FROM T_BAS_FORMVIEWPARA WHERE FPARAOBJID =@FPARAOBJID OR FPARAOBJID LIKE CONCAT('%',CONCAT(@FPARAOBJID,'%'))");
            SqlScripts.TryAdd("B92F0B4E-13E2-443C-8E08-C7106CD4F2BF", @"delete from T_META_OBJECTTYPECACHE where FID=@FID");
            // The OR condition passes every row whose FFORMID is neither NULL nor equal to both
            // literals at once.
            SqlScripts.TryAdd("DEA0A636-44E4-44A5-A155-E418FB96FD14", @"SELECT F.FFORMID,L.FNAME FROM t_bas_Flex F INNER JOIN T_BAS_FLEX_L L ON F.FID=L.FID AND flocaleid = @flocaleid WHERE (F.FFORMID<>'' OR F.FFORMID<>' ')");
            SqlScripts.TryAdd("685CE56B-5298-4584-B82E-A1DABDDB3852", @"select FPERMISSIONOBJECTID from t_sec_ObjectTypepermission where FOBJECTTYPEID=@FOBJECTTYPEID");
            SqlScripts.TryAdd("B27B4030-21BF-4462-A555-1269C48F9BB4", @"select FPERMISSIONITEMID from T_SEC_PERMISSIONOBJECTENTRY where FITEMID=@FITEMID");
            // {0} is the column name and {1} its type. The column is added only when the column
            // catalog does not already list it, so repeated runs leave the table unchanged.
            SqlScripts.TryAdd("BAC97509-5C01-4372-ABD7-A941F2DC2C28", @"IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = 'T_IOS_MIDSETTLE' AND KSQL_COL_NAME IN ('{0}')) ALTER TABLE T_IOS_MIDSETTLE ADD ({0} {1} );");
            SqlScripts.TryAdd("783BD28E-B211-4F57-97DC-26788C99B456", @"IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = 'T_IOS_CREATESETTLEBIZDATA' AND KSQL_COL_NAME IN ('{0}')) ALTER TABLE T_IOS_CREATESETTLEBIZDATA ADD ({0} {1} );");
            // len(isnull(...,'')) > 0 keeps only subsystems with a non-empty folder mapping. The
            // next entry adds an id filter whose {0} sits inside quotes like the FTABLENAME entry.
            SqlScripts.TryAdd("6FCEC351-B91D-4232-B998-2176DF5EB73C", @"select t1.FID,t3.FName,t1.FSubSysId,t2.FMapSCCMetaFolder from t_meta_objecttype t1 
  inner join t_meta_objecttype_l t3 on t1.FID = t3.FID AND t3.FLOCALEID = 2052 
  inner join t_meta_subsystem t2 on t1.FSubSysId=t2.FID 
  where len(isnull(t2.FMapSCCMetaFolder,''))>0 order by FMapSCCMetaFolder");
            SqlScripts.TryAdd("E1D937AB-FBD3-4BF6-849E-18F75BD2D338", @"select t1.FID,t3.FName,t1.FSubSysId,t2.FMapSCCMetaFolder from t_meta_objecttype t1 
  inner join t_meta_objecttype_l t3 on t1.FID = t3.FID AND t3.FLOCALEID = 2052 
  inner join t_meta_subsystem t2 on t1.FSubSysId=t2.FID and t1.fid in ('{0}')
  where len(isnull(t2.FMapSCCMetaFolder,''))>0 order by FMapSCCMetaFolder");
            SqlScripts.TryAdd("E7F657D1-9E7D-45BC-A897-EA8ACD03613C", @"select FID,FNUMBER from T_SEC_USERGROUP");
            // {0} is a column and {1} a whole inner query. Each distinct value is returned twice,
            // the second time as OldValue.
            SqlScripts.TryAdd("78B86E0E-3E8F-47BE-A2B8-0AB1FD7699E6", @"SELECT DISTINCT {0},{0} as OldValue FROM ({1}) TEMP");

            // Separate deletes for the object row, its localized rows and its interface rows. The
            // caller decides the order and whether to run all of them.
            SqlScripts.TryAdd("0A95A1DC-68FE-4E8E-9DC3-50338A18AB81", @"DELETE FROM t_meta_objecttype WHERE FID=@FID");
            SqlScripts.TryAdd("581A1EB4-488B-4CAF-963D-97CB61ACBE4F", @"DELETE FROM t_meta_objecttype_l WHERE FID=@FID");
            SqlScripts.TryAdd("EA4022D0-0173-4D39-B052-99E7AA81C373", @"DELETE FROM T_META_ObjectFuncInterface WHERE FID=@FID");
            SqlScripts.TryAdd("860FF1E3-0ADB-48F6-9063-3FF061A9E840", @"DELETE FROM T_META_OBJECTTYPEVIEW_L WHERE FPKID=@FPKID");
            SqlScripts.TryAdd("56FDDED0-70E4-473B-B4A2-BF8F69B20C60", @"INSERT INTO T_META_OBJECTTYPEVIEW_L(FPKID, FID, FLocaleID, FName, FKernelXmlLang) VALUES (@FPKID,@FId, @FLocaleID, @FName, @FKernelXmlLang)");
            SqlScripts.TryAdd("6A95E8F3-9793-44C9-843F-1B7CDD95CD95", @"select 1 from T_SEC_PermissionItem where FITEMID=@FITEMID");
            SqlScripts.TryAdd("5C66F748-C3D3-4309-8631-267DE6151D9C", @"select 1 from t_meta_objecttype where fid=@fid");
            // The entries from here to the end are condition fragments, not complete statements,
            // to be read through GetSqlScriptById and put into a larger query.
            SqlScripts.TryAdd("E12FF63D-41CD-42B3-9AD4-FFE1059700B8", @"fmutexobjid=@fmutexobjid");
            SqlScripts.TryAdd("90C4116F-DDE7-48C8-99DB-FD7108756DC6", @"ftype=@ftype");
            SqlScripts.TryAdd("17E03AE5-2A99-4B3E-86B8-60522476A54B", @"ftype=@ftype and fmetaobjectid=@fmetaobjectid");
            SqlScripts.TryAdd("DF832DC7-69F4-4831-97BE-68F3C26A8FB5", @"ftype=@ftype and fmetaobjectid=@fmetaobjectid and foperationid = @foperationid");
            SqlScripts.TryAdd("46BF59E2-BAF2-49E8-BAD0-5E7E27C4F96D", @"fnetCtrlID=@fnetCtrlID");
        }

        /// <summary>
        /// Public and static so other code can read a registered text without executing it. An
        /// unknown id raises KDException with a localized not-found message that includes the id,
        /// and a null id makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static string GetSqlScriptById(string id)
        {
            string result;
            if (SqlScripts.TryGetValue(id, out result))
            {
                return result;
            }
            else
            {
                throw new KDException("BOS", string.Format(ResManager.LoadKDString("SQL编码“{0}”查无指定SQL脚本，请检查参数传递是否有误。", "0151515155404000019621", SubSystemType.BOS), id));
            }
        }

        /// <summary>
        /// Runs the registered text unchanged and returns whatever IDBService.Execute returns.
        /// </summary>
        public int SafeDo(Context ctx, string id)
        {
            // The service is resolved on each call, not stored, so this method and every other one
            // uses whatever the service helper returns at that moment.
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            return Db.Execute(ctx, sql);
            
        }
        public int SafeDo(Context ctx, string id, List<SqlParam> paramList)
        {
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            return Db.Execute(ctx, sql, paramList);
        }
        /// <summary>
        /// Fills {0}-style placeholders before executing. Fewer args than the highest index raises
        /// FormatException. A call with only ctx and id binds to the two-argument overload, and a
        /// List&lt;SqlParam&gt; argument picks the list overload, not this one.
        /// </summary>
        public int SafeDo(Context ctx, string id, params object[] args)
        {
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            // Example: "select top 1 * from {0}" with args "T_A" becomes "select top 1 * from
            // T_A".
            sql = string.Format(sql, args);

            return Db.Execute(ctx, sql);
        }

        /// <summary>
        /// Same lookup as SafeDo, but it returns the result sets as a DataSet instead of a count.
        /// </summary>
        public DataSet SafeDoDataSet(Context ctx, string id)
        {
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            return Db.ExecuteDataSet(ctx, sql);
        }

        public DataSet SafeDoDataSet(Context ctx, string id, List<SqlParam> paramList)
        {
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            return Db.ExecuteDataSet(ctx, sql, paramList);

        }

        /// <summary>
        /// Placeholders are filled the same way as in the args form of SafeDo.
        /// </summary>
        public DataSet SafeDoDataSet(Context ctx, string id, params object[] args)
        {
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            sql = string.Format(sql, args);

            return Db.ExecuteDataSet(ctx, sql);
        }

        /// <summary>
        /// Formats placeholders first and then binds parameters. Example: the 305E53E6 entry with
        /// args "T_X" and a SqlParam named FLocaleId becomes a query on T_X and T_X_L filtered by
        /// that locale.
        /// </summary>
        public DataSet SafeDoDataSet(Context ctx, string id, List<SqlParam> paramList, params object[] args)
        {
            IDBService Db = ServiceHelper.GetService<IDBService>();

            string sql = GetSqlScriptById(id);

            sql = string.Format(sql, args);

            return Db.ExecuteDataSet(ctx, sql, paramList);
        }

        /// <summary>
        /// Stores caller-supplied script text and returns the key the dynamic run methods need. The
        /// text is not run here.
        /// </summary>
        public string AddDynamicContent(Context ctx, string dynContent)
        {
            // Only the encoded input is checked for blank. Decoded text that turns out empty is
            // caught later, when a run method finds no script.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dynContent)) throw new KDException("BOS", ResManager.LoadKDString("参数传递有误，sqlScript脚本不允许为空。", "0151515155404000019628", SubSystemType.BOS));

            // The input arrives encoded; Decode restores it, and GetString turns the result into
            // the string that gets cached.
            dynContent = ObjectUtils.GetString(EncryptDecryptUtil.Decode(dynContent));

            // A fresh GUID per call, so two stores of the same text get different keys.
            string id = Guid.NewGuid().ToString();

            // Stored under the context's area cache key, in a region named after this class, with
            // a 20-minute TimeSpan. After the entry expires, the run methods find nothing and
            // throw the not-found error.
            CacheUtil.SetCache(ctx.GetAreaCacheKey(), typeof(SafeDoService).FullName, id, dynContent, new TimeSpan(0, 20, 0));
            
            return id;
        }

        /// <summary>
        /// Runs text cached by AddDynamicContent. This method does not remove the cache entry, so
        /// the same id can be run again while it lasts.
        /// </summary>
        public int SafeDoDynamic(Context ctx, string id)
        {
            string sql = ObjectUtils.GetString(CacheUtil.GetCache(ctx.GetAreaCacheKey(), typeof(SafeDoService).FullName, id));

            // A missing or expired entry gives the same localized error as an unknown static id.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(sql))
            {
                throw new KDException("BOS", string.Format(ResManager.LoadKDString("SQL编码“{0}”查无指定SQL脚本，请检查参数传递是否有误。", "0151515155404000019621", SubSystemType.BOS), id));
            }

            IDBService Db = ServiceHelper.GetService<IDBService>();

            return Db.Execute(ctx, sql);
        }

        /// <summary>
        /// Same cache lookup and error as SafeDoDynamic, but it returns a DataSet.
        /// </summary>
        public DataSet SafeDoDataSetDynamic(Context ctx, string id)
        {
            string sql = ObjectUtils.GetString(CacheUtil.GetCache(ctx.GetAreaCacheKey(), typeof(SafeDoService).FullName, id));

            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(sql))
            {
                throw new KDException("BOS", string.Format(ResManager.LoadKDString("SQL编码“{0}”查无指定SQL脚本，请检查参数传递是否有误。", "0151515155404000019621", SubSystemType.BOS), id));
            }

            IDBService Db = ServiceHelper.GetService<IDBService>();

            return Db.ExecuteDataSet(ctx, sql);

        }


        #region 迁移小天数据架构升级脚本执行框架方法
        /// <summary>
        /// 执行创建表结构升级脚本
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="id">脚本id</param>
        /// <param name="strScriptName">升级脚本名称</param>
        /// <param name="strAssertion">升级脚本通过此参数判断指令结束</param>
        /// <param name="bDialect">是否添加方言，如果是，在脚本前加相应方言</param>
        public bool SafeXTDoDynamic(Context ctx, string id, string strScriptName, string strAssertion, bool bDialect)
        {
            // Reads the cached text by id, in the same area and region that AddDynamicContent
            // writes to.
            string strScript = ObjectUtils.GetString(CacheUtil.GetCache(ctx.GetAreaCacheKey(), typeof(SafeDoService).FullName, id));
            // The text is wrapped in a UTF-8 stream so StreamReader.ReadLine can split it on \n,
            // \r\n or \r.
            byte[] ret = System.Text.Encoding.UTF8.GetBytes(strScript);
            MemoryStream sm_streamAssembly = new MemoryStream(ret);
            var sr = new StreamReader(sm_streamAssembly);

            // Empty or expired script text gives the shared not-found error before any statement
            // is built.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(strScript))
            {
                throw new KDException("BOS", string.Format(ResManager.LoadKDString("SQL编码“{0}”查无指定SQL脚本，请检查参数传递是否有误。", "0151515155404000019621", SubSystemType.BOS), id));
            }
            bool bResult = true;
            // Statements in file order, each ready to run on its own.
            List<String> lstScript = new List<string>();
            // Collects the lines of the statement being built until a terminator line ends it.
            var sb = new StringBuilder();
            while (!sr.EndOfStream)
            {
                // Trimming lets the terminator and comment tests look at the real text edges, so
                // indentation or trailing spaces do not hide them.
                var line = sr.ReadLine().Trim();
                // The test ignores case: with strAssertion "GO", a line ending in "go" also closes
                // the statement.
                if (line.EndsWith(strAssertion, StringComparison.InvariantCultureIgnoreCase)) //以去换行符后的字符串strAssertion结尾
                {
                    // LastIndexOf finds the terminator at the end of the line, and Remove cuts it
                    // off: "ALTER TABLE X ADD FA INT;" with ";" keeps "ALTER TABLE X ADD FA INT".
                    int assertionIndex = line.LastIndexOf(strAssertion, StringComparison.InvariantCultureIgnoreCase);
                    line = line.Remove(assertionIndex);
                    bool isComment = line.StartsWith("--", StringComparison.InvariantCultureIgnoreCase) || line.StartsWith("/*", StringComparison.InvariantCultureIgnoreCase);
                    if (!isComment)
                    {
                        sb.Append(line);
                        sb.Append("\n");
                    }
                    // Adds a statement only when something was collected, so a terminator on a
                    // comment line with nothing before it adds no statement.
                    if (sb.Length > 0)
                    {
                        if (bDialect)
                        {
                            // The prefix goes on each statement separately, because each one is
                            // executed on its own.
                            lstScript.Add(_dialect + sb.ToString());
                        }
                        else
                        {
                            lstScript.Add(sb.ToString());
                        }
                        // Cleared so the next statement starts empty.
                        sb.Clear();
                    }

                }
                else if (!string.IsNullOrEmpty(line))
                {
                    // Blank lines are skipped. Other lines are kept with a newline, so a statement
                    // spread over several lines keeps its line breaks.
                    bool isComment = line.StartsWith("--", StringComparison.InvariantCultureIgnoreCase) || line.StartsWith("/*", StringComparison.InvariantCultureIgnoreCase);
                    if (!isComment)
                    {
                        sb.Append(line);
                        sb.Append("\n");
                    }
                }

            }
            // A last statement without the closing assertion is run too.
            if (sb.Length > 0)
            {
                lstScript.Add((bDialect ? _dialect : string.Empty) + sb.ToString());
            }
            // The reader is closed before execution starts; the statement list already holds
            // everything needed.
            sr.Close();
            try
            {
                // Statements run in list order, and the first failure stops the rest.
                Run(ctx, strScriptName, lstScript);
            }
            catch (Exception ex)
            {
                // The error is logged with the script and data center names and then rethrown, so
                // on failure callers get an exception rather than a false result.
                bResult = false;
                string message = string.Format("Fail to run script {0} in {1},Error {2}", strScriptName, ctx.DataCenterName, ex.Message);
                Logger.Error("Install", message, ex);
                throw new Exception(message, ex);
            }
            return bResult;
        }
        /// <summary>
        /// Runs each statement as its own call. Run opens no transaction itself, so statements that
        /// already succeeded are not undone here when a later one fails.
        /// </summary>
        private void Run(Context ctx, string strScriptName, List<string> lstS)
        {
            var sb = new StringBuilder();
            var dateTime = DateTime.Now;

            IDBService Db = ServiceHelper.GetService<IDBService>();
            foreach (string s in lstS)
            {
                // Reset for each statement so the logged duration covers only that statement.
                dateTime = DateTime.Now;
                try
                {
                    // No parameter list is passed, and 120 is passed as the timeout argument. The
                    // returned count goes into the file log.
                    int iRet = Db.ExecuteWithTime(ctx, s, null, 120);//执行单条SQL脚本
                    WritedownScriptLog(ctx.DataCenterName, strScriptName, true, s, dateTime, string.Format("ExecuteNonQuery()={0}", iRet));
                }
                catch (Exception ex)
                {
                    sb.Append("Execute SQL Error");
                    sb.AppendLine(s);
                    sb.Append(ex.Message);
                    sb.Append(ex.Source);
                    sb.Append(ex.StackTrace);
                    sb.Append("---***---");
                    // Each failure is logged with the statement text before the file log entry is
                    // written.
                    Logger.Error("Install", string.Format("Execute SQL Error {0} ({1})", s, ex.Message), ex);

                    WritedownScriptLog(ctx.DataCenterName, strScriptName, false, s, dateTime, ex.Message);

                    // Rethrowing stops the loop, so statements after the failing one never run.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Does nothing unless configuration is loaded and its WriteDownSql app setting equals
        /// "true", in any letter case. Otherwise it appends one record per statement.
        /// </summary>
        private static void WritedownScriptLog(string dcname, string scriptName, bool successed, string strExecute, DateTime startTime, string ret)
        {
            if (KDConfiguration.Current == null)
            {
                return;
            }
            KeyValueConfigurationElement element = KDConfiguration.Current.CommonConfiguration.AppSettings.Settings["WriteDownSql"];
            if (element != null && element.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                // Under a web host the folder is App_Data below the base directory. Otherwise it
                // goes one level up, so a base of X\bin gives X\App_Data.
                string serverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                if (!HostingEnvironment.IsHosted)
                {
                    serverPath = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data");
                }
                // Each level of App_Data\Database\Log is created if missing, so the first write
                // works on a fresh install.
                if (!Directory.Exists(serverPath))
                {
                    Directory.CreateDirectory(serverPath);
                }
                serverPath = Path.Combine(serverPath, "Database");
                if (!Directory.Exists(serverPath))
                {
                    Directory.CreateDirectory(serverPath);
                }
                serverPath = Path.Combine(serverPath, "Log");
                if (!Directory.Exists(serverPath))
                {
                    Directory.CreateDirectory(serverPath);
                }
                // One file per data center per hour: the name ends with year, month, day and
                // 24-hour hour, so every write within the same hour goes to the same file.
                string path = Path.Combine(serverPath, string.Format("SQLScript_{0}_{1}.log", dcname, DateTime.Now.ToString("yyyyMMddHH")));
                try
                {
                    // The true argument opens the file for appending, so records from several
                    // statements and calls pile up in order.
                    using (StreamWriter file = new StreamWriter(path, true))
                    {
                        // The header holds the script name, a localized success or failure word,
                        // and the elapsed milliseconds formatted with N0, so 1234.6 shows as
                        // "1,235" under an English culture.
                        file.WriteLine(string.Format("======={0}==={1}====={2}=========", scriptName, successed ? ResManager.LoadKDString("成功", "002005000002650", SubSystemType.BOS) : ResManager.LoadKDString("失败", "002005000002651", SubSystemType.BOS), DateTime.Now.Subtract(startTime).TotalMilliseconds.ToString("N0")));
                        file.WriteLine(string.Format("{0}", strExecute));
                        file.WriteLine(string.Format("-----------------------------------"));
                        file.WriteLine(string.Format("{0}", ret));
                        file.WriteLine();
                    }
                }
                catch (Exception ex)
                {
                    // Write errors are only logged here, so a logging problem never interrupts
                    // script execution.
                    Kingdee.BOS.Log.Logger.Error("", string.Format("Fail to writedown script log {0} ({1})", strExecute, ret), ex);
                }
            }
        }

        #endregion
    } 
}
