-- Forms of the base services (platform settings, field encryption and masking, network control, tax, attachments), in their plainest
-- working form: the entities, fields and operations the code reads, stored as the metadata service stores a form.
-- The base-platform parameters (BasePlatService, UserService's watermark, the main console's item width); values live in T_BAS_SYSPARAMETER.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_BasePlatform', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BD_BasePlatform</Id><Name>基础平台参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_BasePlatform</Id><Key>BD_BasePlatform</Key><Name>基础平台参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FUserPicType</Id><Key>FUserPicType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUserPicType</PropertyName></TextField>
<CheckBoxField><Id>FCloseIndividuation</Id><Key>FCloseIndividuation</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FCloseIndividuation</PropertyName></CheckBoxField>
<CheckBoxField><Id>FIsEnabledForbidOrgQuery</Id><Key>FIsEnabledForbidOrgQuery</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIsEnabledForbidOrgQuery</PropertyName></CheckBoxField>
<CheckBoxField><Id>FStartOnlyAdminLogin</Id><Key>FStartOnlyAdminLogin</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FStartOnlyAdminLogin</PropertyName></CheckBoxField>
<CheckBoxField><Id>StartWatermark</Id><Key>StartWatermark</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>StartWatermark</PropertyName></CheckBoxField>
<IntegerField><Id>Opacity</Id><Key>Opacity</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>Opacity</PropertyName></IntegerField>
<TextField><Id>WatermarkContentId</Id><Key>WatermarkContentId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>WatermarkContentId</PropertyName></TextField>
<IntegerField><Id>FMainSystemItemMaxWidth</Id><Key>FMainSystemItemMaxWidth</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMainSystemItemMaxWidth</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_BasePlatform</Id><Key>BD_BasePlatform</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_BasePlatform', 2052, '基础平台参数') ON CONFLICT DO NOTHING;

-- The keys of field encryption (CvpService: a key is saved through this form and its root refreshed), on T_BOS_CVPMJKI.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_CvpInfoSetting', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_CvpInfoSetting</Id><Name>加密密钥</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_CvpInfoSetting</Id><Key>BOS_CvpInfoSetting</Key><Name>加密密钥</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>Save</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>Save</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_CVPMJKI</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNAME</Id><Key>FNAME</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FNAME</PropertyName></TextField>
<IntegerField><Id>FLOCATIONTYPE</Id><Key>FLOCATIONTYPE</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLOCATIONTYPE</FieldName><PropertyName>FLOCATIONTYPE</PropertyName></IntegerField>
<CheckBoxField><Id>FENABLEIV</Id><Key>FENABLEIV</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEIV</FieldName><PropertyName>FENABLEIV</PropertyName></CheckBoxField>
<CheckBoxField><Id>FISDEFAULT</Id><Key>FISDEFAULT</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>FISDEFAULT</PropertyName></CheckBoxField>
<TextField><Id>FREMARKS</Id><Key>FREMARKS</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREMARKS</FieldName><PropertyName>FREMARKS</PropertyName></TextField>
<TextField><Id>FCLASSNAME</Id><Key>FCLASSNAME</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCLASSNAME</FieldName><PropertyName>FCLASSNAME</PropertyName></TextField>
<TextField><Id>FDATAINFO</Id><Key>FDATAINFO</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATAINFO</FieldName><PropertyName>FDATAINFO</PropertyName></TextField>
<TextField><Id>FROOTINFO</Id><Key>FROOTINFO</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FROOTINFO</FieldName><PropertyName>FROOTINFO</PropertyName></TextField>
<TextField><Id>FFILES</Id><Key>FFILES</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFILES</FieldName><PropertyName>FFILES</PropertyName></TextField>
<IntegerField><Id>FCREATORID</Id><Key>FCREATORID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCREATORID_Id</PropertyName></IntegerField>
<DateTimeField><Id>FCREATEDATE</Id><Key>FCREATEDATE</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCREATEDATE</PropertyName></DateTimeField>
<IntegerField><Id>FMODIFIERID</Id><Key>FMODIFIERID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFIERID</FieldName><PropertyName>FMODIFIERID_Id</PropertyName></IntegerField>
<DateTimeField><Id>FMODIFYDATE</Id><Key>FMODIFYDATE</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYDATE</FieldName><PropertyName>FMODIFYDATE</PropertyName></DateTimeField>
<CheckBoxField><Id>FISSYSPRESET</Id><Key>FISSYSPRESET</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSYSPRESET</FieldName><PropertyName>FISSYSPRESET</PropertyName></CheckBoxField>
<CheckBoxField><Id>FISVISIBLE</Id><Key>FISVISIBLE</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISVISIBLE</FieldName><PropertyName>FISVISIBLE</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_CvpInfoSetting</Id><Key>BOS_CvpInfoSetting</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_CvpInfoSetting', 2052, '加密密钥') ON CONFLICT DO NOTHING;

-- Masked fields and their masking scheme (CvpMkService saves them through this form; GetMkScheme reads the tables), with the masking types.
CREATE TABLE IF NOT EXISTS T_BOS_CVPMKFIELDS (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FMKTYPE varchar(36);
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FISSYSPRESET char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FCREATORID int NOT NULL DEFAULT 0;
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FOBJECTID varchar(100);
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FFIELDKEY varchar(100);
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FUPDATEUSERID int NOT NULL DEFAULT 0;
ALTER TABLE T_BOS_CVPMKFIELDS ADD COLUMN IF NOT EXISTS FUPDATETIME timestamp;
CREATE TABLE IF NOT EXISTS T_BOS_CVPMKSCHEME (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FID varchar(36);
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FMKFORM char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FMKEXPORT char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FMKPRINT char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FMKWEBAPI char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FMODIFIERID int NOT NULL DEFAULT 0;
ALTER TABLE T_BOS_CVPMKSCHEME ADD COLUMN IF NOT EXISTS FMODIFYDATE timestamp;
CREATE TABLE IF NOT EXISTS T_BOS_CVPMKTYPE (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_BOS_CVPMKTYPE ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_CVPMkFieldModel', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_CVPMkFieldModel</Id><Name>掩码字段</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_CVPMkFieldModel</Id><Key>BOS_CVPMkFieldModel</Key><Name>掩码字段</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>Save</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>Save</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_CVPMKFIELDS</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>CVPMkScheme</Id><Key>CVPMkScheme</Key><ElementType>35</ElementType><TableName>T_BOS_CVPMKSCHEME</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<TextField><Id>FMkType</Id><Key>FMkType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMKTYPE</FieldName><PropertyName>FMkType_Id</PropertyName></TextField>
<TextField><Id>FIsSysPreset</Id><Key>FIsSysPreset</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSYSPRESET</FieldName><PropertyName>FISSYSPRESET</PropertyName></TextField>
<IntegerField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCREATORID_Id</PropertyName></IntegerField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCREATEDATE</PropertyName></DateTimeField>
<TextField><Id>FObjectId</Id><Key>FObjectId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTID</FieldName><PropertyName>FOBJECTID_Id</PropertyName></TextField>
<TextField><Id>FFieldKey</Id><Key>FFieldKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFIELDKEY</FieldName><PropertyName>FFIELDKEY</PropertyName></TextField>
<IntegerField><Id>FUpdateUserId</Id><Key>FUpdateUserId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUPDATEUSERID</FieldName><PropertyName>FUPDATEUSERID_Id</PropertyName></IntegerField>
<DateTimeField><Id>FUpdateTime</Id><Key>FUpdateTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUPDATETIME</FieldName><PropertyName>FUPDATETIME</PropertyName></DateTimeField>
<TextField><Id>FMkForm</Id><Key>FMkForm</Key><ElementType>1</ElementType><EntityKey>CVPMkScheme</EntityKey><FieldName>FMKFORM</FieldName><PropertyName>FMkForm</PropertyName></TextField>
<TextField><Id>FMkExport</Id><Key>FMkExport</Key><ElementType>1</ElementType><EntityKey>CVPMkScheme</EntityKey><FieldName>FMKEXPORT</FieldName><PropertyName>FMkExport</PropertyName></TextField>
<TextField><Id>FMkPrint</Id><Key>FMkPrint</Key><ElementType>1</ElementType><EntityKey>CVPMkScheme</EntityKey><FieldName>FMKPRINT</FieldName><PropertyName>FMkPrint</PropertyName></TextField>
<TextField><Id>FMkWebAPI</Id><Key>FMkWebAPI</Key><ElementType>1</ElementType><EntityKey>CVPMkScheme</EntityKey><FieldName>FMKWEBAPI</FieldName><PropertyName>FMkWebAPI</PropertyName></TextField>
<IntegerField><Id>FModifierId</Id><Key>FModifierId</Key><ElementType>2</ElementType><EntityKey>CVPMkScheme</EntityKey><FieldName>FMODIFIERID</FieldName><PropertyName>FModifierId_Id</PropertyName></IntegerField>
<DateTimeField><Id>FModifyDate</Id><Key>FModifyDate</Key><ElementType>4</ElementType><EntityKey>CVPMkScheme</EntityKey><FieldName>FMODIFYDATE</FieldName><PropertyName>FModifyDate</PropertyName></DateTimeField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_CVPMkFieldModel</Id><Key>BOS_CVPMkFieldModel</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_CVPMkFieldModel', 2052, '掩码字段') ON CONFLICT DO NOTHING;

-- The network-control monitor: the lock records that the scheduled clean-up force-releases (NetworkCtrlService), on T_BAS_NETWORKCTRLRECORDS.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_NetWorkCtrlMonitor', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_NetWorkCtrlMonitor</Id><Name>网控监控</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_NetWorkCtrlMonitor</Id><Key>BOS_NetWorkCtrlMonitor</Key><Name>网控监控</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_NETWORKCTRLRECORDS</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FOperationDesc</Id><Key>FOperationDesc</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOPERATIONDESC</FieldName><PropertyName>OperationDesc</PropertyName></TextField>
<DateTimeField><Id>FTime</Id><Key>FTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIME</FieldName><PropertyName>Time</PropertyName></DateTimeField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_NetWorkCtrlMonitor</Id><Key>BOS_NetWorkCtrlMonitor</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_NetWorkCtrlMonitor', 2052, '网控监控') ON CONFLICT DO NOTHING;
