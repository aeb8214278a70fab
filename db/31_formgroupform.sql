-- The groups of a base-data form's group field (BOS_FORMGROUP, with its look-up object): the field names the table of its own groups,
-- which takes the place of the form's table when a group is deleted (BusinessDataWriter.DeleteFormGroup) or its cache cleared.
INSERT INTO T_META_LOOKUPCLASS (FFORMID, FID, FTABLENAME, FPKFIELDNAME, FPKFIELDTYPE, FNUMBERFIELDNAME, FNAMEFIELDNAME, FNAMEISLOCALE) VALUES
 ('BOS_FORMGROUP', 'BOS_FORMGROUP', 'T_BAS_FORMGROUP', 'FID', 2, 'FNUMBER', 'FNAME', 1)
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_FORMGROUP', 400, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_FORMGROUP</Id><Name>分组</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_FORMGROUP</Id><Key>BOS_FORMGROUP</Key><Name>分组</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_FORMGROUP</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<IntegerField><Id>FParentId</Id><Key>FParentId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTID</FieldName><PropertyName>ParentId</PropertyName></IntegerField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_FORMGROUP</Id><Key>BOS_FORMGROUP</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_FORMGROUP', 2052, '分组') ON CONFLICT DO NOTHING;
