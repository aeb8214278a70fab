-- Test data: a bill whose entry quantity is a split-quantity field, split records pointing at the rows they were split from, with its Merge operation.
CREATE TABLE IF NOT EXISTS T_TEST_SPLITBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FDOCUMENTSTATUS char(1));
CREATE TABLE IF NOT EXISTS T_TEST_SPLITBILLENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FQTY decimal(23,10), FCTRLQTY decimal(23,10), FSRCENTITYDISA varchar(255) DEFAULT '' NOT NULL);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestSplitBill', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestSplitBill</Id><Name>测试拆分单据</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestSplitBill</Id><Key>BOS_TestSplitBill</Key><Name>测试拆分单据</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey>
<FormOperations><FormOperation><Id>Merge</Id><Key>Merge</Key><Name>合并</Name><Operation>Merge</Operation><OperationId>17</OperationId><OperationName>合并</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_SPLITBILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><ElementType>35</ElementType><TableName>T_TEST_SPLITBILLENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey><SrcEntityDisaFieldKey>FSRCENTITYDISA</SrcEntityDisaFieldKey></EntryEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<DisassemblyQtyField><Id>FQty</Id><Key>FQty</Key><ElementType>41</ElementType><EntityKey>FEntity</EntityKey><FieldName>FQTY</FieldName><PropertyName>Qty</PropertyName><DisassemblyControlFieldAction>FCtrlQty</DisassemblyControlFieldAction></DisassemblyQtyField>
<QtyField><Id>FCtrlQty</Id><Key>FCtrlQty</Key><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FCTRLQTY</FieldName><PropertyName>CtrlQty</PropertyName></QtyField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestSplitBill</Id><Key>BOS_TestSplitBill</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_TestSplitBill', 2052, '测试拆分单据', NULL) ON CONFLICT DO NOTHING;
-- The original 8801 (two rows) and the record 8802 split from its first row.
DELETE FROM T_TEST_SPLITBILLENTRY WHERE FID IN (8801, 8802);
DELETE FROM T_TEST_SPLITBILL WHERE FID IN (8801, 8802);
INSERT INTO T_TEST_SPLITBILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (8801, 'SP1', 'C'), (8802, 'SP1-1', 'C');
INSERT INTO T_TEST_SPLITBILLENTRY (FENTRYID, FID, FSEQ, FQTY, FCTRLQTY, FSRCENTITYDISA) VALUES (88011, 8801, 1, 7, 10, ''), (88012, 8801, 2, 5, 5, ''), (88021, 8802, 1, 3, 3, '8801_88011');
