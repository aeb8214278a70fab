-- Test data: a target bill (a header, one entry and the entry's link rows) that takes BOS_TestBill's rows, and the conversion rule between them, stored as the metadata service stores forms and rules.
CREATE TABLE IF NOT EXISTS T_TEST_TGTBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FDOCUMENTSTATUS char(1), FNOTE varchar(255));
CREATE TABLE IF NOT EXISTS T_TEST_TGTBILLENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FMATERIALNAME varchar(255), FQTY decimal(23,10));
ALTER TABLE T_TEST_TGTBILL ADD COLUMN IF NOT EXISTS FDATE timestamp;
ALTER TABLE T_TEST_TGTBILLENTRY ADD COLUMN IF NOT EXISTS FDATEUNIT varchar(20), ADD COLUMN IF NOT EXISTS FDAYS int, ADD COLUMN IF NOT EXISTS FDUEDATE timestamp;
ALTER TABLE T_TEST_TGTBILLENTRY ADD COLUMN IF NOT EXISTS FMATERIALID bigint DEFAULT 0, ADD COLUMN IF NOT EXISTS FUNITID bigint DEFAULT 0, ADD COLUMN IF NOT EXISTS FBASEUNITID bigint DEFAULT 0, ADD COLUMN IF NOT EXISTS FBASEQTY decimal(23,10), ADD COLUMN IF NOT EXISTS FAMOUNT decimal(23,10), ADD COLUMN IF NOT EXISTS FTAXRATE decimal(23,10);
CREATE TABLE IF NOT EXISTS T_TEST_TGTBILLENTRY_LK (FLINKID bigint PRIMARY KEY, FENTRYID bigint, FFLOWID varchar(36), FFLOWLINEID int, FRULEID varchar(100), FSTABLENAME varchar(30), FSBILLID bigint, FSID bigint);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestTgtBill', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestTgtBill</Id><Name>测试目标单</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestTgtBill</Id><Key>BOS_TestTgtBill</Key><Name>测试目标单</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey>
<LinkSet><IsNeedLinkTable>true</IsNeedLinkTable><LinkEntitys><LinkEntity><Id>FEntity_Link</Id><Key>FEntity_Link</Key><Name>关联</Name><TableName>T_TEST_TGTBILLENTRY_LK</TableName><EntryPkFieldName>FLINKID</EntryPkFieldName><ParentEntityKey>FEntity</ParentEntityKey></LinkEntity></LinkEntitys></LinkSet>
<FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>保存</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>保存</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>单据头</Name><ElementType>34</ElementType><TableName>T_TEST_TGTBILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><Name>明细</Name><ElementType>35</ElementType><TableName>T_TEST_TGTBILLENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey></EntryEntity>
<LinkEntity><Id>FEntity_Link</Id><Key>FEntity_Link</Key><Name>关联</Name><TableName>T_TEST_TGTBILLENTRY_LK</TableName><EntryPkFieldName>FLINKID</EntryPkFieldName><ParentEntityKey>FEntity</ParentEntityKey></LinkEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><Name>单据编号</Name><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><Name>单据状态</Name><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<TextField><Id>FNote</Id><Key>FNote</Key><Name>备注</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTE</FieldName><PropertyName>Note</PropertyName></TextField>
<TextField><Id>FMaterialName</Id><Key>FMaterialName</Key><Name>物料名称</Name><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FMATERIALNAME</FieldName><PropertyName>MaterialName</PropertyName></TextField>
<QtyField><Id>FQty</Id><Key>FQty</Key><Name>数量</Name><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FQTY</FieldName><PropertyName>Qty</PropertyName><ControlFieldKey>FUnitId</ControlFieldKey></QtyField>
<BaseDataField><Id>FMaterialId</Id><Key>FMaterialId</Key><Name>物料</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FMATERIALID</FieldName><PropertyName>MaterialId</PropertyName><LookUpObjectID>BD_MATERIAL</LookUpObjectID></BaseDataField>
<BaseDataField><Id>FUnitId</Id><Key>FUnitId</Key><Name>单位</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FUNITID</FieldName><PropertyName>UnitId</PropertyName><LookUpObjectID>BD_UNIT</LookUpObjectID></BaseDataField>
<BaseDataField><Id>FBaseUnitId</Id><Key>FBaseUnitId</Key><Name>基本单位</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FBASEUNITID</FieldName><PropertyName>BaseUnitId</PropertyName><LookUpObjectID>BD_UNIT</LookUpObjectID></BaseDataField>
<QtyField><Id>FBaseQty</Id><Key>FBaseQty</Key><Name>基本数量</Name><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FBASEQTY</FieldName><PropertyName>BaseQty</PropertyName><ControlFieldKey>FBaseUnitId</ControlFieldKey></QtyField>
<DecimalField><Id>FTaxRate</Id><Key>FTaxRate</Key><Name>税率</Name><ElementType>3</ElementType><EntityKey>FEntity</EntityKey><FieldName>FTAXRATE</FieldName><PropertyName>TaxRate</PropertyName></DecimalField>
<DecimalField><Id>FAmount</Id><Key>FAmount</Key><Name>金额</Name><ElementType>3</ElementType><EntityKey>FEntity</EntityKey><FieldName>FAMOUNT</FieldName><PropertyName>Amount</PropertyName></DecimalField>
<DateField><Id>FDate</Id><Key>FDate</Key><Name>日期</Name><ElementType>22</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATE</FieldName><PropertyName>Date</PropertyName><DefValue><Value>GETDATE()</Value></DefValue></DateField>
<TextField><Id>FDateUnit</Id><Key>FDateUnit</Key><Name>期限单位</Name><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FDATEUNIT</FieldName><PropertyName>DateUnit</PropertyName></TextField>
<IntegerField><Id>FDays</Id><Key>FDays</Key><Name>期限</Name><ElementType>6</ElementType><EntityKey>FEntity</EntityKey><FieldName>FDAYS</FieldName><PropertyName>Days</PropertyName></IntegerField>
<DateField><Id>FDueDate</Id><Key>FDueDate</Key><Name>到期日</Name><ElementType>22</ElementType><EntityKey>FEntity</EntityKey><FieldName>FDUEDATE</FieldName><PropertyName>DueDate</PropertyName></DateField>
<TextField><Id>FFlowId</Id><Key>FEntity_Link_FFlowId</Key><ElementType>1</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FFLOWID</FieldName><PropertyName>FlowId</PropertyName></TextField>
<IntegerField><Id>FFlowLineId</Id><Key>FEntity_Link_FFlowLineId</Key><ElementType>6</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FFLOWLINEID</FieldName><PropertyName>FlowLineId</PropertyName></IntegerField>
<TextField><Id>FRuleId</Id><Key>FEntity_Link_FRuleId</Key><ElementType>1</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FRULEID</FieldName><PropertyName>RuleId</PropertyName></TextField>
<TextField><Id>FSTableName</Id><Key>FEntity_Link_FSTableName</Key><ElementType>1</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FSTABLENAME</FieldName><PropertyName>STableName</PropertyName></TextField>
<IntegerField><Id>FSBillId</Id><Key>FEntity_Link_FSBillId</Key><ElementType>6</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FSBILLID</FieldName><PropertyName>SBillId</PropertyName></IntegerField>
<IntegerField><Id>FSId</Id><Key>FEntity_Link_FSId</Key><ElementType>6</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FSID</FieldName><PropertyName>SId</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestTgtBill</Id><Key>BOS_TestTgtBill</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_TestTgtBill', 2052, '测试目标单', NULL) ON CONFLICT DO NOTHING;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestBill-BOS_TestTgtBill', 790, 'BOS', '1', '1', 0, 'BOS_TestBill', 'BOS_TestTgtBill', '1', '1',
'<ConvertRuleMetaData><Id>BOS_TestBill-BOS_TestTgtBill</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestBill-BOS_TestTgtBill</Id><Key>BOS_TestBill-BOS_TestTgtBill</Key><Name>测试下推</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><IsDefault>true</IsDefault><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FNote</SourceFieldKey><TargetFieldKey>FNote</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FMaterialName</SourceFieldKey><TargetFieldKey>FMaterialName</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestBill-BOS_TestTgtBill-One', 790, 'BOS', '1', '1', 0, 'BOS_TestBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestBill-BOS_TestTgtBill-One</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestBill-BOS_TestTgtBill-One</Id><Key>BOS_TestBill-BOS_TestTgtBill-One</Key><Name>测试下推</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FNote</SourceFieldKey><TargetFieldKey>FNote</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FMaterialName</SourceFieldKey><TargetFieldKey>FMaterialName</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>OneToOne</GroupByMode></ConvertGroupByPolicyElement><ConvertOrderByPolicyElement><Id>OrderByPolicy</Id><Key>OrderByPolicy</Key><OrderByField>FQty</OrderByField></ConvertOrderByPolicyElement><ConvertPlugInPolicyElement><Id>PlugInPolicy</Id><Key>PlugInPolicy</Key><Plugs><PlugIn><Id>NoteByScript</Id><Key>NoteByScript</Key><PlugInType>1</PlugInType><PyScript><Script>
def OnAfterCreateLink(e):
    for row in e.TargetExtendedDataEntities.FindByEntityKey("FBillHead"):
        row.DataEntity["Note"] = "脚本"
</Script></PyScript></PlugIn></Plugs></ConvertPlugInPolicyElement><ConvertFormBusinessPolicyElement><Id>BusinessPolicy</Id><Key>BusinessPolicy</Key><FormBusinessList><FormBusinessService><Id>DoubleQty</Id><Key>DoubleQty</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.Calculate,Kingdee.BOS.App.Core</PushClassName><Parameters>FQty = FQty * 2</Parameters></FormBusinessService></FormBusinessList></ConvertFormBusinessPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestBill-BOS_TestTgtBill-Qty', 790, 'BOS', '1', '1', 0, 'BOS_TestBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestBill-BOS_TestTgtBill-Qty</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestBill-BOS_TestTgtBill-Qty</Id><Key>BOS_TestBill-BOS_TestTgtBill-Qty</Key><Name>测试下推</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FNote</SourceFieldKey><TargetFieldKey>FNote</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FMaterialName</SourceFieldKey><TargetFieldKey>FMaterialName</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement><ConvertFilterPolicyElement><Id>FilterPolicy</Id><Key>FilterPolicy</Key><CustFilter>FQty &gt; 10</CustFilter></ConvertFilterPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestBill-BOS_TestTgtBill-BT', 790, 'BOS', '1', '1', 0, 'BOS_TestBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestBill-BOS_TestTgtBill-BT</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestBill-BOS_TestTgtBill-BT</Id><Key>BOS_TestBill-BOS_TestTgtBill-BT</Key><Name>测试下推</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement><BillTypeMapPolicyElement><Id>BillTypePolicy</Id><Key>BillTypePolicy</Key><BillTypeMaps><BillTypeMapElement><SourceBillTypeId></SourceBillTypeId><TargetBillTypeId>TBT_CLOSED</TargetBillTypeId></BillTypeMapElement></BillTypeMaps></BillTypeMapPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestBill-BOS_TestTgtBill-Svc', 790, 'BOS', '1', '1', 0, 'BOS_TestBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestBill-BOS_TestTgtBill-Svc</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestBill-BOS_TestTgtBill-Svc</Id><Key>BOS_TestBill-BOS_TestTgtBill-Svc</Key><Name>测试下推</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FDate</SourceFieldKey><TargetFieldKey>FDate</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FMaterialName</SourceFieldKey><TargetFieldKey>FDateUnit</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FDays</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement><ConvertFormBusinessPolicyElement><Id>BusinessPolicy</Id><Key>BusinessPolicy</Key><FormBusinessList>
<FormBusinessService><Id>DueDate</Id><Key>DueDate</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.CalDateTime,Kingdee.BOS.App.Core</PushClassName><Parameters>FSourceDate=FDate,FDateUnitId=FDateUnit,FDateValue=FDays,FTargetDate=FDueDate,FCustomData=C:M1:D:1</Parameters></FormBusinessService>
<FormBusinessService><Id>Tax</Id><Key>Tax</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.TaxRuleService,Kingdee.BOS.App.Core</PushClassName></FormBusinessService>
<FormBusinessService><Id>Price</Id><Key>Price</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.GetPurPrice,Kingdee.BOS.App.Core</PushClassName><Parameters>FQty,FQty</Parameters></FormBusinessService>
<FormBusinessService><Id>Discount</Id><Key>Discount</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.GetPurDiscount,Kingdee.BOS.App.Core</PushClassName><Parameters>FQty,FQty</Parameters></FormBusinessService>
<FormBusinessService><Id>OrgDefault</Id><Key>OrgDefault</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.SetOrgDefaultValue,Kingdee.BOS.App.Core</PushClassName><Parameters>FQty,FQty</Parameters></FormBusinessService>
</FormBusinessList></ConvertFormBusinessPolicyElement>
<ConvertAttachmentPolicyElement><Id>AttachPolicy</Id><Key>AttachPolicy</Key><EnabledHeader>true</EnabledHeader><EnabledEntry>true</EnabledEntry></ConvertAttachmentPolicyElement><ConvertTailDiffPolicyElement><Id>TailPolicy</Id><Key>TailPolicy</Key><IsEnabled>true</IsEnabled></ConvertTailDiffPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
-- The test bill with an organisation, a material and units (on its own tables), the source of the rules that take them.
CREATE TABLE IF NOT EXISTS T_TEST_UNITBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FDOCUMENTSTATUS char(1), FDATE timestamp, FNOTE varchar(255), FORGID bigint DEFAULT 0);
CREATE TABLE IF NOT EXISTS T_TEST_UNITBILLENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FMATERIALNAME varchar(255), FQTY decimal(23,10), FJOINQTY decimal(23,10) DEFAULT 0,
 FROWCLOSE char(1) DEFAULT 'A', FMATERIALID bigint DEFAULT 0, FUNITID bigint DEFAULT 0, FBASEUNITID bigint DEFAULT 0, FAMOUNT decimal(23,10) DEFAULT 0);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) SELECT 'BOS_TestUnitBill', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE,
REPLACE(REPLACE(REPLACE(REPLACE(FKERNELXML, 'BOS_TestBill', 'BOS_TestUnitBill'), 'T_TEST_BILL', 'T_TEST_UNITBILL'), '<TextField><Id>FMaterialName</Id>',
'<OrgField><Id>FOrgId</Id><Key>FOrgId</Key><Name>组织</Name><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FORGID</FieldName><PropertyName>OrgId</PropertyName><LookUpObjectID>ORG_Organizations</LookUpObjectID></OrgField>
<TextField><Id>FMaterialName</Id>'), '<DecimalField><Id>FJoinQty</Id>',
'<BaseDataField><Id>FMaterialId</Id><Key>FMaterialId</Key><Name>物料</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FMATERIALID</FieldName><PropertyName>MaterialId</PropertyName><LookUpObjectID>BD_MATERIAL</LookUpObjectID></BaseDataField>
<BaseDataField><Id>FUnitId</Id><Key>FUnitId</Key><Name>单位</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FUNITID</FieldName><PropertyName>UnitId</PropertyName><LookUpObjectID>BD_UNIT</LookUpObjectID></BaseDataField>
<BaseDataField><Id>FBaseUnitId</Id><Key>FBaseUnitId</Key><Name>基本单位</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FBASEUNITID</FieldName><PropertyName>BaseUnitId</PropertyName><LookUpObjectID>BD_UNIT</LookUpObjectID></BaseDataField>
<DecimalField><Id>FAmount</Id><Key>FAmount</Key><Name>金额</Name><ElementType>3</ElementType><EntityKey>FEntity</EntityKey><FieldName>FAMOUNT</FieldName><PropertyName>Amount</PropertyName></DecimalField>
<DecimalField><Id>FJoinQty</Id>') FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestBill'
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_TestUnitBill', 2052, '测试单据（组织、单位）', NULL) ON CONFLICT DO NOTHING;
-- Quantities in the row's unit converted into its base unit by the ERP's unit conversion (the form business service QTYConversion), on the row's material.
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestUnitBill-BOS_TestTgtBill-Unit', 790, 'BOS', '1', '1', 0, 'BOS_TestUnitBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestUnitBill-BOS_TestTgtBill-Unit</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestUnitBill-BOS_TestTgtBill-Unit</Id><Key>BOS_TestUnitBill-BOS_TestTgtBill-Unit</Key><Name>测试下推</Name><SourceFormId>BOS_TestUnitBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FMaterialId</SourceFieldKey><TargetFieldKey>FMaterialId</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FUnitId</SourceFieldKey><TargetFieldKey>FUnitId</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FBaseUnitId</SourceFieldKey><TargetFieldKey>FBaseUnitId</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement><ConvertFormBusinessPolicyElement><Id>BusinessPolicy</Id><Key>BusinessPolicy</Key><FormBusinessList>
<FormBusinessService><Id>BaseQty</Id><Key>BaseQty</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.QTYConversion,Kingdee.BOS.App.Core</PushClassName><Parameters>FBaseQty,FQty,FMaterialId</Parameters></FormBusinessService>
</FormBusinessList></ConvertFormBusinessPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
-- The source bill's attachments, its own and its rows', listed on each pushed bill for its save to copy (the attachment policy).
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestBill-BOS_TestTgtBill-Att', 790, 'BOS', '1', '1', 0, 'BOS_TestBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestBill-BOS_TestTgtBill-Att</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestBill-BOS_TestTgtBill-Att</Id><Key>BOS_TestBill-BOS_TestTgtBill-Att</Key><Name>测试下推</Name><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>OneToOne</GroupByMode></ConvertGroupByPolicyElement><ConvertAttachmentPolicyElement><Id>AttachPolicy</Id><Key>AttachPolicy</Key><EnabledHeader>true</EnabledHeader><EnabledEntry>true</EnabledEntry></ConvertAttachmentPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
-- Rows of one material merged into one target row: the quantities summed, the amount taken from the first row, which the tail-difference policy makes the rows' total.
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestUnitBill-BOS_TestTgtBill-Tail', 790, 'BOS', '1', '1', 0, 'BOS_TestUnitBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestUnitBill-BOS_TestTgtBill-Tail</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestUnitBill-BOS_TestTgtBill-Tail</Id><Key>BOS_TestUnitBill-BOS_TestTgtBill-Tail</Key><Name>测试下推</Name><SourceFormId>BOS_TestUnitBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>Sum</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FAmount</SourceFieldKey><TargetFieldKey>FAmount</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>SpecificFieldsRepeat</GroupByMode><GroupByField>FNote</GroupByField><GroupByField2>FMaterialId</GroupByField2></ConvertGroupByPolicyElement>
<ConvertTailDiffPolicyElement><Id>TailPolicy</Id><Key>TailPolicy</Key><IsEnabled>true</IsEnabled><FieldMaps><TailFieldMapElement><SourceTailFieldKey>FAmount</SourceTailFieldKey><TargetTailFieldKey>FAmount</TargetTailFieldKey><SourceFactorFieldKey>FQty</SourceFactorFieldKey><TargetFactorFieldKey>FQty</TargetFactorFieldKey></TailFieldMapElement></FieldMaps></ConvertTailDiffPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
-- Each pushed row's tax rate filled from the tax rule in force (the form business service TaxRuleService on the row's material).
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestUnitBill-BOS_TestTgtBill-Tax', 790, 'BOS', '1', '1', 0, 'BOS_TestUnitBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestUnitBill-BOS_TestTgtBill-Tax</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestUnitBill-BOS_TestTgtBill-Tax</Id><Key>BOS_TestUnitBill-BOS_TestTgtBill-Tax</Key><Name>测试下推</Name><SourceFormId>BOS_TestUnitBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FMaterialId</SourceFieldKey><TargetFieldKey>FMaterialId</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement><ConvertFormBusinessPolicyElement><Id>BusinessPolicy</Id><Key>BusinessPolicy</Key><FormBusinessList>
<TaxRuleBusinessServiceMeta><Id>Tax</Id><Key>Tax</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.TaxRuleService,Kingdee.BOS.App.Core</PushClassName><FMaterialKey>FMaterialId</FMaterialKey><FTaxRateKey>FTaxRate</FTaxRateKey></TaxRuleBusinessServiceMeta>
</FormBusinessList></ConvertFormBusinessPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
-- A target bill whose main organisation the rule takes from the source bill's organisation.
CREATE TABLE IF NOT EXISTS T_TEST_ORGBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FORGID bigint DEFAULT 0);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestOrgBill', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestOrgBill</Id><Name>测试组织单</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestOrgBill</Id><Key>BOS_TestOrgBill</Key><Name>测试组织单</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_ORGBILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<OrgField><Id>FOrgId</Id><Key>FOrgId</Key><Name>组织</Name><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FORGID</FieldName><PropertyName>OrgId</PropertyName><LookUpObjectID>ORG_Organizations</LookUpObjectID><IsMainOrg>true</IsMainOrg></OrgField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestOrgBill</Id><Key>BOS_TestOrgBill</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_TestOrgBill', 2052, '测试组织单', NULL) ON CONFLICT DO NOTHING;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestUnitBill-BOS_TestOrgBill', 790, 'BOS', '1', '1', 0, 'BOS_TestUnitBill', 'BOS_TestOrgBill', '1', '1',
'<ConvertRuleMetaData><Id>BOS_TestUnitBill-BOS_TestOrgBill</Id><Name>测试下推组织</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestUnitBill-BOS_TestOrgBill</Id><Key>BOS_TestUnitBill-BOS_TestOrgBill</Key><Name>测试下推组织</Name><SourceFormId>BOS_TestUnitBill</SourceFormId><TargetFormId>BOS_TestOrgBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><FieldMaps><FieldMapElement><SourceFieldKey>FOrgId</SourceFieldKey><TargetFieldKey>FOrgId</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement></FieldMaps></DefaultConvertPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS, FNOTE) VALUES (100001, 'SRC001', 'C', '源单'), (100002, 'SRC002', 'C', '源单') ON CONFLICT DO NOTHING;
INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (100011, 100001, 1, 'M1', 5), (100021, 100002, 1, 'M2', 3) ON CONFLICT DO NOTHING;
INSERT INTO T_TEST_UNITBILL (FID, FBILLNO, FDOCUMENTSTATUS, FNOTE) VALUES (100001, 'SRC001', 'C', '源单'), (100002, 'SRC002', 'C', '源单') ON CONFLICT DO NOTHING;
INSERT INTO T_TEST_UNITBILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (100011, 100001, 1, 'M1', 5), (100021, 100002, 1, 'M2', 3) ON CONFLICT DO NOTHING;
-- The write-back rule from the target bill to the test bill: each target row's quantity adds to its source row's linked quantity, more than the row's quantity being an excess; a row whose quantity is all linked is closed.
INSERT INTO T_BF_WRITEBACKRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FRULEID, FSOURCEFORMID, FTARGETFORMID, FKERNELXML) VALUES ('BOS_TestTgtBill-WB', 780, 'BOS', '1', '1', 0, 'BOS_TestTgtBill-WB', 'BOS_TestBill', 'BOS_TestTgtBill',
'<WriteBackRuleMetadata><Id>BOS_TestTgtBill-WB</Id><Name>测试反写</Name><ModelTypeId>780</ModelTypeId><SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Rule><Id>BOS_TestTgtBill-WB</Id><Key>BOS_TestTgtBill-WB</Key><Name>测试反写</Name>
<SourceFormId>BOS_TestBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><SourceCommitFieldKey>FJoinQty</SourceCommitFieldKey><Formula>FQty</Formula><ForbidStatus>A</ForbidStatus><SysStatus>0</SysStatus>
<AutoFitFreeFlow>true</AutoFitFreeFlow><AutoFitAllFlows>true</AutoFitAllFlows><ExcessCheckType>NotAllowExceed</ExcessCheckType><ExcessCheckFormula>FJoinQty &gt; FQty</ExcessCheckFormula><ExcessCheckMessage>关联数量超过数量</ExcessCheckMessage>
<CloseCheckFormula>FJoinQty &gt;= FQty</CloseCheckFormula><EntityCloseFieldKey>FRowClose</EntityCloseFieldKey><EntityCloseFieldSuccesStatus>B</EntityCloseFieldSuccesStatus><EntityCloseFieldFailStatus>A</EntityCloseFieldFailStatus></Rule></WriteBackRuleMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_BF_WRITEBACKRULECUST (FID, FFORBIDSTATUS) VALUES ('BOS_TestTgtBill-WB', 'A') ON CONFLICT DO NOTHING;
-- Tracing the push: target row 93351 drew on source row 100011 by the default rule (its link row and the rule's look-up row).
INSERT INTO T_META_CONVERTLOOKUP (FID, FRULEID, FSOURCEFORMID, FTARGETFORMID) VALUES ('BOS_TestBill-BOS_TestTgtBill', 'BOS_TestBill-BOS_TestTgtBill', 'BOS_TestBill', 'BOS_TestTgtBill') ON CONFLICT DO NOTHING;
INSERT INTO T_TEST_TGTBILLENTRY_LK (FLINKID, FENTRYID, FRULEID, FSTABLENAME, FSBILLID, FSID) VALUES (93361, 93351, 'BOS_TestBill-BOS_TestTgtBill', 'T_TEST_BILLENTRY', 100001, 100011) ON CONFLICT DO NOTHING;
