-- Robot message tasks and their keywords (RobotService), in their plainest working form: a task of a user in a status, pointing at
-- the keyword whose service answers it. The code names the task table; the keyword table's name is chosen.
CREATE TABLE IF NOT EXISTS T_BAS_ROBOTMSGTASK (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_ROBOTMSGTASK ADD COLUMN IF NOT EXISTS FUSERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_ROBOTMSGTASK ADD COLUMN IF NOT EXISTS FSTATUS char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BAS_ROBOTMSGTASK ADD COLUMN IF NOT EXISTS FKEYWORDID bigint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS T_BAS_ROBOTKEYWORD (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_ROBOTKEYWORD ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BAS_ROBOTKEYWORD ADD COLUMN IF NOT EXISTS FSERVICE varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_ROBOTKEYWORDBD', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_ROBOTKEYWORDBD</Id><Name>机器人关键字</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_ROBOTKEYWORDBD</Id><Key>BAS_ROBOTKEYWORDBD</Key><Name>机器人关键字</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ROBOTKEYWORD</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FService</Id><Key>FService</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSERVICE</FieldName><PropertyName>Service</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_ROBOTKEYWORDBD</Id><Key>BAS_ROBOTKEYWORDBD</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_ROBOTKEYWORDBD', 2052, '机器人关键字') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_ROBOTMSGTASK', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_ROBOTMSGTASK</Id><Name>机器人消息任务</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_ROBOTMSGTASK</Id><Key>BAS_ROBOTMSGTASK</Key><Name>机器人消息任务</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ROBOTMSGTASK</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FUserId</Id><Key>FUserId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>UserId_Id</PropertyName></IntegerField>
<TextField><Id>FStatus</Id><Key>FStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>Status</PropertyName></TextField>
<BaseDataField><Id>FKeyWordId</Id><Key>FKeyWordId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FKEYWORDID</FieldName><PropertyName>KeyWordId</PropertyName></BaseDataField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_ROBOTMSGTASK</Id><Key>BAS_ROBOTMSGTASK</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_ROBOTMSGTASK', 2052, '机器人消息任务') ON CONFLICT DO NOTHING;
