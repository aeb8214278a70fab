-- The SMS gateway's system parameters (BOS_SMSInterfaceConfig: address, account, vendor and the switch), read through
-- ISystemParameterService as BOS_XunTongConfig is (30_xuntongforms.sql); its values live in T_BAS_SYSPARAMETER (SMSService).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_SMSInterfaceConfig', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_SMSInterfaceConfig</Id><Name>短信接口配置</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_SMSInterfaceConfig</Id><Key>BOS_SMSInterfaceConfig</Key><Name>短信接口配置</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName></HeadEntity>
<TextField><Id>URL</Id><Key>URL</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>URL</PropertyName></TextField>
<TextField><Id>UserName</Id><Key>UserName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>UserName</PropertyName></TextField>
<TextField><Id>Password</Id><Key>Password</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>Password</PropertyName></TextField>
<TextField><Id>FVendorGroup</Id><Key>FVendorGroup</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FVendorGroup</PropertyName></TextField>
<CheckBoxField><Id>HasStarted</Id><Key>HasStarted</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>HasStarted</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_SMSInterfaceConfig</Id><Key>BOS_SMSInterfaceConfig</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_SMSInterfaceConfig', 2052, '短信接口配置') ON CONFLICT DO NOTHING;
-- The send log of WeChat Work messages, one row a send keyed by a new GUID (QYWeiXinService.WriteLogs, saved through IBusinessDataService).
CREATE TABLE IF NOT EXISTS T_MOB_WXMESSAGELOGS (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FTITLE varchar(255);
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FSOURCETYPE varchar(100);
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FSOURCEID varchar(100);
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FSTATUS varchar(20);
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FREMARK text;
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FAPPID varchar(100);
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FAGENTID int NOT NULL DEFAULT 0;
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FERRCODE int NOT NULL DEFAULT 0;
ALTER TABLE T_MOB_WXMESSAGELOGS ADD COLUMN IF NOT EXISTS FERRMSG varchar(2000);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('MOB_WXMessageLogs', 100, 'BOS', '1', '1',
'<FormMetadata><Id>MOB_WXMessageLogs</Id><Name>企业微信消息日志</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>MOB_WXMessageLogs</Id><Key>MOB_WXMessageLogs</Key><Name>企业微信消息日志</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MOB_WXMESSAGELOGS</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FTitle</Id><Key>FTitle</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTITLE</FieldName><PropertyName>FTitle</PropertyName></TextField>
<TextField><Id>FSourceType</Id><Key>FSourceType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSOURCETYPE</FieldName><PropertyName>FSourceType</PropertyName></TextField>
<TextField><Id>FSourceId</Id><Key>FSourceId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSOURCEID</FieldName><PropertyName>FSourceId</PropertyName></TextField>
<TextField><Id>FStatus</Id><Key>FStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>FStatus</PropertyName></TextField>
<LargeTextField><Id>FRemark</Id><Key>FRemark</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREMARK</FieldName><PropertyName>FRemark</PropertyName></LargeTextField>
<TextField><Id>FAppId</Id><Key>FAppId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAPPID</FieldName><PropertyName>FAppId</PropertyName></TextField>
<IntegerField><Id>FAgentId</Id><Key>FAgentId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAGENTID</FieldName><PropertyName>FAgentId</PropertyName></IntegerField>
<IntegerField><Id>FErrcode</Id><Key>FErrcode</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FERRCODE</FieldName><PropertyName>FErrcode</PropertyName></IntegerField>
<TextField><Id>FErrMsg</Id><Key>FErrMsg</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FERRMSG</FieldName><PropertyName>FErrMsg</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>MOB_WXMessageLogs</Id><Key>MOB_WXMessageLogs</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('MOB_WXMessageLogs', 2052, '企业微信消息日志') ON CONFLICT DO NOTHING;
-- The record of an indicator's calculation run (TargetExcutionSaveService) and the values the run calculates, on T_BAS_TARGETVALUE of
-- 30_target.sql (TargetValueSaveService); both are saved through ISaveService. The indicator is written by its id (FTargetId_Id).
CREATE TABLE IF NOT EXISTS T_BAS_TARGETEXECUTERESULT (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FTARGETID varchar(36);
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FTARGETNUMBER varchar(100);
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FDATASOURCEID varchar(100);
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FTARGETTYPE int NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FUSEOBJECT varchar(100);
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FEXECUTESTARTTIME timestamp;
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FEXECUTEENDTIME timestamp;
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FTIMECONSUMING varchar(50);
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FTARGETCALMETHOR int NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FEXECUTETYPE int NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FEXECUTESTATUS int NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_TARGETEXECUTERESULT ADD COLUMN IF NOT EXISTS FEXECUTEINFO text;
CREATE TABLE IF NOT EXISTS T_BAS_TARGETEXECUTERESULT_L (FPKID bigint PRIMARY KEY);
ALTER TABLE T_BAS_TARGETEXECUTERESULT_L ADD COLUMN IF NOT EXISTS FID varchar(36);
ALTER TABLE T_BAS_TARGETEXECUTERESULT_L ADD COLUMN IF NOT EXISTS FLOCALEID int;
ALTER TABLE T_BAS_TARGETEXECUTERESULT_L ADD COLUMN IF NOT EXISTS FTARGETNAME varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_TargetExecuteResult', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_TargetExecuteResult</Id><Name>指标计算执行结果</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_TargetExecuteResult</Id><Key>BAS_TargetExecuteResult</Key><Name>指标计算执行结果</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_TARGETEXECUTERESULT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FTargetId</Id><Key>FTargetId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETID</FieldName><PropertyName>FTargetId_Id</PropertyName></TextField>
<TextField><Id>FTargetNumber</Id><Key>FTargetNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETNUMBER</FieldName><PropertyName>FTargetNumber</PropertyName></TextField>
<MultiLangTextField><Id>FTargetName</Id><Key>FTargetName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETNAME</FieldName><PropertyName>FTargetName</PropertyName></MultiLangTextField>
<TextField><Id>FDataSourceId</Id><Key>FDataSourceId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATASOURCEID</FieldName><PropertyName>FDataSourceId</PropertyName></TextField>
<IntegerField><Id>FTargetType</Id><Key>FTargetType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETTYPE</FieldName><PropertyName>FTargetType</PropertyName></IntegerField>
<TextField><Id>FUseObject</Id><Key>FUseObject</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEOBJECT</FieldName><PropertyName>FUseObject</PropertyName></TextField>
<DateTimeField><Id>FExecuteStartTime</Id><Key>FExecuteStartTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTESTARTTIME</FieldName><PropertyName>FExecuteStartTime</PropertyName></DateTimeField>
<DateTimeField><Id>FExecuteEndTime</Id><Key>FExecuteEndTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTEENDTIME</FieldName><PropertyName>FExecuteEndTime</PropertyName></DateTimeField>
<TextField><Id>FTimeConsuming</Id><Key>FTimeConsuming</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIMECONSUMING</FieldName><PropertyName>FTimeConsuming</PropertyName></TextField>
<IntegerField><Id>FTargetCalMethor</Id><Key>FTargetCalMethor</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETCALMETHOR</FieldName><PropertyName>FTargetCalMethor</PropertyName></IntegerField>
<IntegerField><Id>FExecuteType</Id><Key>FExecuteType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTETYPE</FieldName><PropertyName>FExecuteType</PropertyName></IntegerField>
<IntegerField><Id>FExecuteStatus</Id><Key>FExecuteStatus</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTESTATUS</FieldName><PropertyName>FExecuteStatus</PropertyName></IntegerField>
<LargeTextField><Id>FExecuteInfo</Id><Key>FExecuteInfo</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTEINFO</FieldName><PropertyName>FExecuteInfo</PropertyName></LargeTextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_TargetExecuteResult</Id><Key>BAS_TargetExecuteResult</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_TargetExecuteResult', 2052, '指标计算执行结果') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_TargetValue', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_TargetValue</Id><Name>指标值</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_TargetValue</Id><Key>BAS_TargetValue</Key><Name>指标值</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_TARGETVALUE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FTargetId</Id><Key>FTargetId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETID</FieldName><PropertyName>FTargetId_Id</PropertyName></TextField>
<TextField><Id>FTargetDimen</Id><Key>FTargetDimen</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETDIMEN</FieldName><PropertyName>FTargetDimen</PropertyName></TextField>
<TextField><Id>FBelongObject</Id><Key>FBelongObject</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBELONGOBJECT</FieldName><PropertyName>FBelongObject</PropertyName></TextField>
<TextField><Id>FTargetDimenValue</Id><Key>FTargetDimenValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETDIMENVALUE</FieldName><PropertyName>FTargetDimenValue</PropertyName></TextField>
<TextField><Id>FTargetValueType</Id><Key>FTargetValueType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTARGETVALUETYPE</FieldName><PropertyName>FTargetValueType</PropertyName></TextField>
<TextField><Id>FValue</Id><Key>FValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FVALUE</FieldName><PropertyName>FValue</PropertyName></TextField>
<DateTimeField><Id>FCreateTime</Id><Key>FCreateTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATETIME</FieldName><PropertyName>FCreateTime</PropertyName></DateTimeField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_TargetValue</Id><Key>BAS_TargetValue</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_TargetValue', 2052, '指标值') ON CONFLICT DO NOTHING;
