-- Test data: base data with a group field (whose groups are of the group form BOS_FORMGROUP), its group table, and two groups of that field and one of another.
CREATE TABLE IF NOT EXISTS T_BOS_TESTGROUPBASE (FID bigint PRIMARY KEY, FNUMBER varchar(100), FGROUP bigint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS T_BOS_TESTGROUP (FID bigint PRIMARY KEY, FNUMBER varchar(100), FGROUPID varchar(100), FPARENTID bigint NOT NULL DEFAULT 0,
 FFULLPARENTID varchar(255), FLEFT int NOT NULL DEFAULT 0, FRIGHT int NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS T_BOS_TESTGROUP_L (FPKID serial PRIMARY KEY, FID bigint, FLOCALEID int, FNAME varchar(255), FDESCRIPTION varchar(255));
DELETE FROM T_BOS_TESTGROUP; DELETE FROM T_BOS_TESTGROUP_L;
INSERT INTO T_BOS_TESTGROUP (FID, FNUMBER, FGROUPID, FPARENTID) VALUES (1, 'G1', 'FGroup', 0), (2, 'G2', 'FGroup', 1), (3, 'X1', 'FOther', 0);
INSERT INTO T_BOS_TESTGROUP_L (FID, FLOCALEID, FNAME) VALUES (1, 2052, '一组'), (2, 2052, '二组'), (3, 2052, '别组');
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestGroupBase', 400, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestGroupBase</Id><Name>测试分组资料</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestGroupBase</Id><Key>BOS_TestGroupBase</Key><Name>测试分组资料</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_TESTGROUPBASE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<GroupField><Id>FGroup</Id><Key>FGroup</Key><ElementType>25</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FGROUP</FieldName><PropertyName>Group</PropertyName><TableName>T_BOS_TESTGROUP</TableName><LookUpObjectID>BOS_FORMGROUP</LookUpObjectID></GroupField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestGroupBase</Id><Key>BOS_TestGroupBase</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
