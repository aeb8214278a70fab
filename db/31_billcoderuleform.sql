-- The bill code rule form (BOS_BillCodeRule), which the pre-insert data export and import of code rules load (BillCodeRulePIDService): the rule,
-- its bill form, default flag, name and description by locale, and its segments in T_BAS_BILLCODERULEENTRY (tables in 30_billcoderule.sql).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BillCodeRule', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BillCodeRule</Id><Name>编码规则</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BillCodeRule</Id><Key>BOS_BillCodeRule</Key><Name>编码规则</Name><ElementType>400</ElementType><PkFieldName>FRULEID</PkFieldName><PkFieldType>String</PkFieldType><NameFieldKey>FName</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_BILLCODERULE</TableName><EntryPkFieldName>FRULEID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>BillCodeRuleEntry</Id><Key>BillCodeRuleEntry</Key><ElementType>35</ElementType><TableName>T_BAS_BILLCODERULEENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSEQ</SeqFieldKey></EntryEntity>
<TextField><Id>FBillFormID</Id><Key>FBillFormID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLFORMID</FieldName><PropertyName>BillFormID</PropertyName></TextField>
<CheckBoxField><Id>FIsDefault</Id><Key>FIsDefault</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>IsDefault</PropertyName></CheckBoxField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>Description</PropertyName></MultiLangTextField>
<TextField><Id>FProjectType</Id><Key>FProjectType</Key><ElementType>1</ElementType><EntityKey>BillCodeRuleEntry</EntityKey><FieldName>FPROJECTTYPE</FieldName><PropertyName>ProjectType</PropertyName></TextField>
<TextField><Id>FProjectValue</Id><Key>FProjectValue</Key><ElementType>1</ElementType><EntityKey>BillCodeRuleEntry</EntityKey><FieldName>FPROJECTVALUE</FieldName><PropertyName>ProjectValue</PropertyName></TextField>
<IntegerField><Id>FLength</Id><Key>FLength</Key><ElementType>2</ElementType><EntityKey>BillCodeRuleEntry</EntityKey><FieldName>FLENGTH</FieldName><PropertyName>Length</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BillCodeRule</Id><Key>BOS_BillCodeRule</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BillCodeRule', 2052, '编码规则') ON CONFLICT DO NOTHING;
