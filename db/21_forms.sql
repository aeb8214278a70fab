-- The forms the code names by id, in their plainest working form: the entities, fields and operations the code reads, stored as the XML the
-- metadata service writes (kernel XML in T_META_OBJECTTYPE, names in T_META_OBJECTTYPE_L), with the tables their data lives in.

-- The kinds of form business services (operations' services are matched against them).
CREATE TABLE IF NOT EXISTS T_MDL_FORMBUSINESSTYPE (FID bigint PRIMARY KEY, FCLASSNAME varchar(255), FPUSHCLASSNAME varchar(255), FDEFAULTRAISETYPE int NOT NULL DEFAULT 0);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_FormBusinessServiceType', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_FormBusinessServiceType</Id><Name>表单服务类型</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BOS_FormBusinessServiceType</Id><Key>BOS_FormBusinessServiceType</Key><Name>表单服务类型</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MDL_FORMBUSINESSTYPE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FClassName</Id><Key>FClassName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCLASSNAME</FieldName><PropertyName>ClassName</PropertyName></TextField>
<TextField><Id>FPushClassName</Id><Key>FPushClassName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPUSHCLASSNAME</FieldName><PropertyName>PushClassName</PropertyName></TextField>
<IntegerField><Id>FDefaultRaiseType</Id><Key>FDefaultRaiseType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTRAISETYPE</FieldName><PropertyName>DefaultRaiseType</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_FormBusinessServiceType</Id><Key>BOS_FormBusinessServiceType</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_FormBusinessServiceType', 2052, '表单服务类型') ON CONFLICT DO NOTHING;

-- The function library: the element types a model offers in its function group (FunctionService reads model 1200, group 24).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_FormulaDefinition', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BD_FormulaDefinition</Id><Name>公式定义</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BD_FormulaDefinition</Id><Key>BD_FormulaDefinition</Key><Name>公式定义</Name><ElementType>200</ElementType><PkFieldName>FENTRYID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MDL_DOMAINMODELELEMENTMAP</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FModelTypeId</Id><Key>FModelTypeId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FID</FieldName><PropertyName>MODELTYPEID</PropertyName></IntegerField>
<IntegerField><Id>FElementGroupId</Id><Key>FElementGroupId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FELEMENTGROUPID</FieldName><PropertyName>ELEMENTGROUPID</PropertyName></IntegerField>
<IntegerField><Id>FElementTypeId</Id><Key>FElementTypeId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FELEMENTTYPEID</FieldName><PropertyName>ELEMENTTYPEID</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_FormulaDefinition</Id><Key>BD_FormulaDefinition</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_FormulaDefinition', 2052, '公式定义') ON CONFLICT DO NOTHING;

-- Function interfaces forms may implement, with the plug-in that checks them (FormMetaServicePlugIn).
CREATE TABLE IF NOT EXISTS T_META_FUNCINTERFACE (FID bigint PRIMARY KEY, FNUMBER varchar(100), FMETACHECKCLASS varchar(255));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_FuncInterface', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_FuncInterface</Id><Name>功能接口</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BOS_FuncInterface</Id><Key>BOS_FuncInterface</Key><Name>功能接口</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_FUNCINTERFACE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FMetaCheckClass</Id><Key>FMetaCheckClass</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMETACHECKCLASS</FieldName><PropertyName>MetaCheckClass</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_FuncInterface</Id><Key>BOS_FuncInterface</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_FuncInterface', 2052, '功能接口') ON CONFLICT DO NOTHING;

