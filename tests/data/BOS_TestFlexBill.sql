-- Test data: an accounting dimension as an installation has it once created (dimension FF90511, a custom text, in use; its column on the
-- combinations' table and its field on the flex-detail form BD_FLEXITEMDETAILV), the flex type of that form, and a bill whose entry rows
-- carry a flex field of it, stored as the metadata service stores a form.
ALTER TABLE T_BD_FLEXITEMDETAILV ADD COLUMN IF NOT EXISTS FF90511 varchar(255);
CREATE TABLE IF NOT EXISTS T_TEST_FLEXBILL (FID bigint PRIMARY KEY, FBILLNO varchar(80));
CREATE TABLE IF NOT EXISTS T_TEST_FLEXBILLENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FFLEXID bigint);
INSERT INTO T_BD_FLEXITEMPROPERTY (FID, FFLEXNUMBER, FVALUETYPE, FCUSTOMDATATYPE, FDOCUMENTSTATUS) VALUES (90511, 'FF90511', '2', '2', 'C') ON CONFLICT DO NOTHING;
INSERT INTO T_BAS_FLEX (FID, FFORMID, FDISPLAYFORMAT) VALUES (90511, 'BD_FLEXITEMDETAILV', '1') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BD_FLEXITEMDETAILV', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BD_FLEXITEMDETAILV</Id><Name>核算维度组合</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_FLEXITEMDETAILV</Id><Key>BD_FLEXITEMDETAILV</Key><Name>核算维度组合</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_FLEXITEMDETAILV</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FF90511</Id><Key>FF90511</Key><Name>颜色</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FF90511</FieldName><PropertyName>F90511</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_FLEXITEMDETAILV</Id><Key>BD_FLEXITEMDETAILV</Key><ElementType>100</ElementType></FormAppearance>
<TextFieldAppearance><Id>FF90511</Id><Key>FF90511</Key><ElementType>1</ElementType></TextFieldAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestFlexBill', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestFlexBill</Id><Name>测试维度单据</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestFlexBill</Id><Key>BOS_TestFlexBill</Key><Name>测试维度单据</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_TEST_FLEXBILL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><ElementType>35</ElementType><TableName>T_TEST_FLEXBILLENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey></EntryEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<RelatedFlexGroupField><Id>FFlex</Id><Key>FFlex</Key><Name>核算维度</Name><EntityKey>FEntity</EntityKey><FieldName>FFLEXID</FieldName><PropertyName>Flex</PropertyName><RelatedBDFlexItemLinkField>BD_FLEXITEMDETAILV</RelatedBDFlexItemLinkField></RelatedFlexGroupField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_TestFlexBill</Id><Key>BOS_TestFlexBill</Key><ElementType>100</ElementType></FormAppearance>
<RelatedFlexGroupFieldAppearance><Id>FFlex</Id><Key>FFlex</Key></RelatedFlexGroupFieldAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
