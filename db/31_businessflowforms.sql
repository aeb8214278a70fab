-- The MRP data policy (MRP_DATAPOLICY) that the reservation links of the business flow read (AbstractReserveLinkService.LoadMrpDataBills): which bills the
-- planning run's demand and supply entities take, stored as the metadata service stores a form.
CREATE TABLE IF NOT EXISTS T_MRP_DATAPOLICY (FID bigint PRIMARY KEY);
ALTER TABLE T_MRP_DATAPOLICY ADD COLUMN IF NOT EXISTS FSRCFORMID varchar(100), ADD COLUMN IF NOT EXISTS FSRCCONTROLENTITY varchar(100), ADD COLUMN IF NOT EXISTS FDSTFORMID varchar(100);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('MRP_DATAPOLICY', 400, 'MRP', '1', '1',
'<FormMetadata><Id>MRP_DATAPOLICY</Id><Name>MRP数据策略</Name><ModelTypeId>400</ModelTypeId><SubSystemId>MRP</SubSystemId><BusinessInfo><Elements>
<Form><Id>MRP_DATAPOLICY</Id><Key>MRP_DATAPOLICY</Key><Name>MRP数据策略</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MRP_DATAPOLICY</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FSrcFormId</Id><Key>FSrcFormId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSRCFORMID</FieldName><PropertyName>SrcFormId</PropertyName></TextField>
<TextField><Id>FSrcControlEntity</Id><Key>FSrcControlEntity</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSRCCONTROLENTITY</FieldName><PropertyName>SrcControlEntity</PropertyName></TextField>
<BaseDataField><Id>FDstFormId</Id><Key>FDstFormId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDSTFORMID</FieldName><PropertyName>DstFormId</PropertyName></BaseDataField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>MRP_DATAPOLICY</Id><Key>MRP_DATAPOLICY</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('MRP_DATAPOLICY', 2052, 'MRP数据策略') ON CONFLICT DO NOTHING;
