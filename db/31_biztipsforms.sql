-- The business-tips form (BOS_BIZTIPS), which IBizTipsInfosService reads and saves through, in its plainest working form: the
-- tips table's number, extension type, modification date, unhit flag and described text (KDBizTipsInfos' properties).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BIZTIPS', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BIZTIPS</Id><Name>业务提示</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BIZTIPS</Id><Key>BOS_BIZTIPS</Key><Name>业务提示</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_BIZTIPS</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FExtendType</Id><Key>FExtendType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXTENDTYPE</FieldName><PropertyName>ExtendType</PropertyName></TextField>
<DateTimeField><Id>FModifyDate</Id><Key>FModifyDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYDATE</FieldName><PropertyName>ModifyDate</PropertyName></DateTimeField>
<CheckBoxField><Id>FIsUnhit</Id><Key>FIsUnhit</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISUNHIT</FieldName><PropertyName>IsUnhit</PropertyName></CheckBoxField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BIZTIPS</Id><Key>BOS_BIZTIPS</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BIZTIPS', 2052, '业务提示') ON CONFLICT DO NOTHING;
