-- Forms the field-encryption activation loads by id (CvpService.ProcessCvpActivate, UpgradeCvpActivate), in their plainest working form:
-- the fields its code reads and writes, stored as the metadata service stores a form.
-- The log of each field's upgrade: what was encrypted or restored, by whom, how many rows succeeded or failed, and why.
CREATE TABLE IF NOT EXISTS T_BOS_CVPUPGRADELOG (FID varchar(100) PRIMARY KEY);
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FFIELDCAPTION varchar(255);
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FOBJECTTYPEID varchar(100);
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FFIELDKEY varchar(100);
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FCREATETIME timestamp;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FUSERID bigint;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FUPGRADETYPE int DEFAULT 0;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FUPGRADESTATUS int DEFAULT 0;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FDESCRIPTION text;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FSUCCESSCOUNT bigint DEFAULT 0;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FFAILEDCOUNT bigint DEFAULT 0;
ALTER TABLE T_BOS_CVPUPGRADELOG ADD COLUMN IF NOT EXISTS FFINISHTIME timestamp;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_CVPUpgradeLog', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_CVPUpgradeLog</Id><Name>数据加密升级日志</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_CVPUpgradeLog</Id><Key>BOS_CVPUpgradeLog</Key><Name>数据加密升级日志</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_CVPUPGRADELOG</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FFieldCaption</Id><Key>FFieldCaption</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFIELDCAPTION</FieldName><PropertyName>FFieldCaption</PropertyName></TextField>
<TextField><Id>FOBJECTTYPEID</Id><Key>FOBJECTTYPEID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>FOBJECTTYPEID_Id</PropertyName></TextField>
<TextField><Id>FFieldKey</Id><Key>FFieldKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFIELDKEY</FieldName><PropertyName>FFieldKey</PropertyName></TextField>
<DateTimeField><Id>FCREATETIME</Id><Key>FCREATETIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATETIME</FieldName><PropertyName>FCREATETIME</PropertyName></DateTimeField>
<IntegerField><Id>FUSERID</Id><Key>FUSERID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUSERID_Id</PropertyName></IntegerField>
<IntegerField><Id>FUPGRADETYPE</Id><Key>FUPGRADETYPE</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUPGRADETYPE</FieldName><PropertyName>FUPGRADETYPE</PropertyName></IntegerField>
<IntegerField><Id>FUpgradeStatus</Id><Key>FUpgradeStatus</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUPGRADESTATUS</FieldName><PropertyName>FUpgradeStatus</PropertyName></IntegerField>
<TextField><Id>FDESCRIPTION</Id><Key>FDESCRIPTION</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>FDESCRIPTION</PropertyName></TextField>
<IntegerField><Id>FSUCCESSCOUNT</Id><Key>FSUCCESSCOUNT</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUCCESSCOUNT</FieldName><PropertyName>FSUCCESSCOUNT</PropertyName></IntegerField>
<IntegerField><Id>FFAILEDCOUNT</Id><Key>FFAILEDCOUNT</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFAILEDCOUNT</FieldName><PropertyName>FFAILEDCOUNT</PropertyName></IntegerField>
<DateTimeField><Id>FFinishTime</Id><Key>FFinishTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFINISHTIME</FieldName><PropertyName>FFinishTime</PropertyName></DateTimeField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_CVPUpgradeLog</Id><Key>BOS_CVPUpgradeLog</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_CVPUpgradeLog', 2052, '数据加密升级日志') ON CONFLICT DO NOTHING;
-- The fields encrypted per form and the key of each (T_BOS_CVPMJFORMSET of db/30_cvp.sql): the activation saves a row for a field newly
-- switched on, and sets the key and the switch of a row it is given by id.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_CVPMJFORMSET', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_CVPMJFORMSET</Id><Name>数据加密字段</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_CVPMJFORMSET</Id><Key>BOS_CVPMJFORMSET</Key><Name>数据加密字段</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_CVPMJFORMSET</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FOBJECTTYPEID</Id><Key>FOBJECTTYPEID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>FOBJECTTYPEID</PropertyName></TextField>
<TextField><Id>FFIELDKEY</Id><Key>FFIELDKEY</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFIELDKEY</FieldName><PropertyName>FFIELDKEY</PropertyName></TextField>
<TextField><Id>FTABLENAME</Id><Key>FTABLENAME</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTABLENAME</FieldName><PropertyName>FTABLENAME</PropertyName></TextField>
<TextField><Id>FFIELDNAME</Id><Key>FFIELDNAME</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFIELDNAME</FieldName><PropertyName>FFIELDNAME</PropertyName></TextField>
<TextField><Id>CVPKEYID</Id><Key>CVPKEYID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>CVPKEYID</FieldName><PropertyName>CVPKEYID</PropertyName></TextField>
<CheckBoxField><Id>FISENABLE</Id><Key>FISENABLE</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISENABLE</FieldName><PropertyName>FISENABLE</PropertyName></CheckBoxField>
<IntegerField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCreatorId_Id</PropertyName></IntegerField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></DateTimeField>
<IntegerField><Id>FModifierId</Id><Key>FModifierId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFIERID</FieldName><PropertyName>FModifierId_Id</PropertyName></IntegerField>
<DateTimeField><Id>FMODIFYTIME</Id><Key>FMODIFYTIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYTIME</FieldName><PropertyName>FMODIFYTIME</PropertyName></DateTimeField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_CVPMJFORMSET</Id><Key>BOS_CVPMJFORMSET</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_CVPMJFORMSET', 2052, '数据加密字段') ON CONFLICT DO NOTHING;
