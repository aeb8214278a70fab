-- Test data: tax rates and a tax rule (head only: no conditions, no tax groups), in their plainest form, for the tax service of a conversion
-- (db/ ships no tax rule form: the base data of its conditions is not named by the code), and the rule that runs it on the pushed rows.
CREATE TABLE IF NOT EXISTS T_BD_TAXRATE (FID bigint PRIMARY KEY, FNUMBER varchar(30), FTAXRATE decimal(23,10));
CREATE TABLE IF NOT EXISTS T_BD_TAXRULE (FID bigint PRIMARY KEY, FDEFAULTTAXMIXID bigint, FDEFAULTISTAXMIX varchar(36), FSTARTDATE timestamp, FENDDATE timestamp, FUSEORGID bigint DEFAULT 0,
 FRESULTFROMTYPE varchar(10), FDOCUMENTSTATUS char(1), FFORBIDSTATUS char(1));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BD_TaxRate', 400, 'BD', '1', '1', 0,
'<FormMetadata><Id>BD_TaxRate</Id><Name>税率</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BD_TaxRate</Id><Key>BD_TaxRate</Key><Name>税率</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_TAXRATE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<DecimalField><Id>FTaxRate</Id><Key>FTaxRate</Key><ElementType>3</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTAXRATE</FieldName><PropertyName>TaxRate</PropertyName></DecimalField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_TaxRate</Id><Key>BD_TaxRate</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BD_TAXRULE', 400, 'BD', '1', '1', 0,
'<FormMetadata><Id>BD_TAXRULE</Id><Name>税务规则</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BD_TAXRULE</Id><Key>BD_TAXRULE</Key><Name>税务规则</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_TAXRULE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FDEFAULTTAXMIXID</Id><Key>FDEFAULTTAXMIXID</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTTAXMIXID</FieldName><PropertyName>DEFAULTTAXMIXID</PropertyName><LookUpObjectID>BD_TaxRate</LookUpObjectID></BaseDataField>
<TextField><Id>FDEFAULTISTAXMIX</Id><Key>FDEFAULTISTAXMIX</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTISTAXMIX</FieldName><PropertyName>DEFAULTISTAXMIX</PropertyName></TextField>
<DateField><Id>FStartDate</Id><Key>FStartDate</Key><ElementType>22</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTARTDATE</FieldName><PropertyName>StartDate</PropertyName></DateField>
<DateField><Id>FEndDate</Id><Key>FEndDate</Key><ElementType>22</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENDDATE</FieldName><PropertyName>EndDate</PropertyName></DateField>
<OrgField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId</PropertyName><LookUpObjectID>ORG_Organizations</LookUpObjectID></OrgField>
<TextField><Id>FRESULTFROMTYPE</Id><Key>FRESULTFROMTYPE</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRESULTFROMTYPE</FieldName><PropertyName>RESULTFROMTYPE</PropertyName></TextField>
<TextField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></TextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_TAXRULE</Id><Key>BD_TAXRULE</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML) VALUES ('BOS_TestUnitBill-BOS_TestTgtBill-Tax', 790, 'BOS', '1', '1', 0, 'BOS_TestUnitBill', 'BOS_TestTgtBill', '1', '0',
'<ConvertRuleMetaData><Id>BOS_TestUnitBill-BOS_TestTgtBill-Tax</Id><Name>测试下推</Name><ModelTypeId>790</ModelTypeId><Rule><Id>BOS_TestUnitBill-BOS_TestTgtBill-Tax</Id><Key>BOS_TestUnitBill-BOS_TestTgtBill-Tax</Key><Name>测试下推</Name><SourceFormId>BOS_TestUnitBill</SourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><Status>true</Status><ConvertType>OrderPush</ConvertType>
<Policies><DefaultConvertPolicyElement><Id>DefaultPolicy</Id><Key>DefaultPolicy</Key><SourceEntryKey>FEntity</SourceEntryKey><TargetEntryKey>FEntity</TargetEntryKey><FieldMaps>
<FieldMapElement><SourceFieldKey>FMaterialId</SourceFieldKey><TargetFieldKey>FMaterialId</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
<FieldMapElement><SourceFieldKey>FQty</SourceFieldKey><TargetFieldKey>FQty</TargetFieldKey><ValueConvertMode>None</ValueConvertMode></FieldMapElement>
</FieldMaps></DefaultConvertPolicyElement><ConvertGroupByPolicyElement><Id>GroupByPolicy</Id><Key>GroupByPolicy</Key><GroupByMode>AlwaysMerge</GroupByMode></ConvertGroupByPolicyElement><ConvertFormBusinessPolicyElement><Id>BusinessPolicy</Id><Key>BusinessPolicy</Key><FormBusinessList>
<TaxRuleBusinessServiceMeta><Id>Tax</Id><Key>Tax</Key><PushClassName>Kingdee.BOS.App.Core.Convertible.BusinessService.TaxRuleService,Kingdee.BOS.App.Core</PushClassName><FMaterialKey>FMaterialId</FMaterialKey><FTaxRateKey>FTaxRate</FTaxRateKey></TaxRuleBusinessServiceMeta>
</FormBusinessList></ConvertFormBusinessPolicyElement></Policies></Rule></ConvertRuleMetaData>')
ON CONFLICT DO NOTHING;
