-- The forms of the export queue's records (BOS_ExportRecord, IInOutDataService.JoinToExportQueue) and of the export
-- centre's files (BOS_ExportFile, IExportService.AddExportFile), stored as the metadata service stores a form.
ALTER TABLE T_BAS_EXPORTRECORD ADD COLUMN IF NOT EXISTS FUSERID BIGINT;
ALTER TABLE T_BAS_EXPORTRECORD ADD COLUMN IF NOT EXISTS FOBJECTTYPEID VARCHAR(100);
ALTER TABLE T_BAS_EXPORTRECORD ADD COLUMN IF NOT EXISTS FTOTALBILLCOUNT BIGINT;
ALTER TABLE T_BAS_EXPORTRECORD ADD COLUMN IF NOT EXISTS FCREATEDATE TIMESTAMP;
ALTER TABLE T_BAS_EXPORTRECORD ADD COLUMN IF NOT EXISTS FMACHINENAME VARCHAR(255);
CREATE TABLE IF NOT EXISTS T_BAS_EXPORTFILE (FID BIGINT PRIMARY KEY);
ALTER TABLE T_BAS_EXPORTFILE ADD COLUMN IF NOT EXISTS FFILENAME VARCHAR(255);
ALTER TABLE T_BAS_EXPORTFILE ADD COLUMN IF NOT EXISTS FSCHEMEID VARCHAR(100);
ALTER TABLE T_BAS_EXPORTFILE ADD COLUMN IF NOT EXISTS FISSTORAGEK3CLOUD BOOLEAN;
ALTER TABLE T_BAS_EXPORTFILE ADD COLUMN IF NOT EXISTS FCREATEDATE TIMESTAMP;

INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_ExportRecord', 200, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_ExportRecord</Id><Name>引出作业记录</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ExportRecord</Id><Key>BOS_ExportRecord</Key><Name>引出作业记录</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>引出作业记录</Name><ElementType>34</ElementType><TableName>T_BAS_EXPORTRECORD</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FUserId</Id><Key>FUserId</Key><Name>用户</Name><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId_Id</PropertyName></IntegerField>
<TextField><Id>FObjectTypeId</Id><Key>FObjectTypeId</Key><Name>业务对象</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>ObjectType_Id</PropertyName></TextField>
<IntegerField><Id>FTotalRowCount</Id><Key>FTotalRowCount</Key><Name>总行数</Name><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTOTALROWCOUNT</FieldName><PropertyName>FTotalRowCount</PropertyName></IntegerField>
<IntegerField><Id>FTotalBillCount</Id><Key>FTotalBillCount</Key><Name>总单据数</Name><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTOTALBILLCOUNT</FieldName><PropertyName>FTotalBillCount</PropertyName></IntegerField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><Name>创建时间</Name><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></DateTimeField>
<TextField><Id>FOperationStatus</Id><Key>FOperationStatus</Key><Name>状态</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOPERATIONSTATUS</FieldName><PropertyName>FOperationStatus</PropertyName></TextField>
<TextField><Id>FMachineName</Id><Key>FMachineName</Key><Name>服务器</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMACHINENAME</FieldName><PropertyName>MACHINENAME</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ExportRecord</Id><Key>BOS_ExportRecord</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_ExportFile', 200, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_ExportFile</Id><Name>引出文件</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ExportFile</Id><Key>BOS_ExportFile</Key><Name>引出文件</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>引出文件</Name><ElementType>34</ElementType><TableName>T_BAS_EXPORTFILE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FFileName</Id><Key>FFileName</Key><Name>文件名</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFILENAME</FieldName><PropertyName>FileName</PropertyName></TextField>
<TextField><Id>FSchemeId</Id><Key>FSchemeId</Key><Name>方案</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEMEID</FieldName><PropertyName>SchemeId</PropertyName></TextField>
<CheckBoxField><Id>FIsStorageK3Cloud</Id><Key>FIsStorageK3Cloud</Key><Name>存于本站</Name><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSTORAGEK3CLOUD</FieldName><PropertyName>IsStorageK3Cloud</PropertyName></CheckBoxField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><Name>创建时间</Name><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></DateTimeField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ExportFile</Id><Key>BOS_ExportFile</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
