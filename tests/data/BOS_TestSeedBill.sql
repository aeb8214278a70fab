-- Test data: a base-data form under base-data-type control with an assistant-data field, a combo field and a bill-type field for the pre-insert data jobs, stored as the metadata service stores a form.
CREATE TABLE IF NOT EXISTS T_TEST_SEEDBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FCOLOR varchar(36), FKIND varchar(20), FBILLTYPEID varchar(36));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestSeedBill', 400, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestSeedBill</Id><Name>测试预置单据</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestSeedBill</Id><Key>BOS_TestSeedBill</Key><Name>测试预置单据</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey><SubsysId>BOS</SubsysId><IsBaseDataTypeControl>true</IsBaseDataTypeControl></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_SEEDBILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<AssistantField><Id>FColor</Id><Key>FColor</Key><EntityKey>FBillHead</EntityKey><FieldName>FCOLOR</FieldName><PropertyName>Color</PropertyName><LookUpObjectID>T23_AST</LookUpObjectID></AssistantField>
<ComboField><Id>FKind</Id><Key>FKind</Key><ElementType>6</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FKIND</FieldName><PropertyName>Kind</PropertyName><EnumType>T23_ENUM</EnumType></ComboField>
<BillTypeField><Id>FBillTypeID</Id><Key>FBillTypeID</Key><ElementType>23</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLTYPEID</FieldName><PropertyName>BillTypeID</PropertyName></BillTypeField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestSeedBill</Id><Key>BOS_TestSeedBill</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_TestSeedBill', 2052, '测试预置单据') ON CONFLICT DO NOTHING;
