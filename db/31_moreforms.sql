-- More forms of the services of src/ that the jobs name by id, in their plainest working form: the entities, fields and
-- operations the code reads, stored as the metadata service stores a form.
-- Assistant data: the type (BOS_ASSISTANTDATA) and its values (BOS_ASSISTANTDATA_DETAIL), as BusinessDataService.AddAssistData fills them.
ALTER TABLE T_BAS_ASSISTANTDATA_L ADD COLUMN IF NOT EXISTS FDESCRIPTION varchar(255);
ALTER TABLE T_BAS_ASSISTANTDATAENTRY ADD COLUMN IF NOT EXISTS FMASTERID varchar(36);
ALTER TABLE T_BAS_ASSISTANTDATAENTRY ADD COLUMN IF NOT EXISTS FCREATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_ASSISTANTDATAENTRY ADD COLUMN IF NOT EXISTS FUSEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_ASSISTANTDATAENTRY ADD COLUMN IF NOT EXISTS FCREATORID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_ASSISTANTDATAENTRY ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
CREATE TABLE IF NOT EXISTS T_BAS_ASSISTANTDATAENTRY_L (FPKID varchar(36) PRIMARY KEY);
ALTER TABLE T_BAS_ASSISTANTDATAENTRY_L ADD COLUMN IF NOT EXISTS FENTRYID varchar(36);
ALTER TABLE T_BAS_ASSISTANTDATAENTRY_L ADD COLUMN IF NOT EXISTS FLOCALEID int NOT NULL DEFAULT 2052;
ALTER TABLE T_BAS_ASSISTANTDATAENTRY_L ADD COLUMN IF NOT EXISTS FDATAVALUE varchar(255);
ALTER TABLE T_BAS_ASSISTANTDATAENTRY_L ADD COLUMN IF NOT EXISTS FDESCRIPTION varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_ASSISTANTDATA', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_ASSISTANTDATA</Id><Name>辅助资料类别</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ASSISTANTDATA</Id><Key>BOS_ASSISTANTDATA</Key><Name>辅助资料类别</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ASSISTANTDATA</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
<TextField><Id>FSubSystemId</Id><Key>FSubSystemId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUBSYSTEMID</FieldName><PropertyName>SubSystemId_Id</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ASSISTANTDATA</Id><Key>BOS_ASSISTANTDATA</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_ASSISTANTDATA', 2052, '辅助资料类别') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_ASSISTANTDATA_DETAIL', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_ASSISTANTDATA_DETAIL</Id><Name>辅助资料</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ASSISTANTDATA_DETAIL</Id><Key>BOS_ASSISTANTDATA_DETAIL</Key><Name>辅助资料</Name><ElementType>400</ElementType><PkFieldName>FENTRYID</PkFieldName><PkFieldType>String</PkFieldType><MasterPKFieldName>FMASTERID</MasterPKFieldName><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FDataValue</NameFieldKey><UseOrgFieldKey>FUseOrgId</UseOrgFieldKey><CreateOrgFieldKey>FCreateOrgId</CreateOrgFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ASSISTANTDATAENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></HeadEntity>
<TextField><Id>FMasterId</Id><Key>FMasterId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMASTERID</FieldName><PropertyName>msterID</PropertyName></TextField>
<BaseDataField><Id>FId</Id><Key>FId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FID</FieldName><PropertyName>FId</PropertyName><LookUpObject><Id>BOS_ASSISTANTDATA</Id><FormId>BOS_ASSISTANTDATA</FormId><TableName>T_BAS_ASSISTANTDATA</TableName><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></LookUpObject></BaseDataField>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FDataValue</Id><Key>FDataValue</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATAVALUE</FieldName><PropertyName>DataValue</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<IntegerField><Id>FCreateOrgId</Id><Key>FCreateOrgId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgId_Id</PropertyName></IntegerField>
<IntegerField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId_Id</PropertyName></IntegerField>
<IntegerField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>CreatorId_Id</PropertyName></IntegerField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>CreateDate</PropertyName></DateTimeField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ASSISTANTDATA_DETAIL</Id><Key>BOS_ASSISTANTDATA_DETAIL</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_ASSISTANTDATA_DETAIL', 2052, '辅助资料') ON CONFLICT DO NOTHING;
