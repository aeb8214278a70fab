-- The forms of the pre-insert data that an import re-saves: a form's default filter schemes (BOS_FilterScheme, FilterSchemePIDService,
-- on the tables of 30_listsettings.sql) and its network-control objects and their mutual exclusions (BOS_NetworkCtrlObject,
-- BOS_NetworkCtrlMutex, NetworkCtrlPIDService, on the tables of 30_networkctrl.sql), stored as the metadata service stores a form.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_FilterScheme', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_FilterScheme</Id><Name>过滤方案</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_FilterScheme</Id><Key>BOS_FilterScheme</Key><Name>过滤方案</Name><ElementType>100</ElementType><PkFieldName>FSCHEMEID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_FILTERSCHEME</TableName><EntryPkFieldName>FSCHEMEID</EntryPkFieldName></HeadEntity>
<TextField><Id>FFormID</Id><Key>FFormID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORMID</FieldName><PropertyName>FormID</PropertyName></TextField>
<TextField><Id>FSchemeName</Id><Key>FSchemeName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEMENAME</FieldName><PropertyName>SchemeName</PropertyName></TextField>
<IntegerField><Id>FUserID</Id><Key>FUserID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>UserID</PropertyName></IntegerField>
<TextField><Id>FIsDefault</Id><Key>FIsDefault</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>IsDefault</PropertyName></TextField>
<TextField><Id>FIsShare</Id><Key>FIsShare</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSHARE</FieldName><PropertyName>IsShare</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>Seq</PropertyName></IntegerField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
<LargeTextField><Id>FScheme</Id><Key>FScheme</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEME</FieldName><PropertyName>Scheme</PropertyName></LargeTextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_FilterScheme</Id><Key>BOS_FilterScheme</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_FilterScheme', 2052, '过滤方案') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_NetworkCtrlObject', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_NetworkCtrlObject</Id><Name>网络控制对象</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_NetworkCtrlObject</Id><Key>BOS_NetworkCtrlObject</Key><Name>网络控制对象</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_NETWORKCTRLOBJECT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FMetaObjectId</Id><Key>FMetaObjectId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMETAOBJECTID</FieldName><PropertyName>MetaObjectId</PropertyName></TextField>
<IntegerField><Id>FType</Id><Key>FType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTYPE</FieldName><PropertyName>Type</PropertyName></IntegerField>
<TextField><Id>FOperationId</Id><Key>FOperationId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOPERATIONID</FieldName><PropertyName>OperationId</PropertyName></TextField>
<TextField><Id>FIsDefault</Id><Key>FIsDefault</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>IsDefault</PropertyName></TextField>
<TextField><Id>FStart</Id><Key>FStart</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTART</FieldName><PropertyName>Start</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_NetworkCtrlObject</Id><Key>BOS_NetworkCtrlObject</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_NetworkCtrlObject', 2052, '网络控制对象') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_NetworkCtrlMutex', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_NetworkCtrlMutex</Id><Name>网络控制互斥</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_NetworkCtrlMutex</Id><Key>BOS_NetworkCtrlMutex</Key><Name>网络控制互斥</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_NETWORKCTRLMUTEX</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNetCtrlID</Id><Key>FNetCtrlID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNETCTRLID</FieldName><PropertyName>NetCtrlID</PropertyName></TextField>
<TextField><Id>FMutexObjID</Id><Key>FMutexObjID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMUTEXOBJID</FieldName><PropertyName>MutexObjID</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_NetworkCtrlMutex</Id><Key>BOS_NetworkCtrlMutex</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_NetworkCtrlMutex', 2052, '网络控制互斥') ON CONFLICT DO NOTHING;
-- A form's alternative views (BOS_BillMultiView, BillMultiViewPIDService), on T_META_OBJECTTYPEVIEW.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BillMultiView', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BillMultiView</Id><Name>单据多视图</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BillMultiView</Id><Key>BOS_BillMultiView</Key><Name>单据多视图</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_OBJECTTYPEVIEW</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FDevType</Id><Key>FDevType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEVTYPE</FieldName><PropertyName>DevType</PropertyName></IntegerField>
<TextField><Id>FVersion</Id><Key>FVersion</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FVERSION</FieldName><PropertyName>Version</PropertyName></TextField>
<TextField><Id>FMainVersion</Id><Key>FMainVersion</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAINVERSION</FieldName><PropertyName>MainVersion</PropertyName></TextField>
<IntegerField><Id>FModifierId</Id><Key>FModifierId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFIERID</FieldName><PropertyName>ModifierId</PropertyName></IntegerField>
<TextField><Id>FComputerInfo</Id><Key>FComputerInfo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCOMPUTERINFO</FieldName><PropertyName>ComputerInfo</PropertyName></TextField>
<TextField><Id>FBaseObjectId</Id><Key>FBaseObjectId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBASEOBJECTID</FieldName><PropertyName>BaseObjectId</PropertyName></TextField>
<DateTimeField><Id>FModifyDate</Id><Key>FModifyDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYDATE</FieldName><PropertyName>ModifyDate</PropertyName></DateTimeField>
<TextField><Id>FSupplierName</Id><Key>FSupplierName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUPPLIERNAME</FieldName><PropertyName>SupplierName</PropertyName></TextField>
<LargeTextField><Id>FKernelXml</Id><Key>FKernelXml</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FKERNELXML</FieldName><PropertyName>KernelXml</PropertyName></LargeTextField>
<TextField><Id>FDependencyObjectId</Id><Key>FDependencyObjectId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEPENDENCYOBJECTID</FieldName><PropertyName>DependencyObjectId</PropertyName></TextField>
<TextField><Id>FInheritPath</Id><Key>FInheritPath</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FINHERITPATH</FieldName><PropertyName>InheritPath</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BillMultiView</Id><Key>BOS_BillMultiView</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BillMultiView', 2052, '单据多视图') ON CONFLICT DO NOTHING;
-- The selection form of assistant-data values that an assistant field refers to (FormMetaServicePlugIn, FormDBUtils.GetLookupObjects), over the values' table.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_ASSISTANTDATA_SELECT', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_ASSISTANTDATA_SELECT</Id><Name>辅助资料</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ASSISTANTDATA_SELECT</Id><Key>BOS_ASSISTANTDATA_SELECT</Key><Name>辅助资料</Name><ElementType>400</ElementType><PkFieldName>FENTRYID</PkFieldName><PkFieldType>String</PkFieldType><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FDataValue</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ASSISTANTDATAENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></HeadEntity>
<TextField><Id>FId</Id><Key>FId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FID</FieldName><PropertyName>FId</PropertyName></TextField>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>FNumber</PropertyName></TextField>
<MultiLangTextField><Id>FDataValue</Id><Key>FDataValue</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATAVALUE</FieldName><PropertyName>FDataValue</PropertyName></MultiLangTextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ASSISTANTDATA_SELECT</Id><Key>BOS_ASSISTANTDATA_SELECT</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_ASSISTANTDATA_SELECT', 2052, '辅助资料') ON CONFLICT DO NOTHING;
-- The forms that have bill types (NeedTypeBillPIDService), on T_META_NEEDTYPEBILL of 20_metadata.sql and its texts.
ALTER TABLE T_META_NEEDTYPEBILL ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_META_NEEDTYPEBILL ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1);
ALTER TABLE T_META_NEEDTYPEBILL ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1);
ALTER TABLE T_META_NEEDTYPEBILL_L ADD COLUMN IF NOT EXISTS FPKID bigint;
ALTER TABLE T_META_NEEDTYPEBILL_L ADD COLUMN IF NOT EXISTS FDESCRIPTION varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('META_NeedTypeBill', 200, 'BOS', '1', '1',
'<FormMetadata><Id>META_NeedTypeBill</Id><Name>需要单据类型的单据</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>META_NeedTypeBill</Id><Key>META_NeedTypeBill</Key><Name>需要单据类型的单据</Name><ElementType>200</ElementType><PkFieldName>FBILLFORMID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_NEEDTYPEBILL</TableName><EntryPkFieldName>FBILLFORMID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FSubSystemId</Id><Key>FSubSystemId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUBSYSTEMID</FieldName><PropertyName>SubSystemId</PropertyName></TextField>
<TextField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></TextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>META_NeedTypeBill</Id><Key>META_NeedTypeBill</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('META_NeedTypeBill', 2052, '需要单据类型的单据') ON CONFLICT DO NOTHING;
