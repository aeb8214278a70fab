-- Materials as base data kept by organisation (OrganizationService.NeedAllocateMaterial reads them through their form), in their
-- plainest working form: number, statuses and the create and use organisations.
CREATE TABLE IF NOT EXISTS T_BD_MATERIAL (FMATERIALID bigint PRIMARY KEY);
ALTER TABLE T_BD_MATERIAL ADD COLUMN IF NOT EXISTS FMASTERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_MATERIAL ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BD_MATERIAL ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_MATERIAL ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_MATERIAL ADD COLUMN IF NOT EXISTS FCREATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_MATERIAL ADD COLUMN IF NOT EXISTS FUSEORGID bigint NOT NULL DEFAULT 0;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_MATERIAL', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_MATERIAL</Id><Name>物料</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_MATERIAL</Id><Key>BD_MATERIAL</Key><Name>物料</Name><ElementType>400</ElementType><PkFieldName>FMATERIALID</PkFieldName><MasterPKFieldName>FMASTERID</MasterPKFieldName><NumberFieldKey>FNumber</NumberFieldKey><UseOrgFieldKey>FUseOrgId</UseOrgFieldKey><CreateOrgFieldKey>FCreateOrgId</CreateOrgFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_MATERIAL</TableName><EntryPkFieldName>FMATERIALID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FMasterId</Id><Key>FMasterId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMASTERID</FieldName><PropertyName>msterID</PropertyName></IntegerField>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></TextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<OrgField><Id>FCreateOrgId</Id><Key>FCreateOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgId</PropertyName></OrgField>
<OrgField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId</PropertyName></OrgField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_MATERIAL</Id><Key>BD_MATERIAL</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_MATERIAL', 2052, '物料') ON CONFLICT DO NOTHING;
