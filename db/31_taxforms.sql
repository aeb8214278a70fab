-- The tax administration plans that the invoice-cloud sync schedule runs (TaxSyncService), their execution cycles, the
-- taxpayers and the execution log it saves, stored as the metadata service stores a form; their table names are chosen, the code names none.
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
-- A plan's organisations, each with its taxpayer (BAS_TaxNumber: the invoice cloud's client id, secret and file key for it).
CREATE TABLE IF NOT EXISTS T_BAS_TAXADMINORGENTRY (FENTRYID bigint PRIMARY KEY, FID bigint NOT NULL DEFAULT 0, FORGID int NOT NULL DEFAULT 0, FTAXPAYERID bigint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS T_BAS_TAXNUMBER (FID bigint PRIMARY KEY, FNUMBER varchar(100), FNAME varchar(255), FTAXNUMBER varchar(100), FORGKEY bigint NOT NULL DEFAULT 0,
 FCLIENTID varchar(255), FSECRETTEXT varchar(255), FENCRYPTKEY varchar(255));
INSERT INTO T_META_LOOKUPCLASS (FFORMID, FID, FTABLENAME, FPKFIELDNAME, FPKFIELDTYPE, FNUMBERFIELDNAME, FNAMEFIELDNAME) VALUES
 ('BAS_TaxNumber', 'BAS_TaxNumber', 'T_BAS_TAXNUMBER', 'FID', 2, 'FNUMBER', 'FNAME')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_TaxNumber', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_TaxNumber</Id><Name>发票云税号</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_TaxNumber</Id><Key>BAS_TaxNumber</Key><Name>发票云税号</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_TAXNUMBER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></TextField>
<TextField><Id>FTaxNumber</Id><Key>FTaxNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTAXNUMBER</FieldName><PropertyName>FTaxNumber</PropertyName></TextField>
<IntegerField><Id>FOrgKey</Id><Key>FOrgKey</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FORGKEY</FieldName><PropertyName>FOrgKey</PropertyName></IntegerField>
<TextField><Id>FClientId</Id><Key>FClientId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCLIENTID</FieldName><PropertyName>FClientId</PropertyName></TextField>
<TextField><Id>FSecretText</Id><Key>FSecretText</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSECRETTEXT</FieldName><PropertyName>FSecretText</PropertyName></TextField>
<TextField><Id>FEncryptKey</Id><Key>FEncryptKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENCRYPTKEY</FieldName><PropertyName>FEncryptKey</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_TaxNumber</Id><Key>BAS_TaxNumber</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_TaxNumber', 2052, '发票云税号') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_TaxAdministration', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_TaxAdministration</Id><Name>涉税数据同步方案</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_TaxAdministration</Id><Key>BAS_TaxAdministration</Key><Name>涉税数据同步方案</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_TAXADMINISTRATION</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FBillNo</Id><Key>FBillNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></TextField>
<TextField><Id>FTaxType</Id><Key>FTaxType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTAXTYPE</FieldName><PropertyName>FTaxType</PropertyName></TextField>
<BaseDataField><Id>FObjectTypeId</Id><Key>FObjectTypeId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>FObjectTypeId</PropertyName></BaseDataField>
<BaseDataField><Id>FSyncCycle</Id><Key>FSyncCycle</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSYNCCYCLE</FieldName><PropertyName>FSyncCycle</PropertyName></BaseDataField>
<DateTimeField><Id>FTIME</Id><Key>FTIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIME</FieldName><PropertyName>FTIME</PropertyName></DateTimeField>
<TextField><Id>FBillStatus</Id><Key>FBillStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLSTATUS</FieldName><PropertyName>FBillStatus</PropertyName></TextField>
<EntryEntity><Id>TaxOrgEntry</Id><Key>TaxOrgEntry</Key><ElementType>35</ElementType><TableName>T_BAS_TAXADMINORGENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<BaseDataField><Id>FOrgId</Id><Key>FOrgId</Key><ElementType>13</ElementType><EntityKey>TaxOrgEntry</EntityKey><FieldName>FORGID</FieldName><PropertyName>FOrgId</PropertyName><LookUpObjectID>ORG_Organizations</LookUpObjectID></BaseDataField>
<BaseDataField><Id>FTaxpayerID</Id><Key>FTaxpayerID</Key><ElementType>13</ElementType><EntityKey>TaxOrgEntry</EntityKey><FieldName>FTAXPAYERID</FieldName><PropertyName>FTaxpayerID</PropertyName><LookUpObjectID>BAS_TaxNumber</LookUpObjectID><RefPropertyKeys><RefPropertyElement><Id>FTaxNumber</Id><Key>FTaxNumber</Key></RefPropertyElement><RefPropertyElement><Id>FOrgKey</Id><Key>FOrgKey</Key></RefPropertyElement></RefPropertyKeys></BaseDataField>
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
'<FormMetadata><Id>BAS_ExcuteCycle4Tax</Id><Name>涉税数据同步周期</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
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
-- What each organisation's file came to.
CREATE TABLE IF NOT EXISTS T_BAS_SYNINVOICEEXECENTRY (FENTRYID bigint PRIMARY KEY, FID bigint NOT NULL DEFAULT 0, FORGID int NOT NULL DEFAULT 0, FTAXPAYERID bigint NOT NULL DEFAULT 0,
 FSTATUS char(1), FMESSAGE varchar(2000));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_SynInvoiceExecution', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_SynInvoiceExecution</Id><Name>涉税数据同步执行情况</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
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
<EntryEntity><Id>TaxOrgEntry</Id><Key>TaxOrgEntry</Key><ElementType>35</ElementType><TableName>T_BAS_SYNINVOICEEXECENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<IntegerField><Id>FOrgId</Id><Key>FOrgId</Key><ElementType>2</ElementType><EntityKey>TaxOrgEntry</EntityKey><FieldName>FORGID</FieldName><PropertyName>FOrgId_Id</PropertyName></IntegerField>
<IntegerField><Id>FTaxpayerID</Id><Key>FTaxpayerID</Key><ElementType>2</ElementType><EntityKey>TaxOrgEntry</EntityKey><FieldName>FTAXPAYERID</FieldName><PropertyName>FTaxpayerID_Id</PropertyName></IntegerField>
<TextField><Id>FStatus</Id><Key>FStatus</Key><ElementType>1</ElementType><EntityKey>TaxOrgEntry</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>Status</PropertyName></TextField>
<TextField><Id>FMessage</Id><Key>FMessage</Key><ElementType>1</ElementType><EntityKey>TaxOrgEntry</EntityKey><FieldName>FMESSAGE</FieldName><PropertyName>FMessage</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_SynInvoiceExecution</Id><Key>BAS_SynInvoiceExecution</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_SynInvoiceExecution', 2052, '涉税数据同步执行情况') ON CONFLICT DO NOTHING;
-- The tax rules that the applicable tax rate is found by (TaxService), with the tax groups a rule offers, and the tax rates and
-- tax groups a rule's default names (BD_TaxRate by FID, BD_TAXMIX by FTAXMIXID); their table names are chosen, the code names none.
-- A rule's condition entry is left out: its determinant base data is named by no code here, and a rule without it applies to any bill.
CREATE TABLE IF NOT EXISTS T_BD_TAXRULE (FID bigint PRIMARY KEY);
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FUSEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FSTARTDATE timestamp;
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FENDDATE timestamp;
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FDEFAULTISTAXMIX varchar(100);
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FDEFAULTTAXMIXID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_TAXRULE ADD COLUMN IF NOT EXISTS FRESULTFROMTYPE varchar(10);
CREATE TABLE IF NOT EXISTS T_BD_TAXRULETAXMIX (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_BD_TAXRULETAXMIX ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_TAXRULETAXMIX ADD COLUMN IF NOT EXISTS FSEQ int NOT NULL DEFAULT 0;
ALTER TABLE T_BD_TAXRULETAXMIX ADD COLUMN IF NOT EXISTS FTAXMIXID bigint NOT NULL DEFAULT 0;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_TAXRULE', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_TAXRULE</Id><Name>税务规则</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_TAXRULE</Id><Key>BD_TAXRULE</Key><Name>税务规则</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_TAXRULE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>BD_TAXRULETAXMIX</Id><Key>BD_TAXRULETAXMIX</Key><ElementType>35</ElementType><TableName>T_BD_TAXRULETAXMIX</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey></EntryEntity>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<IntegerField><Id>FUseOrgId</Id><Key>FUseOrgId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEORGID</FieldName><PropertyName>UseOrgId_Id</PropertyName></IntegerField>
<DateTimeField><Id>FStartDate</Id><Key>FStartDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTARTDATE</FieldName><PropertyName>StartDate</PropertyName></DateTimeField>
<DateTimeField><Id>FEndDate</Id><Key>FEndDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENDDATE</FieldName><PropertyName>EndDate</PropertyName></DateTimeField>
<TextField><Id>FDefaultIsTaxMix</Id><Key>FDefaultIsTaxMix</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTISTAXMIX</FieldName><PropertyName>DEFAULTISTAXMIX</PropertyName></TextField>
<IntegerField><Id>FDefaultTaxMixId</Id><Key>FDefaultTaxMixId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTTAXMIXID</FieldName><PropertyName>DEFAULTTAXMIXID_Id</PropertyName></IntegerField>
<TextField><Id>FResultFromType</Id><Key>FResultFromType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRESULTFROMTYPE</FieldName><PropertyName>RESULTFROMTYPE</PropertyName></TextField>
<IntegerField><Id>FTaxMixId</Id><Key>FTaxMixId</Key><ElementType>2</ElementType><EntityKey>BD_TAXRULETAXMIX</EntityKey><FieldName>FTAXMIXID</FieldName><PropertyName>TaxMixID_Id</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_TAXRULE</Id><Key>BD_TAXRULE</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_TAXRULE', 2052, '税务规则') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BD_TAXRATE (FID bigint PRIMARY KEY);
ALTER TABLE T_BD_TAXRATE ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BD_TAXRATE ADD COLUMN IF NOT EXISTS FNAME varchar(255);
ALTER TABLE T_BD_TAXRATE ADD COLUMN IF NOT EXISTS FTAXRATE decimal(19,6) NOT NULL DEFAULT 0;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_TaxRate', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_TaxRate</Id><Name>税率</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_TaxRate</Id><Key>BD_TaxRate</Key><Name>税率</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_TAXRATE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></TextField>
<DecimalField><Id>FTaxRate</Id><Key>FTaxRate</Key><ElementType>3</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTAXRATE</FieldName><PropertyName>TaxRate</PropertyName></DecimalField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_TaxRate</Id><Key>BD_TaxRate</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_TaxRate', 2052, '税率') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BD_TAXMIX (FTAXMIXID bigint PRIMARY KEY);
ALTER TABLE T_BD_TAXMIX ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_BD_TAXMIX ADD COLUMN IF NOT EXISTS FNAME varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_TAXMIX', 400, 'BD', '1', '1',
'<FormMetadata><Id>BD_TAXMIX</Id><Name>税组合</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_TAXMIX</Id><Key>BD_TAXMIX</Key><Name>税组合</Name><ElementType>400</ElementType><PkFieldName>FTAXMIXID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_TAXMIX</TableName><EntryPkFieldName>FTAXMIXID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_TAXMIX</Id><Key>BD_TAXMIX</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_TAXMIX', 2052, '税组合') ON CONFLICT DO NOTHING;
