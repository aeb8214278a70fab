-- Forms that the services of src/ (M to Z) load by id, in their plainest working form: the entities, fields and tables the code
-- reads and writes, stored as the metadata service stores a form.
-- Organisation functions (IOrganizationService.GetOrgFuncsInfo reads their numbers and names).
CREATE TABLE IF NOT EXISTS T_ORG_ORGFUNC (FID bigint PRIMARY KEY, FNUMBER varchar(100), FNAME varchar(255));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_OrgFuncs', 400, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_OrgFuncs</Id><Name>组织职能</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_OrgFuncs</Id><Key>ORG_OrgFuncs</Key><Name>组织职能</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNUMBER</NumberFieldKey><NameFieldKey>FNAME</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_ORGFUNC</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNUMBER</Id><Key>FNUMBER</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FNAME</Id><Key>FNAME</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_OrgFuncs</Id><Key>ORG_OrgFuncs</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_OrgFuncs', 2052, '组织职能') ON CONFLICT DO NOTHING;

-- Organisation affiliations: one row an organisation and its parent within the affiliation (IOrganizationService.GetOrgsInAffiliation).
CREATE TABLE IF NOT EXISTS T_ORG_AFFILIATION (FAFFILIATIONID bigint PRIMARY KEY);
CREATE TABLE IF NOT EXISTS T_ORG_AFFILIATIONENTRY (FENTRYID bigint PRIMARY KEY, FAFFILIATIONID bigint NOT NULL DEFAULT 0,
    FORGID bigint NOT NULL DEFAULT 0, FPARENTORGID bigint NOT NULL DEFAULT 0);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_Affiliation', 400, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_Affiliation</Id><Name>组织隶属关系</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_Affiliation</Id><Key>ORG_Affiliation</Key><Name>组织隶属关系</Name><ElementType>400</ElementType><PkFieldName>FAFFILIATIONID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_AFFILIATION</TableName><EntryPkFieldName>FAFFILIATIONID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>AffiliationEntrys</Id><Key>AffiliationEntrys</Key><ElementType>35</ElementType><TableName>T_ORG_AFFILIATIONENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<OrgField><Id>FOrgId</Id><Key>FOrgId</Key><ElementType>14</ElementType><EntityKey>AffiliationEntrys</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FORGID</FieldName><PropertyName>OrgId</PropertyName></OrgField>
<OrgField><Id>FParentOrgId</Id><Key>FParentOrgId</Key><ElementType>14</ElementType><EntityKey>AffiliationEntrys</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FPARENTORGID</FieldName><PropertyName>ParentOrgId</PropertyName></OrgField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_Affiliation</Id><Key>ORG_Affiliation</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_Affiliation', 2052, '组织隶属关系') ON CONFLICT DO NOTHING;

-- Base-data control policies on the tables of 30_basedata.sql and 30_orgallocation.sql: a creating organisation's policy for a base-data
-- type, its target organisations and, for each, the properties it locks (IOrganizationService.GetBaseDataControlPolicy).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_BaseDataControlPolicy', 200, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_BaseDataControlPolicy</Id><Name>基础资料控制策略</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_BaseDataControlPolicy</Id><Key>ORG_BaseDataControlPolicy</Key><Name>基础资料控制策略</Name><ElementType>200</ElementType><PkFieldName>FPOLICYID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_BDCTRLPOLICY</TableName><EntryPkFieldName>FPOLICYID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>TargetOrgEntrys</Id><Key>TargetOrgEntrys</Key><ElementType>35</ElementType><TableName>T_ORG_BDCtrlTOrgEntry</TableName><EntryPkFieldName>FTARGETORGENTRYID</EntryPkFieldName><PkFieldType>System.String</PkFieldType></EntryEntity>
<SubEntryEntity><Id>PropertyEntrys</Id><Key>PropertyEntrys</Key><ElementType>60502</ElementType><TableName>T_ORG_BDCtrlPropEntry</TableName><EntryPkFieldName>FPROPENTRYID</EntryPkFieldName><PkFieldType>System.String</PkFieldType><ParentEntityKey>TargetOrgEntrys</ParentEntityKey></SubEntryEntity>
<TextField><Id>FBASEDATATYPEID</Id><Key>FBASEDATATYPEID</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FBASEDATATYPEID</FieldName><PropertyName>BaseDataTypeId</PropertyName></TextField>
<OrgField><Id>FCREATEORGID</Id><Key>FCREATEORGID</Key><ElementType>14</ElementType><EntityKey>FBillHead</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrg</PropertyName></OrgField>
<OrgField><Id>FTARGETORGID</Id><Key>FTARGETORGID</Key><ElementType>14</ElementType><EntityKey>TargetOrgEntrys</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FTARGETORGID</FieldName><PropertyName>TargetOrg</PropertyName></OrgField>
<TextField><Id>FKEY</Id><Key>FKEY</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>PropertyEntrys</EntityKey><FieldName>FKEY</FieldName><PropertyName>Key</PropertyName></TextField>
<IntegerField><Id>FCONTROLTYPEID</Id><Key>FCONTROLTYPEID</Key><ElementType>2</ElementType><EntityKey>PropertyEntrys</EntityKey><FieldName>FCONTROLTYPEID</FieldName><PropertyName>ControlTypeId</PropertyName></IntegerField>
<TextField><Id>FDEFAULTVALUE</Id><Key>FDEFAULTVALUE</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>PropertyEntrys</EntityKey><FieldName>FDEFAULTVALUE</FieldName><PropertyName>DefaultValue</PropertyName></TextField>
<CheckBoxField><Id>FLOCKED</Id><Key>FLOCKED</Key><ElementType>5</ElementType><EntityKey>PropertyEntrys</EntityKey><FieldName>FLOCKED</FieldName><PropertyName>Locked</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_BaseDataControlPolicy</Id><Key>ORG_BaseDataControlPolicy</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_BaseDataControlPolicy', 2052, '基础资料控制策略') ON CONFLICT DO NOTHING;

-- The log of the post-role integration (IStaffPostAboutService.SaveUpdateLog): who ran which operation when, and how it ended.
CREATE TABLE IF NOT EXISTS T_BAS_POSTROLEPLOG (FID bigint PRIMARY KEY, FUSERID bigint NOT NULL DEFAULT 0, FDATETIME timestamp,
    FOPERATENAME varchar(500), FREGUSERNAME varchar(500), FOPERATERESULT varchar(500), FDESCRIPTION varchar(1000));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_POSTROLEPLOG', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_POSTROLEPLOG</Id><Name>岗位角色集成日志</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_POSTROLEPLOG</Id><Key>BAS_POSTROLEPLOG</Key><Name>岗位角色集成日志</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_POSTROLEPLOG</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<UserField><Id>FUserId</Id><Key>FUserId</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName></UserField>
<DateTimeField><Id>FDatetime</Id><Key>FDatetime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATETIME</FieldName><PropertyName>FDatetime</PropertyName></DateTimeField>
<TextField><Id>FOperateName</Id><Key>FOperateName</Key><ElementType>1</ElementType><Editlen>500</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FOPERATENAME</FieldName><PropertyName>FOperateName</PropertyName></TextField>
<TextField><Id>FRegUserName</Id><Key>FRegUserName</Key><ElementType>1</ElementType><Editlen>500</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FREGUSERNAME</FieldName><PropertyName>FRegUserName</PropertyName></TextField>
<TextField><Id>FOperateResult</Id><Key>FOperateResult</Key><ElementType>1</ElementType><Editlen>500</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FOPERATERESULT</FieldName><PropertyName>FOperateResult</PropertyName></TextField>
<TextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>1</ElementType><Editlen>1000</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>FDescription</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_POSTROLEPLOG</Id><Key>BAS_POSTROLEPLOG</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_POSTROLEPLOG', 2052, '岗位角色集成日志') ON CONFLICT DO NOTHING;

-- A user's frequently used function, on T_BAS_FUNCTION of 30_mainconsole.sql and 30_oftenfunc.sql (IUserOftenFuncService.NewOftenFunc
-- makes one of a console function, taking its thumbnail too).
ALTER TABLE T_BAS_FUNCTION ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_META_CONSOLEDETAIL ADD COLUMN IF NOT EXISTS FTHUMB varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_OftenFuncSetting', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_OftenFuncSetting</Id><Name>常用功能</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_OftenFuncSetting</Id><Key>BOS_OftenFuncSetting</Key><Name>常用功能</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_FUNCTION</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FThumb</Id><Key>FThumb</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FTHUMB</FieldName><PropertyName>ThumbnailName</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>Seq</PropertyName></IntegerField>
<IntegerField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>CreatorId</PropertyName></IntegerField>
<TextField><Id>FSubFuncId</Id><Key>FSubFuncId</Key><ElementType>1</ElementType><Editlen>100</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FSUBFUNCID</FieldName><PropertyName>DetailFunc</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_OftenFuncSetting</Id><Key>BOS_OftenFuncSetting</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_OftenFuncSetting', 2052, '常用功能') ON CONFLICT DO NOTHING;

-- An alert scheme's detail display settings, on T_BAS_WARNDISPLAYMAIN and its entry of 30_warn.sql: the fields shown, their order,
-- totals and widths (IWarnService.GetWarnSolutionInfo hands the form on with the scheme).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnDetailShowSet', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnDetailShowSet</Id><Name>预警信息展示设置</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnDetailShowSet</Id><Key>BAS_WarnDetailShowSet</Key><Name>预警信息展示设置</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNDISPLAYMAIN</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><ElementType>35</ElementType><TableName>T_BAS_WARNDISPLAYENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSEQ</SeqFieldKey></EntryEntity>
<TextField><Id>FWarnId</Id><Key>FWarnId</Key><ElementType>1</ElementType><Editlen>36</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FWARNID</FieldName><PropertyName>WarnId</PropertyName></TextField>
<TextField><Id>FFieldKey</Id><Key>FFieldKey</Key><ElementType>1</ElementType><Editlen>255</Editlen><EntityKey>FEntity</EntityKey><FieldName>FFIELDKEY</FieldName><PropertyName>FieldKey</PropertyName></TextField>
<TextField><Id>FListViewTotalSet</Id><Key>FListViewTotalSet</Key><ElementType>1</ElementType><Editlen>20</Editlen><EntityKey>FEntity</EntityKey><FieldName>FLISTVIEWTOTALSET</FieldName><PropertyName>ListViewTotalSet</PropertyName></TextField>
<TextField><Id>FieldWidth</Id><Key>FieldWidth</Key><ElementType>1</ElementType><Editlen>20</Editlen><EntityKey>FEntity</EntityKey><FieldName>FIELDWIDTH</FieldName><PropertyName>FieldWidth</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnDetailShowSet</Id><Key>BAS_WarnDetailShowSet</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnDetailShowSet', 2052, '预警信息展示设置') ON CONFLICT DO NOTHING;

-- Login time-limit rules, applied to users through T_SEC_TIMELIMITRULEAPPLY of 30_timelimitrule.sql (IPasswordPolicyService.VerifyPassword
-- loads them by FRULEID): the organisation a rule holds for, its kind (0 every day, 1 a calendar range, 2 the days of the week given as
-- "1,2,3" with Sunday 0) and its start and end time.
CREATE TABLE IF NOT EXISTS T_SEC_TIMELIMITRULE (FRULEID bigint PRIMARY KEY, FORGID bigint NOT NULL DEFAULT 0, FLIMITTYPE int NOT NULL DEFAULT 0,
    FSTARTTIME timestamp, FENDTIME timestamp, FDAYOFWEEKS varchar(50));
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('SEC_TimeLimitRule', 400, 'BOS', '1', '1',
'<FormMetadata><Id>SEC_TimeLimitRule</Id><Name>登录时段策略</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>SEC_TimeLimitRule</Id><Key>SEC_TimeLimitRule</Key><Name>登录时段策略</Name><ElementType>400</ElementType><PkFieldName>FRULEID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_SEC_TIMELIMITRULE</TableName><EntryPkFieldName>FRULEID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FORGID</Id><Key>FORGID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FORGID</FieldName><PropertyName>OrgID</PropertyName></IntegerField>
<IntegerField><Id>FLIMITTYPE</Id><Key>FLIMITTYPE</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLIMITTYPE</FieldName><PropertyName>LimitType</PropertyName></IntegerField>
<DateTimeField><Id>FSTARTTIME</Id><Key>FSTARTTIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTARTTIME</FieldName><PropertyName>StartTime</PropertyName></DateTimeField>
<DateTimeField><Id>FENDTIME</Id><Key>FENDTIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENDTIME</FieldName><PropertyName>EndTime</PropertyName></DateTimeField>
<TextField><Id>FDAYOFWEEKS</Id><Key>FDAYOFWEEKS</Key><ElementType>1</ElementType><Editlen>50</Editlen><EntityKey>FBillHead</EntityKey><FieldName>FDAYOFWEEKS</FieldName><PropertyName>DayOfWeeks</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>SEC_TimeLimitRule</Id><Key>SEC_TimeLimitRule</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('SEC_TimeLimitRule', 2052, '登录时段策略') ON CONFLICT DO NOTHING;
