-- Parameter forms that the code reads beside those of 21_forms.sql.
-- The intelligence-data parameters: the intelligence service's and the visual-identity host's addresses and the cloud they were
-- found on (IntelligenceDataService, VisualIdentityService).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_IntelligenceDataSystemParam', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_IntelligenceDataSystemParam</Id><Name>智能数据参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_IntelligenceDataSystemParam</Id><Key>BAS_IntelligenceDataSystemParam</Key><Name>智能数据参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FIntelligenceUrl</Id><Key>FIntelligenceUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIntelligenceUrl</PropertyName></TextField>
<TextField><Id>FIntelligenceCloud</Id><Key>FIntelligenceCloud</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIntelligenceCloud</PropertyName></TextField>
<TextField><Id>FVisualIdentityUrl</Id><Key>FVisualIdentityUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FVisualIdentityUrl</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_IntelligenceDataSystemParam</Id><Key>BAS_IntelligenceDataSystemParam</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_IntelligenceDataSystemParam', 2052, '智能数据参数') ON CONFLICT DO NOTHING;
-- The base-data types and their control strategy (BaseDataService.GetBaseDataPolicyType), on T_META_BASEDATATYPE, keyed by the form id; saving a
-- base-data form writes its record (BaseDataTypePIDService).
ALTER TABLE T_META_BASEDATATYPE ADD COLUMN IF NOT EXISTS FDATATYPE int NOT NULL DEFAULT 0;
ALTER TABLE T_META_BASEDATATYPE ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_META_BASEDATATYPE ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'C';
ALTER TABLE T_META_BASEDATATYPE ADD COLUMN IF NOT EXISTS FLOCKED int NOT NULL DEFAULT 0;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('META_BaseDataType', 200, 'BOS', '1', '1',
'<FormMetadata><Id>META_BaseDataType</Id><Name>基础资料类型</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>META_BaseDataType</Id><Key>META_BaseDataType</Key><Name>基础资料类型</Name><ElementType>200</ElementType><PkFieldName>FBASEDATATYPEID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_BASEDATATYPE</TableName><EntryPkFieldName>FBASEDATATYPEID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FStrategyType</Id><Key>FStrategyType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTRATEGYTYPE</FieldName><PropertyName>StrategyType</PropertyName></TextField>
<IntegerField><Id>FDataType</Id><Key>FDataType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATATYPE</FieldName><PropertyName>DataType</PropertyName></IntegerField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<TextField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></TextField>
<IntegerField><Id>FLocked</Id><Key>FLocked</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLOCKED</FieldName><PropertyName>Locked</PropertyName></IntegerField>
<IntegerField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>CreatorId_Id</PropertyName></IntegerField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>CreateDate</PropertyName></DateTimeField>
<TextField><Id>FSubSystemId</Id><Key>FSubSystemId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUBSYSTEMID</FieldName><PropertyName>SubSystemId</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>META_BaseDataType</Id><Key>META_BaseDataType</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('META_BaseDataType', 2052, '基础资料类型') ON CONFLICT DO NOTHING;
-- The global parameters of bills, one row a form (ISystemParameterService.LoadBillGlobalParameterWithCache, GetBillParameter;
-- UserParameterService reads FSHOWFILTERGRID).
CREATE TABLE IF NOT EXISTS T_BAS_BILLGLOBALPARAMETER (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_BILLGLOBALPARAMETER ADD COLUMN IF NOT EXISTS FFORMID varchar(100);
ALTER TABLE T_BAS_BILLGLOBALPARAMETER ADD COLUMN IF NOT EXISTS FSHOWFILTERGRID char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BAS_BILLGLOBALPARAMETER ADD COLUMN IF NOT EXISTS FMAXPRINTS int NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_BILLGLOBALPARAMETER ADD COLUMN IF NOT EXISTS FBATDISTRIBUTETIMES int NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_BILLGLOBALPARAMETER ADD COLUMN IF NOT EXISTS FPRINTCONTROL char(1) NOT NULL DEFAULT '0';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BillGlobalParameter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BillGlobalParameter</Id><Name>单据全局参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BillGlobalParameter</Id><Key>BOS_BillGlobalParameter</Key><Name>单据全局参数</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_BILLGLOBALPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FFormId</Id><Key>FFormId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORMID</FieldName><PropertyName>FORMID</PropertyName></TextField>
<IntegerField><Id>FMaxPrints</Id><Key>FMaxPrints</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAXPRINTS</FieldName><PropertyName>MaxPrints</PropertyName></IntegerField>
<IntegerField><Id>FBatDistributeTimes</Id><Key>FBatDistributeTimes</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBATDISTRIBUTETIMES</FieldName><PropertyName>BatDistributeTimes</PropertyName></IntegerField>
<CheckBoxField><Id>FPrintControl</Id><Key>FPrintControl</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPRINTCONTROL</FieldName><PropertyName>PrintControl</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BillGlobalParameter</Id><Key>BOS_BillGlobalParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BillGlobalParameter', 2052, '单据全局参数') ON CONFLICT DO NOTHING;
-- The light-analysis settings: the analysis server's addresses, logging and data access (LightAnalysisService).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_LightAnalyzeTest', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_LightAnalyzeTest</Id><Name>轻分析参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_LightAnalyzeTest</Id><Key>BAS_LightAnalyzeTest</Key><Name>轻分析参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FUrl</Id><Key>FUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUrl</PropertyName></TextField>
<TextField><Id>FUrlHttps</Id><Key>FUrlHttps</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUrlHttps</PropertyName></TextField>
<TextField><Id>FMailK3CloudUrl</Id><Key>FMailK3CloudUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMailK3CloudUrl</PropertyName></TextField>
<TextField><Id>FDataK3CloudUrl</Id><Key>FDataK3CloudUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FDataK3CloudUrl</PropertyName></TextField>
<TextField><Id>FDataQingUrl</Id><Key>FDataQingUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FDataQingUrl</PropertyName></TextField>
<TextField><Id>FDataAccessModel</Id><Key>FDataAccessModel</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FDataAccessModel</PropertyName></TextField>
<CheckBoxField><Id>FWriteLog</Id><Key>FWriteLog</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FWriteLog</PropertyName></CheckBoxField>
<CheckBoxField><Id>FLoadJs</Id><Key>FLoadJs</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FLoadJs</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_LightAnalyzeTest</Id><Key>BAS_LightAnalyzeTest</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_LightAnalyzeTest', 2052, '轻分析参数') ON CONFLICT DO NOTHING;
