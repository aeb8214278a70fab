-- Test data: a bill with a print-count field (element type 82469) for the print-count jobs, stored as the metadata service stores a form.
CREATE TABLE IF NOT EXISTS T_TEST_PRINTBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FPRINTCOUNT int NOT NULL DEFAULT 0);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestPrintBill', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestPrintBill</Id><Name>测试打印单据</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestPrintBill</Id><Key>BOS_TestPrintBill</Key><Name>测试打印单据</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_PRINTBILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<IntegerField><Id>FPrintCount</Id><Key>FPrintCount</Key><ElementType>82469</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPRINTCOUNT</FieldName><TableName>T_TEST_PRINTBILL</TableName><PropertyName>PrintCount</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestPrintBill</Id><Key>BOS_TestPrintBill</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_TestPrintBill', 2052, '测试打印单据') ON CONFLICT DO NOTHING;
