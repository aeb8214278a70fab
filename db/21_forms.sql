-- The forms the code names by id, in their plainest working form: the entities, fields and operations the code reads, stored as the XML the
-- metadata service writes (kernel XML in T_META_OBJECTTYPE, names in T_META_OBJECTTYPE_L), with the tables their data lives in.

-- The kinds of form business services (operations' services are matched against them).
CREATE TABLE IF NOT EXISTS T_MDL_FORMBUSINESSTYPE (FID bigint PRIMARY KEY, FCLASSNAME varchar(255), FPUSHCLASSNAME varchar(255), FDEFAULTRAISETYPE int NOT NULL DEFAULT 0);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_FormBusinessServiceType', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_FormBusinessServiceType</Id><Name>表单服务类型</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_FormBusinessServiceType</Id><Key>BOS_FormBusinessServiceType</Key><Name>表单服务类型</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MDL_FORMBUSINESSTYPE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FClassName</Id><Key>FClassName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCLASSNAME</FieldName><PropertyName>ClassName</PropertyName></TextField>
<TextField><Id>FPushClassName</Id><Key>FPushClassName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPUSHCLASSNAME</FieldName><PropertyName>PushClassName</PropertyName></TextField>
<IntegerField><Id>FDefaultRaiseType</Id><Key>FDefaultRaiseType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTRAISETYPE</FieldName><PropertyName>DefaultRaiseType</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_FormBusinessServiceType</Id><Key>BOS_FormBusinessServiceType</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_FormBusinessServiceType', 2052, '表单服务类型') ON CONFLICT DO NOTHING;

-- The function library: the element types a model offers in its function group (FunctionService reads model 1200, group 24).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_FormulaDefinition', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BD_FormulaDefinition</Id><Name>公式定义</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_FormulaDefinition</Id><Key>BD_FormulaDefinition</Key><Name>公式定义</Name><ElementType>200</ElementType><PkFieldName>FENTRYID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MDL_DOMAINMODELELEMENTMAP</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FModelTypeId</Id><Key>FModelTypeId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FID</FieldName><PropertyName>MODELTYPEID</PropertyName></IntegerField>
<IntegerField><Id>FElementGroupId</Id><Key>FElementGroupId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FELEMENTGROUPID</FieldName><PropertyName>ELEMENTGROUPID</PropertyName></IntegerField>
<IntegerField><Id>FElementTypeId</Id><Key>FElementTypeId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FELEMENTTYPEID</FieldName><PropertyName>ELEMENTTYPEID</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_FormulaDefinition</Id><Key>BD_FormulaDefinition</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_FormulaDefinition', 2052, '公式定义') ON CONFLICT DO NOTHING;

-- Function interfaces forms may implement, with the plug-in that checks them (FormMetaServicePlugIn).
CREATE TABLE IF NOT EXISTS T_META_FUNCINTERFACE (FID bigint PRIMARY KEY, FNUMBER varchar(100), FMETACHECKCLASS varchar(255));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_FuncInterface', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_FuncInterface</Id><Name>功能接口</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_FuncInterface</Id><Key>BOS_FuncInterface</Key><Name>功能接口</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_FUNCINTERFACE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FMetaCheckClass</Id><Key>FMetaCheckClass</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMETACHECKCLASS</FieldName><PropertyName>MetaCheckClass</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_FuncInterface</Id><Key>BOS_FuncInterface</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_FuncInterface', 2052, '功能接口') ON CONFLICT DO NOTHING;


-- System parameter forms: their values are stored as XML in T_BAS_SYSPARAMETER (SystemParameterService), the table their head entity names (its keys come from that table's sequence).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('SEC_PasswordPolicy', 200, 'BOS', '1', '1',
'<FormMetadata><Id>SEC_PasswordPolicy</Id><Name>密码策略</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>SEC_PasswordPolicy</Id><Key>SEC_PasswordPolicy</Key><Name>密码策略</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>MinLength</Id><Key>MinLength</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMINLENGTH</FieldName><PropertyName>MinLength</PropertyName></IntegerField>
<TextField><Id>CharTypes</Id><Key>CharTypes</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCHARTYPES</FieldName><PropertyName>CharTypes</PropertyName></TextField>
<TextField><Id>DefaultPWD</Id><Key>DefaultPWD</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEFAULTPWD</FieldName><PropertyName>DefaultPWD</PropertyName></TextField>
<CheckBoxField><Id>EnableValid</Id><Key>EnableValid</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEVALID</FieldName><PropertyName>EnableValid</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableAlert</Id><Key>EnableAlert</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEALERT</FieldName><PropertyName>EnableAlert</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableModify</Id><Key>EnableModify</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEMODIFY</FieldName><PropertyName>EnableModify</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableModifyAlert</Id><Key>EnableModifyAlert</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEMODIFYALERT</FieldName><PropertyName>EnableModifyAlert</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableNotRepeat</Id><Key>EnableNotRepeat</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLENOTREPEAT</FieldName><PropertyName>EnableNotRepeat</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableErrorLock</Id><Key>EnableErrorLock</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEERRORLOCK</FieldName><PropertyName>EnableErrorLock</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableAutoUnlock</Id><Key>EnableAutoUnlock</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLEAUTOUNLOCK</FieldName><PropertyName>EnableAutoUnlock</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableSysPWD</Id><Key>EnableSysPWD</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLESYSPWD</FieldName><PropertyName>EnableSysPWD</PropertyName></CheckBoxField>
<CheckBoxField><Id>DisableSysPWD</Id><Key>DisableSysPWD</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDISABLESYSPWD</FieldName><PropertyName>DisableSysPWD</PropertyName></CheckBoxField>
<CheckBoxField><Id>IsMandatory</Id><Key>IsMandatory</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISMANDATORY</FieldName><PropertyName>IsMandatory</PropertyName></CheckBoxField>
<IntegerField><Id>ValidDays</Id><Key>ValidDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FVALIDDAYS</FieldName><PropertyName>ValidDays</PropertyName></IntegerField>
<IntegerField><Id>AlertDays</Id><Key>AlertDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FALERTDAYS</FieldName><PropertyName>AlertDays</PropertyName></IntegerField>
<IntegerField><Id>ModifyDays</Id><Key>ModifyDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYDAYS</FieldName><PropertyName>ModifyDays</PropertyName></IntegerField>
<IntegerField><Id>ModifyAlertDays</Id><Key>ModifyAlertDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYALERTDAYS</FieldName><PropertyName>ModifyAlertDays</PropertyName></IntegerField>
<IntegerField><Id>NotRepeatDays</Id><Key>NotRepeatDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTREPEATDAYS</FieldName><PropertyName>NotRepeatDays</PropertyName></IntegerField>
<IntegerField><Id>ErrorLockCount</Id><Key>ErrorLockCount</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FERRORLOCKCOUNT</FieldName><PropertyName>ErrorLockCount</PropertyName></IntegerField>
<IntegerField><Id>HowLongUnlock</Id><Key>HowLongUnlock</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FHOWLONGUNLOCK</FieldName><PropertyName>HowLongUnlock</PropertyName></IntegerField>
<IntegerField><Id>TimeUnit</Id><Key>TimeUnit</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIMEUNIT</FieldName><PropertyName>TimeUnit</PropertyName></IntegerField>
<IntegerField><Id>SysPWDCount</Id><Key>SysPWDCount</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSYSPWDCOUNT</FieldName><PropertyName>SysPWDCount</PropertyName></IntegerField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>SEC_PasswordPolicy</Id><Key>SEC_PasswordPolicy</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('SEC_PasswordPolicy', 2052, '密码策略') ON CONFLICT DO NOTHING;

INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_GlobalizationSettings', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BD_GlobalizationSettings</Id><Name>全球化设置</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_GlobalizationSettings</Id><Key>BD_GlobalizationSettings</Key><Name>全球化设置</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FSysTimeZone</Id><Key>FSysTimeZone</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSYSTIMEZONE</FieldName><PropertyName>SysTimeZone_Id</PropertyName></IntegerField>
<CheckBoxField><Id>FCheckBox</Id><Key>FCheckBox</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCHECKBOX</FieldName><PropertyName>FCheckBox</PropertyName></CheckBoxField>
<CheckBoxField><Id>EnableCHS2CHT</Id><Key>EnableCHS2CHT</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENABLECHS2CHT</FieldName><PropertyName>EnableCHS2CHT</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_GlobalizationSettings</Id><Key>BD_GlobalizationSettings</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_GlobalizationSettings', 2052, '全球化设置') ON CONFLICT DO NOTHING;

INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_PlatformConfig', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_PlatformConfig</Id><Name>平台参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_PlatformConfig</Id><Key>BOS_PlatformConfig</Key><Name>平台参数</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<CheckBoxField><Id>IsEnableSqlKeyCheck</Id><Key>IsEnableSqlKeyCheck</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISENABLESQLKEYCHECK</FieldName><PropertyName>IsEnableSqlKeyCheck</PropertyName></CheckBoxField>
<CheckBoxField><Id>IsEnableScriptKeyCheck</Id><Key>IsEnableScriptKeyCheck</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISENABLESCRIPTKEYCHECK</FieldName><PropertyName>IsEnableScriptKeyCheck</PropertyName></CheckBoxField>
<CheckBoxField><Id>FUseVirtualMail</Id><Key>FUseVirtualMail</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFUSEVIRTUALMAIL</FieldName><PropertyName>FUseVirtualMail</PropertyName></CheckBoxField>
<CheckBoxField><Id>SyncAllocateDelay</Id><Key>SyncAllocateDelay</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSYNCALLOCATEDELAY</FieldName><PropertyName>SyncAllocateDelay</PropertyName></CheckBoxField>
<CheckBoxField><Id>FSpecialCharQueryEnabled</Id><Key>FSpecialCharQueryEnabled</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFSPECIALCHARQUERYENABLED</FieldName><PropertyName>FSpecialCharQueryEnabled</PropertyName></CheckBoxField>
<IntegerField><Id>IsEnableBatchControlFlex</Id><Key>IsEnableBatchControlFlex</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISENABLEBATCHCONTROLFLEX</FieldName><PropertyName>IsEnableBatchControlFlex</PropertyName></IntegerField>
<TextField><Id>UploadWhiteList</Id><Key>UploadWhiteList</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUPLOADWHITELIST</FieldName><PropertyName>UploadWhiteList</PropertyName></TextField>
<TextField><Id>FVirtualAccountSet</Id><Key>FVirtualAccountSet</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FVIRTUALACCOUNTSET</FieldName><PropertyName>FVirtualAccountSet</PropertyName></TextField>
<TextField><Id>FComboAuxDimFormat</Id><Key>FComboAuxDimFormat</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCOMBOAUXDIMFORMAT</FieldName><PropertyName>FComboAuxDimFormat</PropertyName></TextField>
<TextField><Id>FComboStockDimFormat</Id><Key>FComboStockDimFormat</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCOMBOSTOCKDIMFORMAT</FieldName><PropertyName>FComboStockDimFormat</PropertyName></TextField>
<TextField><Id>FComboCheckDimFormat</Id><Key>FComboCheckDimFormat</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCOMBOCHECKDIMFORMAT</FieldName><PropertyName>FComboCheckDimFormat</PropertyName></TextField>
<DateTimeField><Id>AllocateDelayCleanTime</Id><Key>AllocateDelayCleanTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FALLOCATEDELAYCLEANTIME</FieldName><PropertyName>AllocateDelayCleanTime</PropertyName></DateTimeField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_PlatformConfig</Id><Key>BOS_PlatformConfig</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_PlatformConfig', 2052, '平台参数') ON CONFLICT DO NOTHING;


-- Users and organisations, on the tables their services read.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('SEC_User', 400, 'BOS', '1', '1',
'<FormMetadata><Id>SEC_User</Id><Name>用户</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>SEC_User</Id><Key>SEC_User</Key><Name>用户</Name><ElementType>400</ElementType><PkFieldName>FUSERID</PkFieldName><ParameterObjectId>Sec_UserOption</ParameterObjectId><NameFieldKey>FName</NameFieldKey><NumberFieldKey>FUserAccount</NumberFieldKey><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>Save</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>Save</OperationName></FormOperation><FormOperation><Id>Delete</Id><Key>Delete</Key><Name>Delete</Name><Operation>Delete</Operation><OperationId>3</OperationId><OperationName>Delete</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_SEC_USER</TableName><EntryPkFieldName>FUSERID</EntryPkFieldName></HeadEntity>
<TextField><Id>FUserAccount</Id><Key>FUserAccount</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FUSERACCOUNT</FieldName><PropertyName>UserAccount</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></TextField>
<TextField><Id>FEmail</Id><Key>FEmail</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FEMAIL</FieldName><PropertyName>Email</PropertyName></TextField>
<TextField><Id>FPhone</Id><Key>FPhone</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FPHONE</FieldName><PropertyName>Phone</PropertyName></TextField>
<TextField><Id>FPassword</Id><Key>FPassword</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FPASSWORD</FieldName><PropertyName>Password</PropertyName></TextField>
<TextField><Id>FSalt</Id><Key>FSalt</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FMEMO</FieldName><PropertyName>Salt</PropertyName></TextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><Editlen>1</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<TextField><Id>FUserType</Id><Key>FUserType</Key><ElementType>1</ElementType><Editlen>10</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FUSERTYPE</FieldName><PropertyName>UserType</PropertyName></TextField>
<TextField><Id>FKDPassportId</Id><Key>FKDPassportId</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FKDPASSPORTID</FieldName><PropertyName>KDPassportId</PropertyName></TextField>
<TextField><Id>FSignetPath</Id><Key>FSignetPath</Key><ElementType>1</ElementType><Editlen>510</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FSIGNETPATH</FieldName><PropertyName>FSignetPath</PropertyName></TextField>
<ImageField><Id>Fsignet</Id><Key>Fsignet</Key><EntityKey>FBillHead</EntityKey><FieldName>FSIGNET</FieldName><PropertyName>Fsignet</PropertyName></ImageField>
<CreateDateField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>17</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></CreateDateField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>SEC_User</Id><Key>SEC_User</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('SEC_User', 2052, '用户') ON CONFLICT DO NOTHING;

INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_Organizations', 400, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_Organizations</Id><Name>组织机构</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_Organizations</Id><Key>ORG_Organizations</Key><Name>组织机构</Name><ElementType>400</ElementType><PkFieldName>FORGID</PkFieldName><NameFieldKey>FName</NameFieldKey><NumberFieldKey>FNumber</NumberFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>Save</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>Save</OperationName></FormOperation><FormOperation><Id>Delete</Id><Key>Delete</Key><Name>Delete</Name><Operation>Delete</Operation><OperationId>3</OperationId><OperationName>Delete</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_ORGANIZATIONS</TableName><EntryPkFieldName>FORGID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<IntegerField><Id>FParentId</Id><Key>FParentId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTID</FieldName><PropertyName>ParentOrg_Id</PropertyName></IntegerField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<TextField><Id>FContact</Id><Key>FContact</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONTACT</FieldName><PropertyName>Contact</PropertyName></TextField>
<TextField><Id>FOrgFunctions</Id><Key>FOrgFunctions</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FORGFUNCTIONS</FieldName><PropertyName>OrgFunctions</PropertyName></TextField>
<TextField><Id>FAcctOrgType</Id><Key>FAcctOrgType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FACCTORGTYPE</FieldName><PropertyName>AcctOrgType</PropertyName></TextField>
<IntegerField><Id>FTimeZone</Id><Key>FTimeZone</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIMEZONE</FieldName><PropertyName>FTIMEZONE</PropertyName></IntegerField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_Organizations</Id><Key>ORG_Organizations</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_Organizations', 2052, '组织机构') ON CONFLICT DO NOTHING;


-- The business-object catalogue and the bill types, on the metadata's own tables.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_ObjectType', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_ObjectType</Id><Name>业务对象</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ObjectType</Id><Key>BOS_ObjectType</Key><Name>业务对象</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_OBJECTTYPE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FModelTypeId</Id><Key>FModelTypeId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODELTYPEID</FieldName><PropertyName>FModelTypeId</PropertyName></IntegerField>
<TextField><Id>FSubSystemId</Id><Key>FSubSystemId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUBSYSID</FieldName><PropertyName>FSubSysId</PropertyName></TextField>
<IntegerField><Id>FDevType</Id><Key>FDevType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDEVTYPE</FieldName><PropertyName>DevType</PropertyName></IntegerField>
<TextField><Id>FBaseObjectId</Id><Key>FBaseObjectId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBASEOBJECTID</FieldName><PropertyName>FBaseObjectId</PropertyName></TextField>
<TextField><Id>FInheritPath</Id><Key>FInheritPath</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FINHERITPATH</FieldName><PropertyName>FInheritPath</PropertyName></TextField>
<TextField><Id>FMainVersion</Id><Key>FMainVersion</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAINVERSION</FieldName><PropertyName>FMainVersion</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FPackageId</Id><Key>FPackageId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPACKAGEID</FieldName><PropertyName>PackageId</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ObjectType</Id><Key>BOS_ObjectType</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_ObjectType', 2052, '业务对象') ON CONFLICT DO NOTHING;

INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BillType', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BillType</Id><Name>单据类型</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BillType</Id><Key>BOS_BillType</Key><Name>单据类型</Name><ElementType>400</ElementType><PkFieldName>FBILLTYPEID</PkFieldName><PkFieldType>String</PkFieldType><NumberFieldKey>FNumber</NumberFieldKey><NameFieldKey>FName</NameFieldKey><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Name>Save</Name><Operation>Save</Operation><OperationId>8</OperationId><OperationName>Save</OperationName></FormOperation><FormOperation><Id>Delete</Id><Key>Delete</Key><Name>Delete</Name><Operation>Delete</Operation><OperationId>3</OperationId><OperationName>Delete</OperationName></FormOperation></FormOperations></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_BILLTYPE</TableName><EntryPkFieldName>FBILLTYPEID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FBillFormId</Id><Key>FBillFormId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLFORMID</FieldName><PropertyName>BillFormId</PropertyName></TextField>
<CheckBoxField><Id>FIsDefault</Id><Key>FIsDefault</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>IsDefault</PropertyName></CheckBoxField>
<CheckBoxField><Id>FPrintAfterAudit</Id><Key>FPrintAfterAudit</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPRINTAFTERAUDIT</FieldName><PropertyName>FPRINTAFTERAUDIT</PropertyName></CheckBoxField>
<CheckBoxField><Id>FControlPrintCount</Id><Key>FControlPrintCount</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONTROLPRINTCOUNT</FieldName><PropertyName>FCONTROLPRINTCOUNT</PropertyName></CheckBoxField>
<IntegerField><Id>FMaxPrintCount</Id><Key>FMaxPrintCount</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAXPRINTCOUNT</FieldName><PropertyName>FMAXPRINTCOUNT</PropertyName></IntegerField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BillType</Id><Key>BOS_BillType</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BillType', 2052, '单据类型') ON CONFLICT DO NOTHING;

-- The user form's extension plug-ins (read by MetadtaServicePlugInProxy): its app-group trimming and the phone field's encryption.
INSERT INTO T_META_FORMMETASERVICEPLUGIN (FOBJECTID, FCLASSNAME, FSEQ)
SELECT v.* FROM (VALUES ('SEC_User', 'Kingdee.BOS.App.Core.MetaServicePlugIn.UserMetaDataServicePlugIn,Kingdee.BOS.App.Core', 1),
 ('SEC_User', 'Kingdee.BOS.App.Core.FieldEncry.UserPhoneMetaDataPlugIn,Kingdee.BOS.App.Core', 2),
 ('SEC_User', 'Kingdee.BOS.App.Core.FieldEncry.UserXTPhoneMetaDataPlugin,Kingdee.BOS.App.Core', 3)) AS v(FOBJECTID, FCLASSNAME, FSEQ)
WHERE NOT EXISTS (SELECT 1 FROM T_META_FORMMETASERVICEPLUGIN p WHERE p.FOBJECTID = v.FOBJECTID AND p.FCLASSNAME = v.FCLASSNAME);
