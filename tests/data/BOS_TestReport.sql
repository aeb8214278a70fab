-- Test data: a report whose data source is a Python plug-in, stored as the metadata service stores a form.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestReport', 500, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestReport</Id><Name>测试账表</Name><ModelTypeId>500</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<SysReportForm><Id>BOS_TestReport</Id><Key>BOS_TestReport</Key><Name>测试账表</Name><ElementType>500</ElementType><SysReportServicePlugins>
<PlugIn><ClassName>No.Such.ReportPlugIn</ClassName><PlugInType>0</PlugInType><IsEnabled>false</IsEnabled></PlugIn>
<PlugIn><ClassName>Py</ClassName><PlugInType>1</PlugInType><IsEnabled>true</IsEnabled><PyScript><Script>
import clr
clr.AddReference("System.Data")
from System.Data import DataTable
def GetData(filter):
    table = DataTable("rpt")
    table.Columns.Add("FNAME")
    table.Rows.Add("py")
    return table
</Script></PyScript></PlugIn>
</SysReportServicePlugins></SysReportForm>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestReport</Id><Key>BOS_TestReport</Key><ElementType>500</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_TestReport', 2052, '测试账表') ON CONFLICT DO NOTHING;
