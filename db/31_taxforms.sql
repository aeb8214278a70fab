-- The tax administration plans that the invoice-cloud sync schedule runs (TaxSyncService), their execution cycles and the
-- execution log it saves, stored as the metadata service stores a form; their table names are chosen, the code names none.
-- T_BAS_INVOICECLOUDCONFIG holds the data centre the invoice-cloud integration was set up for.
CREATE TABLE IF NOT EXISTS T_BAS_INVOICECLOUDCONFIG (FDBID varchar(100) PRIMARY KEY);
CREATE TABLE IF NOT EXISTS T_BAS_TAXADMINISTRATION (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FBILLNO varchar(80);
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FNAME varchar(255);
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FTAXTYPE varchar(20);
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FOBJECTTYPEID varchar(100);
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FSYNCCYCLE bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FTIME timestamp;
ALTER TABLE T_BAS_TAXADMINISTRATION ADD COLUMN IF NOT EXISTS FBILLSTATUS char(1) NOT NULL DEFAULT 'A';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_TaxAdministration', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_TaxAdministration</Id><Name>涉税数据同步方案</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BAS_TaxAdministration</Id><Key>BAS_TaxAdministration</Key><Name>涉税数据同步方案</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_TAXADMINISTRATION</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></TextField>
<TextField><Id>FTaxType</Id><Key>FTaxType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTAXTYPE</FieldName><PropertyName>FTaxType</PropertyName></TextField>
<BaseDataField><Id>FObjectTypeId</Id><Key>FObjectTypeId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>FObjectTypeId</PropertyName></BaseDataField>
<BaseDataField><Id>FSyncCycle</Id><Key>FSyncCycle</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSYNCCYCLE</FieldName><PropertyName>FSyncCycle</PropertyName></BaseDataField>
<DateTimeField><Id>FTIME</Id><Key>FTIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIME</FieldName><PropertyName>FTIME</PropertyName></DateTimeField>
<TextField><Id>FBillStatus</Id><Key>FBillStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLSTATUS</FieldName><PropertyName>FBillStatus</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_TaxAdministration</Id><Key>BAS_TaxAdministration</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_TaxAdministration', 2052, '涉税数据同步方案') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BAS_EXCUTECYCLE4TAX (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_EXCUTECYCLE4TAX ADD COLUMN IF NOT EXISTS FUNIT varchar(10);
ALTER TABLE T_BAS_EXCUTECYCLE4TAX ADD COLUMN IF NOT EXISTS FEXECUTETIME timestamp;
ALTER TABLE T_BAS_EXCUTECYCLE4TAX ADD COLUMN IF NOT EXISTS FENDTIME timestamp;
ALTER TABLE T_BAS_EXCUTECYCLE4TAX ADD COLUMN IF NOT EXISTS FREPEATINTERVALDAY int NOT NULL DEFAULT 1;
ALTER TABLE T_BAS_EXCUTECYCLE4TAX ADD COLUMN IF NOT EXISTS FREPEATINTERVALWEEK int NOT NULL DEFAULT 1;
ALTER TABLE T_BAS_EXCUTECYCLE4TAX ADD COLUMN IF NOT EXISTS FREPEATINTERVALMONTH int NOT NULL DEFAULT 1;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_ExcuteCycle4Tax', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_ExcuteCycle4Tax</Id><Name>涉税数据同步周期</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BAS_ExcuteCycle4Tax</Id><Key>BAS_ExcuteCycle4Tax</Key><Name>涉税数据同步周期</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_EXCUTECYCLE4TAX</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FUnit</Id><Key>FUnit</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUNIT</FieldName><PropertyName>UNIT</PropertyName></TextField>
<DateTimeField><Id>FExecuteTime</Id><Key>FExecuteTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTETIME</FieldName><PropertyName>EXECUTETIME</PropertyName></DateTimeField>
<DateTimeField><Id>FEndTime</Id><Key>FEndTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENDTIME</FieldName><PropertyName>ENDTIME</PropertyName></DateTimeField>
<IntegerField><Id>FRepeatIntervalDay</Id><Key>FRepeatIntervalDay</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREPEATINTERVALDAY</FieldName><PropertyName>REPEATINTERVALDAY</PropertyName></IntegerField>
<IntegerField><Id>FRepeatIntervalWeek</Id><Key>FRepeatIntervalWeek</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREPEATINTERVALWEEK</FieldName><PropertyName>REPEATINTERVALWEEK</PropertyName></IntegerField>
<IntegerField><Id>FRepeatIntervalMonth</Id><Key>FRepeatIntervalMonth</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREPEATINTERVALMONTH</FieldName><PropertyName>REPEATINTERVALMONTH</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_ExcuteCycle4Tax</Id><Key>BAS_ExcuteCycle4Tax</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_ExcuteCycle4Tax', 2052, '涉税数据同步周期') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BAS_SYNINVOICEEXECUTION (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FBILLNO varchar(80);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FNAME varchar(255);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FTAXTYPE varchar(20);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FOBJECTTYPEID varchar(100);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FCREATORID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FEXCUTEMETHOR char(1);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FEXCUTETIME timestamp;
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FEXCUTESTATUS char(1);
ALTER TABLE T_BAS_SYNINVOICEEXECUTION ADD COLUMN IF NOT EXISTS FEXCUTEREMARKS varchar(2000);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_SynInvoiceExecution', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_SynInvoiceExecution</Id><Name>涉税数据同步执行情况</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BAS_SynInvoiceExecution</Id><Key>BAS_SynInvoiceExecution</Key><Name>涉税数据同步执行情况</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYNINVOICEEXECUTION</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>FBillNo</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></TextField>
<TextField><Id>FTaxType</Id><Key>FTaxType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTAXTYPE</FieldName><PropertyName>FTaxType</PropertyName></TextField>
<BaseDataField><Id>FObjectTypeId</Id><Key>FObjectTypeId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>FObjectTypeId</PropertyName></BaseDataField>
<BaseDataField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCreatorId</PropertyName></BaseDataField>
<TextField><Id>FExcuteMethor</Id><Key>FExcuteMethor</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCUTEMETHOR</FieldName><PropertyName>FExcuteMethor</PropertyName></TextField>
<DateTimeField><Id>FExcuteTime</Id><Key>FExcuteTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCUTETIME</FieldName><PropertyName>FExcuteTime</PropertyName></DateTimeField>
<TextField><Id>FExcuteStatus</Id><Key>FExcuteStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCUTESTATUS</FieldName><PropertyName>FExcuteStatus</PropertyName></TextField>
<TextField><Id>FExcuteRemarks</Id><Key>FExcuteRemarks</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCUTEREMARKS</FieldName><PropertyName>FExcuteRemarks</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_SynInvoiceExecution</Id><Key>BAS_SynInvoiceExecution</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_SynInvoiceExecution', 2052, '涉税数据同步执行情况') ON CONFLICT DO NOTHING;
