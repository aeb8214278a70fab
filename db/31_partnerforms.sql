-- The base data of customers, suppliers and employees, in their plainest working form: the forms the primary-key check of the five
-- main base data (SequenceUniqueBosCheck) loads with their head tables, number, statuses and organisations.
CREATE TABLE IF NOT EXISTS T_BD_CUSTOMER (FCUSTID bigint PRIMARY KEY);
ALTER TABLE T_BD_CUSTOMER ADD COLUMN IF NOT EXISTS FMASTERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_CUSTOMER ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BD_CUSTOMER ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_CUSTOMER ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_CUSTOMER ADD COLUMN IF NOT EXISTS FCREATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_CUSTOMER ADD COLUMN IF NOT EXISTS FUSEORGID bigint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS T_BD_SUPPLIER (FSUPPLIERID bigint PRIMARY KEY);
ALTER TABLE T_BD_SUPPLIER ADD COLUMN IF NOT EXISTS FMASTERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_SUPPLIER ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BD_SUPPLIER ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_SUPPLIER ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_SUPPLIER ADD COLUMN IF NOT EXISTS FCREATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_SUPPLIER ADD COLUMN IF NOT EXISTS FUSEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_HR_EMPINFO ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_HR_EMPINFO ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_HR_EMPINFO ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_Customer', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_Customer</Id><Name>客户</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_Customer</Id><Key>BD_Customer</Key><Name>客户</Name><ElementType>400</ElementType><PkFieldName>FCUSTID</PkFieldName><MasterPKFieldName>FMASTERID</MasterPKFieldName><NumberFieldKey>FNumber</NumberFieldKey><UseOrgFieldKey>FUseOrgId</UseOrgFieldKey><CreateOrgFieldKey>FCreateOrgId</CreateOrgFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_CUSTOMER</TableName><EntryPkFieldName>FCUSTID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<OrgField><Id>FCreateOrgId</Id><Key>FCreateOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgId</PropertyName></OrgField>
<OrgField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId</PropertyName></OrgField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_Customer</Id><Key>BD_Customer</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>'),
('BD_Supplier', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_Supplier</Id><Name>供应商</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_Supplier</Id><Key>BD_Supplier</Key><Name>供应商</Name><ElementType>400</ElementType><PkFieldName>FSUPPLIERID</PkFieldName><MasterPKFieldName>FMASTERID</MasterPKFieldName><NumberFieldKey>FNumber</NumberFieldKey><UseOrgFieldKey>FUseOrgId</UseOrgFieldKey><CreateOrgFieldKey>FCreateOrgId</CreateOrgFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_SUPPLIER</TableName><EntryPkFieldName>FSUPPLIERID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<OrgField><Id>FCreateOrgId</Id><Key>FCreateOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgId</PropertyName></OrgField>
<OrgField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId</PropertyName></OrgField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_Supplier</Id><Key>BD_Supplier</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>'),
('BD_Empinfo', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_Empinfo</Id><Name>员工</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_Empinfo</Id><Key>BD_Empinfo</Key><Name>员工</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_HR_EMPINFO</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<IntegerField><Id>FPersonId</Id><Key>FPersonId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPERSONID</FieldName><PropertyName>PersonId</PropertyName></IntegerField>
<TextField><Id>FMobile</Id><Key>FMobile</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMOBILE</FieldName><PropertyName>Mobile</PropertyName></TextField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_Empinfo</Id><Key>BD_Empinfo</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_Customer', 2052, '客户'), ('BD_Supplier', 2052, '供应商'), ('BD_Empinfo', 2052, '员工') ON CONFLICT DO NOTHING;
