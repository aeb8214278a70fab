-- Forms of the services of src/ that the jobs name by id (departments as base data, bill layout schemes), in their plainest working
-- form: the entities, fields and operations the code reads, stored as the metadata service stores a form.
-- Departments: base data separated by using organisation (BaseDataService, BusinessDataService, the delete service).
ALTER TABLE T_BD_DEPARTMENT ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BD_DEPARTMENT ADD COLUMN IF NOT EXISTS FMASTERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_DEPARTMENT ADD COLUMN IF NOT EXISTS FCREATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_DEPARTMENT ADD COLUMN IF NOT EXISTS FUSEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_DEPARTMENT ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_DEPARTMENT ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
CREATE TABLE IF NOT EXISTS T_BD_DEPARTMENT_L (FPKID serial PRIMARY KEY);
ALTER TABLE T_BD_DEPARTMENT_L ADD COLUMN IF NOT EXISTS FDEPTID bigint;
ALTER TABLE T_BD_DEPARTMENT_L ADD COLUMN IF NOT EXISTS FLOCALEID int NOT NULL DEFAULT 2052;
ALTER TABLE T_BD_DEPARTMENT_L ADD COLUMN IF NOT EXISTS FNAME varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_Department', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_Department</Id><Name>部门</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_Department</Id><Key>BD_Department</Key><Name>部门</Name><ElementType>400</ElementType><PkFieldName>FDEPTID</PkFieldName><MasterPKFieldName>FMASTERID</MasterPKFieldName><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey><UseOrgFieldKey>FUseOrgId</UseOrgFieldKey><CreateOrgFieldKey>FCreateOrgId</CreateOrgFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>Save</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>Save</OperationName></FormOperation><FormOperation><Id>Delete</Id><Key>Delete</Key><Name>Delete</Name><Operation>Delete</Operation><OperationId>3</OperationId><OperationName>Delete</OperationName></FormOperation><FormOperation><Id>Allocate</Id><Key>Allocate</Key><Name>Allocate</Name><Operation>Allocate</Operation><OperationName>Allocate</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_DEPARTMENT</TableName><EntryPkFieldName>FDEPTID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<IntegerField><Id>FParentId</Id><Key>FParentId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTID</FieldName><PropertyName>ParentID_Id</PropertyName></IntegerField>
<OrgField><Id>FCreateOrgId</Id><Key>FCreateOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgId</PropertyName></OrgField>
<OrgField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId</PropertyName></OrgField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><Editlen>1</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_Department</Id><Key>BD_Department</Key><ElementType>400</ElementType></FormAppearance>
<TextFieldAppearance><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType></TextFieldAppearance><TextFieldAppearance><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType></TextFieldAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_Department', 2052, '部门') ON CONFLICT DO NOTHING;

-- Bill layout schemes, one row a form, user and bill type (CustomLayoutService reads them through the form; BillCustomLayout holds them).
ALTER TABLE T_BAS_BILLFORMPARAMETER ADD COLUMN IF NOT EXISTS FISSHARE char(1) NOT NULL DEFAULT '0';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BillFormParameter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BillFormParameter</Id><Name>单据布局方案</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BillFormParameter</Id><Key>BOS_BillFormParameter</Key><Name>单据布局方案</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><NameFieldKey>FNAME</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_BILLFORMPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FFORMID</Id><Key>FFORMID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORMID</FieldName><PropertyName>FormId</PropertyName></TextField>
<TextField><Id>FBILLTYPEID</Id><Key>FBILLTYPEID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLTYPEID</FieldName><PropertyName>BillTypeId</PropertyName></TextField>
<IntegerField><Id>FUSERID</Id><Key>FUSERID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>UserId_Id</PropertyName></IntegerField>
<MultiLangTextField><Id>FNAME</Id><Key>FNAME</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FPARAMETERS</Id><Key>FPARAMETERS</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARAMETERS</FieldName><PropertyName>Parameters</PropertyName></TextField>
<CheckBoxField><Id>FISAPPLYALLTYPE</Id><Key>FISAPPLYALLTYPE</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISAPPLYALLTYPE</FieldName><PropertyName>IsApplyAllType</PropertyName></CheckBoxField>
<CheckBoxField><Id>FISSHARE</Id><Key>FISSHARE</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSHARE</FieldName><PropertyName>IsShare</PropertyName></CheckBoxField>
<CheckBoxField><Id>FISDEFAULT</Id><Key>FISDEFAULT</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>IsDefault</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BillFormParameter</Id><Key>BOS_BillFormParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BillFormParameter', 2052, '单据布局方案') ON CONFLICT DO NOTHING;
