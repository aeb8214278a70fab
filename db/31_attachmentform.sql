-- The attachment form (BOS_Attachment) over T_BAS_ATTACHMENT and its language rows: AttachmentDal loads source attachments and saves their copies through it.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_Attachment', 200, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_Attachment</Id><Name>附件</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_Attachment</Id><Key>BOS_Attachment</Key><Name>附件</Name><ElementType>200</ElementType><SubsysId>BOS</SubsysId><PkFieldName>FID</PkFieldName>
<FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>保存</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>保存</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ATTACHMENT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FBillType</Id><Key>FBillType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLTYPE</FieldName><PropertyName>BillType</PropertyName></TextField>
<TextField><Id>FInterID</Id><Key>FInterID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FINTERID</FieldName><PropertyName>InterID</PropertyName></TextField>
<TextField><Id>FEntryInterID</Id><Key>FEntryInterID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENTRYINTERID</FieldName><PropertyName>EntryInterID</PropertyName></TextField>
<TextField><Id>FEntryKey</Id><Key>FEntryKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENTRYKEY</FieldName><PropertyName>EntryKey</PropertyName></TextField>
<TextField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></TextField>
<DateTimeField><Id>FCreateTime</Id><Key>FCreateTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATETIME</FieldName><PropertyName>CreateTime</PropertyName></DateTimeField>
<DecimalField><Id>FAttachmentSize</Id><Key>FAttachmentSize</Key><ElementType>3</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FATTACHMENTSIZE</FieldName><PropertyName>AttachmentSize</PropertyName></DecimalField>
<TextField><Id>FAttachmentName</Id><Key>FAttachmentName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FATTACHMENTNAME</FieldName><PropertyName>AttachmentName</PropertyName></TextField>
<MultiLangTextField><Id>FAttachmentDes</Id><Key>FAttachmentDes</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FATTACHMENTDES</FieldName><PropertyName>AttachmentDes</PropertyName></MultiLangTextField>
<TextField><Id>FBillStatus</Id><Key>FBillStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLSTATUS</FieldName><PropertyName>FBillStatus</PropertyName></TextField>
<ImageField><Id>FAttachment</Id><Key>FAttachment</Key><EntityKey>FBillHead</EntityKey><FieldName>FATTACHMENT</FieldName><PropertyName>Attachment</PropertyName></ImageField>
<UserField><Id>FCreateMen</Id><Key>FCreateMen</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEMEN</FieldName><PropertyName>CreateMen</PropertyName></UserField>
<TextField><Id>FFileId</Id><Key>FFileId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFILEID</FieldName><PropertyName>FileId</PropertyName></TextField>
<TextField><Id>FAliasFileName</Id><Key>FAliasFileName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FALIASFILENAME</FieldName><PropertyName>AliasFileName</PropertyName></TextField>
<TextField><Id>FExtName</Id><Key>FExtName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXTNAME</FieldName><PropertyName>ExtName</PropertyName></TextField>
<TextField><Id>FFileStorage</Id><Key>FFileStorage</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFILESTORAGE</FieldName><PropertyName>FileStorage</PropertyName></TextField>
<CheckBoxField><Id>FIsAllowDownLoad</Id><Key>FIsAllowDownLoad</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISALLOWDOWNLOAD</FieldName><PropertyName>IsAllowDownLoad</PropertyName></CheckBoxField>
<IntegerField><Id>FSourceId</Id><Key>FSourceId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSOURCEID</FieldName><PropertyName>SourceId</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_Attachment</Id><Key>BOS_Attachment</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_Attachment', 2052, '附件', NULL) ON CONFLICT DO NOTHING;
