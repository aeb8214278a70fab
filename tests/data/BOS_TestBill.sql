-- Test data: a plain bill (a header and one entry) for the jobs that take any bill, stored as the metadata service stores a form.
CREATE TABLE IF NOT EXISTS T_TEST_BILL (FID bigint PRIMARY KEY, FBILLNO varchar(80), FDOCUMENTSTATUS char(1), FDATE timestamp, FNOTE varchar(255), FCREATORID bigint, FCREATEDATE timestamp);
CREATE TABLE IF NOT EXISTS T_TEST_BILLENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FMATERIALNAME varchar(255), FQTY decimal(23,10));
ALTER TABLE T_TEST_BILLENTRY ADD COLUMN IF NOT EXISTS FJOINQTY decimal(23,10) DEFAULT 0, ADD COLUMN IF NOT EXISTS FROWCLOSE char(1) DEFAULT 'A';
-- Keys drawn for new bills and rows start above the fixed ones of BOS_TestPush.sql (100001 ...), which the floor of the sequences would
-- otherwise hand out first to a bill saved before that file is loaded.
CREATE SEQUENCE IF NOT EXISTS z_test_bill START 200001;
CREATE SEQUENCE IF NOT EXISTS z_test_billentry START 200001;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestBill', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestBill</Id><Name>测试单据</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestBill</Id><Key>BOS_TestBill</Key><Name>测试单据</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey>
<FormOperations>
<FormOperation><Id>Save</Id><Key>Save</Key><Name>保存</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>保存</OperationName><Validations><RequiredValidation><Id>RequireMaterial</Id><Key>RequireMaterial</Key><EntityKey>FEntity</EntityKey><FieldKey>FMaterialName</FieldKey><DisplayToFieldKey>FMaterialName</DisplayToFieldKey></RequiredValidation></Validations></FormOperation>
<FormOperation><Id>Submit</Id><Key>Submit</Key><Name>提交</Name><Operation>Submit</Operation><OperationId>9</OperationId><OperationName>提交</OperationName><Parmeter type="StatusConvertItem"><ConvertStatusKey>FDocumentStatus</ConvertStatusKey><ConvertStatusValue>B</ConvertStatusValue><IsHeadOperation>true</IsHeadOperation></Parmeter></FormOperation>
<FormOperation><Id>Audit</Id><Key>Audit</Key><Name>审核</Name><Operation>Audit</Operation><OperationId>10</OperationId><OperationName>审核</OperationName><Parmeter type="StatusConvertItem"><ConvertStatusKey>FDocumentStatus</ConvertStatusKey><ConvertStatusValue>C</ConvertStatusValue><IsHeadOperation>true</IsHeadOperation></Parmeter></FormOperation>
<FormOperation><Id>Delete</Id><Key>Delete</Key><Name>删除</Name><Operation>Delete</Operation><OperationId>3</OperationId><OperationName>删除</OperationName></FormOperation>
</FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>单据头</Name><ElementType>34</ElementType><TableName>T_TEST_BILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><Name>明细</Name><ElementType>35</ElementType><TableName>T_TEST_BILLENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey></EntryEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><Name>单据编号</Name><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><Name>单据状态</Name><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<DateField><Id>FDate</Id><Key>FDate</Key><Name>日期</Name><ElementType>22</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATE</FieldName><PropertyName>Date</PropertyName><FieldType>61</FieldType></DateField>
<TextField><Id>FNote</Id><Key>FNote</Key><Name>备注</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTE</FieldName><PropertyName>Note</PropertyName><Editlen>255</Editlen></TextField>
<TextField><Id>FMaterialName</Id><Key>FMaterialName</Key><Name>物料名称</Name><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FMATERIALNAME</FieldName><PropertyName>MaterialName</PropertyName><Editlen>255</Editlen><MustInput>1</MustInput></TextField>
<QtyField><Id>FQty</Id><Key>FQty</Key><Name>数量</Name><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FQTY</FieldName><PropertyName>Qty</PropertyName></QtyField>
<BillStatusField><Id>FRowClose</Id><Key>FRowClose</Key><Name>行关闭</Name><ElementType>10</ElementType><EntityKey>FEntity</EntityKey><FieldName>FROWCLOSE</FieldName><PropertyName>RowClose</PropertyName></BillStatusField>
<DecimalField><Id>FJoinQty</Id><Key>FJoinQty</Key><Name>关联数量</Name><ElementType>3</ElementType><EntityKey>FEntity</EntityKey><FieldName>FJOINQTY</FieldName><PropertyName>JoinQty</PropertyName></DecimalField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestBill</Id><Key>BOS_TestBill</Key><ElementType>100</ElementType></FormAppearance><EntryEntityAppearance><Id>FEntity</Id><Key>FEntity</Key><ElementType>35</ElementType></EntryEntityAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_TestBill', 2052, '测试单据', NULL) ON CONFLICT DO NOTHING;
