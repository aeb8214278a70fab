-- Test data: base data allocated across organisations (its base-data type of strategy 3), a copy of record 1 of org 1 allocated to org 9920 as record 2,
-- and the allocation policy of org 1 towards 9920: the note follows the source (locked '1'), the memo stays the target's own ('0'), a forbidding is followed.
CREATE TABLE IF NOT EXISTS T_TEST_ALLOCBASE (FID bigint PRIMARY KEY, FMASTERID bigint NOT NULL DEFAULT 0, FNUMBER varchar(100), FNAME varchar(255),
 FNOTE varchar(255), FMEMO varchar(255), FCREATEORGID bigint NOT NULL DEFAULT 0, FUSEORGID bigint NOT NULL DEFAULT 0);
ALTER TABLE T_TEST_ALLOCBASE ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
DELETE FROM T_TEST_ALLOCBASE; DELETE FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FFORMID = 'BOS_TestAllocBase';
DELETE FROM T_ORG_BDCtrlPropEntry WHERE FTARGETORGENTRYID = 'tab-t'; DELETE FROM T_ORG_BDCtrlTOrgEntry WHERE FPOLICYID = 'tab-p'; DELETE FROM T_ORG_BDCTRLPOLICY WHERE FPOLICYID = 'tab-p';
INSERT INTO T_TEST_ALLOCBASE (FID, FMASTERID, FNUMBER, FNAME, FNOTE, FMEMO, FCREATEORGID, FUSEORGID) VALUES
 (1, 1, 'A1', '资料一', 'note changed', 'memo of 1', 1, 1), (2, 1, 'A1', '资料一', 'note before', 'memo of 9920', 1, 9920);
INSERT INTO T_ORG_BASEDATAALLOCATEENTRY (FENTRYID, FFORMID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID) VALUES ('tab-1', 'BOS_TestAllocBase', '1', '2', 1, 9920);
INSERT INTO T_ORG_BDCTRLPOLICY (FPOLICYID, FBASEDATATYPEID, FCREATEORGID) VALUES ('tab-p', 'BOS_TestAllocBase', 1);
INSERT INTO T_ORG_BDCtrlTOrgEntry (FTARGETORGENTRYID, FPOLICYID, FTARGETORGID, FISFORBIDDEN) VALUES ('tab-t', 'tab-p', 9920, '1');
INSERT INTO T_ORG_BDCtrlPropEntry (FPROPENTRYID, FTARGETORGENTRYID, FKEY, FLOCKED) VALUES ('tab-e1', 'tab-t', 'FNote', '1'), ('tab-e2', 'tab-t', 'FMemo', '0');
INSERT INTO T_META_BASEDATATYPE (FBASEDATATYPEID, FNUMBER, FSTRATEGYTYPE) VALUES ('BOS_TestAllocBase', 'BOS_TestAllocBase', '3') ON CONFLICT DO NOTHING;
DELETE FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestAllocBase';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestAllocBase', 400, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestAllocBase</Id><Name>测试分配资料</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestAllocBase</Id><Key>BOS_TestAllocBase</Key><Name>测试分配资料</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><MasterPKFieldName>FMASTERID</MasterPKFieldName>
<NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey><CreateOrgFieldKey>FCreateOrgId</CreateOrgFieldKey><UseOrgFieldKey>FUseOrgId</UseOrgFieldKey>
<IsBaseDataTypeControl>true</IsBaseDataTypeControl><InheritId>,BOS_OrgControlBDModel,</InheritId>
<FormOperations><FormOperation><Id>Forbid</Id><Key>Forbid</Key><Operation>Forbid</Operation><OperationId>6</OperationId><OperationName>禁用</OperationName><Parmeter type="StatusConvertItem"><ConvertStatusKey>FForbidStatus</ConvertStatusKey><ConvertStatusValue>B</ConvertStatusValue><IsHeadOperation>true</IsHeadOperation></Parmeter></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_ALLOCBASE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></TextField>
<TextField><Id>FNote</Id><Key>FNote</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTE</FieldName><PropertyName>Note</PropertyName></TextField>
<TextField><Id>FMemo</Id><Key>FMemo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMEMO</FieldName><PropertyName>Memo</PropertyName></TextField>
<BillStatusField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></BillStatusField>
<OrgField><Id>FCreateOrgId</Id><Key>FCreateOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgId</PropertyName></OrgField>
<OrgField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId</PropertyName></OrgField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestAllocBase</Id><Key>BOS_TestAllocBase</Key><ElementType>400</ElementType></FormAppearance>
<TextFieldAppearance><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType></TextFieldAppearance><TextFieldAppearance><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType></TextFieldAppearance>
<TextFieldAppearance><Id>FNote</Id><Key>FNote</Key><ElementType>1</ElementType></TextFieldAppearance><TextFieldAppearance><Id>FMemo</Id><Key>FMemo</Key><ElementType>1</ElementType></TextFieldAppearance>
</Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
