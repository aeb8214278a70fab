-- Forms of automatic base-data allocation that OrganizationService names by id, in their plainest working form: the plan's
-- cycle (StartAutoAllocatePlan), the plan with its base-data sequence (Run), the allocation schemes a plan runs with their rows, and the log of a run.
-- The code names none of their tables; these names are chosen.
CREATE TABLE IF NOT EXISTS T_BAS_ALLOCATECPLANCYCLE (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_ALLOCATECPLANCYCLE ADD COLUMN IF NOT EXISTS FUNIT varchar(10);
ALTER TABLE T_BAS_ALLOCATECPLANCYCLE ADD COLUMN IF NOT EXISTS FBEGINTIME timestamp;
ALTER TABLE T_BAS_ALLOCATECPLANCYCLE ADD COLUMN IF NOT EXISTS FENDTIME timestamp;
ALTER TABLE T_BAS_ALLOCATECPLANCYCLE ADD COLUMN IF NOT EXISTS FEXECUTETIME timestamp;
CREATE TABLE IF NOT EXISTS T_BAS_ALLOCATECPLANCYCLEDAY (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_BAS_ALLOCATECPLANCYCLEDAY ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_ALLOCATECPLANCYCLEDAY ADD COLUMN IF NOT EXISTS FDAY int NOT NULL DEFAULT 0;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_ALLOCATECPLANCYCLE', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_ALLOCATECPLANCYCLE</Id><Name>分配计划周期</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_ALLOCATECPLANCYCLE</Id><Key>BAS_ALLOCATECPLANCYCLE</Key><Name>分配计划周期</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_ALLOCATECPLANCYCLE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FUnit</Id><Key>FUnit</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUNIT</FieldName><PropertyName>UNIT</PropertyName></TextField>
<DateTimeField><Id>FBeginTime</Id><Key>FBeginTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBEGINTIME</FieldName><PropertyName>BEGINTIME</PropertyName></DateTimeField>
<DateTimeField><Id>FEndTime</Id><Key>FEndTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENDTIME</FieldName><PropertyName>ENDTIME</PropertyName></DateTimeField>
<DateTimeField><Id>FExecuteTime</Id><Key>FExecuteTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTETIME</FieldName><PropertyName>EXECUTETIME</PropertyName></DateTimeField>
<EntryEntity><Id>WARNCYCLEDAY</Id><Key>WARNCYCLEDAY</Key><ElementType>35</ElementType><TableName>T_BAS_ALLOCATECPLANCYCLEDAY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<IntegerField><Id>FDay</Id><Key>FDay</Key><ElementType>2</ElementType><EntityKey>WARNCYCLEDAY</EntityKey><FieldName>FDAY</FieldName><PropertyName>Day</PropertyName></IntegerField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_ALLOCATECPLANCYCLE</Id><Key>BAS_ALLOCATECPLANCYCLE</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_ALLOCATECPLANCYCLE', 2052, '分配计划周期') ON CONFLICT DO NOTHING;
ALTER TABLE T_ORG_AUTOALLOCATEPLAN ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_ORG_AUTOALLOCATEPLAN ADD COLUMN IF NOT EXISTS FSTATUS char(1) NOT NULL DEFAULT 'A';
CREATE TABLE IF NOT EXISTS T_ORG_AUTOALLOCATEPLAN_L (FPKID bigint PRIMARY KEY);
ALTER TABLE T_ORG_AUTOALLOCATEPLAN_L ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_ORG_AUTOALLOCATEPLAN_L ADD COLUMN IF NOT EXISTS FLOCALEID int NOT NULL DEFAULT 2052;
ALTER TABLE T_ORG_AUTOALLOCATEPLAN_L ADD COLUMN IF NOT EXISTS FNAME varchar(255);
CREATE TABLE IF NOT EXISTS T_ORG_AUTOALLOCPLANENTRY (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_ORG_AUTOALLOCPLANENTRY ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_ORG_AUTOALLOCPLANENTRY ADD COLUMN IF NOT EXISTS FSEQBASEID varchar(100);
ALTER TABLE T_ORG_AUTOALLOCPLANENTRY ADD COLUMN IF NOT EXISTS FCHECKBASEINFO char(1) NOT NULL DEFAULT '0';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_AUTOALLOCATEPLAN', 400, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_AUTOALLOCATEPLAN</Id><Name>基础资料自动分配计划</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_AUTOALLOCATEPLAN</Id><Key>ORG_AUTOALLOCATEPLAN</Key><Name>基础资料自动分配计划</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_AUTOALLOCATEPLAN</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>FNumber</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FStatus</Id><Key>FStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>Status</PropertyName></TextField>
<IntegerField><Id>FAllocateCycle</Id><Key>FAllocateCycle</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FALLOCATECYCLE</FieldName><PropertyName>AllocateCycle_Id</PropertyName></IntegerField>
<EntryEntity><Id>BaseAllocateSeq</Id><Key>BaseAllocateSeq</Key><ElementType>35</ElementType><TableName>T_ORG_AUTOALLOCPLANENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<TextField><Id>FSeqBaseID</Id><Key>FSeqBaseID</Key><ElementType>1</ElementType><EntityKey>BaseAllocateSeq</EntityKey><FieldName>FSEQBASEID</FieldName><PropertyName>SeqBaseID_Id</PropertyName></TextField>
<CheckBoxField><Id>FCheckBaseInfo</Id><Key>FCheckBaseInfo</Key><ElementType>5</ElementType><EntityKey>BaseAllocateSeq</EntityKey><FieldName>FCHECKBASEINFO</FieldName><PropertyName>CheckBaseInfo</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_AUTOALLOCATEPLAN</Id><Key>ORG_AUTOALLOCATEPLAN</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_AUTOALLOCATEPLAN', 2052, '基础资料自动分配计划') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_ORG_AUTOALLOCINFO (FID bigint PRIMARY KEY);
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FOBJECTTYPEID varchar(100);
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FLNAME varchar(255);
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FCREATERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FISINCLUDEPLANE char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FSCHEMESTATUS char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_ORG_AUTOALLOCINFO ADD COLUMN IF NOT EXISTS FRUNSTATUS char(1) NOT NULL DEFAULT 'A';
-- A scheme's rows (AutoALLOCATINFO): the filter scheme choosing the data, the organisation it is taken from and the one it is allocated to.
CREATE TABLE IF NOT EXISTS T_ORG_AUTOALLOCINFOENTRY (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_ORG_AUTOALLOCINFOENTRY ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_ORG_AUTOALLOCINFOENTRY ADD COLUMN IF NOT EXISTS FAUTOFILTERID varchar(36);
ALTER TABLE T_ORG_AUTOALLOCINFOENTRY ADD COLUMN IF NOT EXISTS FCREATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_ORG_AUTOALLOCINFOENTRY ADD COLUMN IF NOT EXISTS FALLOCATEORGID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_ORG_AUTOALLOCINFOENTRY ADD COLUMN IF NOT EXISTS FAUTOSUBMIT char(1) NOT NULL DEFAULT '0';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_AutoAllocInfo', 400, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_AutoAllocInfo</Id><Name>基础资料自动分配方案</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_AutoAllocInfo</Id><Key>ORG_AutoAllocInfo</Key><Name>基础资料自动分配方案</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FNumber</NumberFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_AUTOALLOCINFO</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FObjectTypeID</Id><Key>FObjectTypeID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>ObjectTypeID_Id</PropertyName></TextField>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FLName</Id><Key>FLName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLNAME</FieldName><PropertyName>LName</PropertyName></TextField>
<IntegerField><Id>FCreaterId</Id><Key>FCreaterId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATERID</FieldName><PropertyName>CreaterId_Id</PropertyName></IntegerField>
<CheckBoxField><Id>FISINCLUDEPLANE</Id><Key>FISINCLUDEPLANE</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISINCLUDEPLANE</FieldName><PropertyName>ISINCLUDEPLANE</PropertyName></CheckBoxField>
<EntryEntity><Id>AutoALLOCATINFO</Id><Key>AutoALLOCATINFO</Key><ElementType>35</ElementType><TableName>T_ORG_AUTOALLOCINFOENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<TextField><Id>FAutoFilterID</Id><Key>FAutoFilterID</Key><ElementType>1</ElementType><EntityKey>AutoALLOCATINFO</EntityKey><FieldName>FAUTOFILTERID</FieldName><PropertyName>AutoFilterID</PropertyName></TextField>
<OrgField><Id>FCreateOrgID</Id><Key>FCreateOrgID</Key><ElementType>14</ElementType><EntityKey>AutoALLOCATINFO</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgID</PropertyName></OrgField>
<OrgField><Id>FAllocateOrgID</Id><Key>FAllocateOrgID</Key><ElementType>14</ElementType><EntityKey>AutoALLOCATINFO</EntityKey><LookUpObjectID>ORG_Organizations</LookUpObjectID><FieldName>FALLOCATEORGID</FieldName><PropertyName>AllocateOrgID</PropertyName></OrgField>
<CheckBoxField><Id>FAutoSubmit</Id><Key>FAutoSubmit</Key><ElementType>5</ElementType><EntityKey>AutoALLOCATINFO</EntityKey><FieldName>FAUTOSUBMIT</FieldName><PropertyName>FAutoSubmit</PropertyName></CheckBoxField>
<TextField><Id>FSchemeStatus</Id><Key>FSchemeStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEMESTATUS</FieldName><PropertyName>SchemeStatus</PropertyName></TextField>
<TextField><Id>FRunStatus</Id><Key>FRunStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRUNSTATUS</FieldName><PropertyName>RunStatus</PropertyName></TextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_AutoAllocInfo</Id><Key>ORG_AutoAllocInfo</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_AutoAllocInfo', 2052, '基础资料自动分配方案') ON CONFLICT DO NOTHING;
ALTER TABLE T_ORG_AUTOALLOCLOGINFO ADD COLUMN IF NOT EXISTS FSCHEMENUMBER varchar(100);
ALTER TABLE T_ORG_AUTOALLOCLOGINFO ADD COLUMN IF NOT EXISTS FSCHEMENAME varchar(255);
ALTER TABLE T_ORG_AUTOALLOCLOGINFO ADD COLUMN IF NOT EXISTS FPLANNUMBER varchar(100);
ALTER TABLE T_ORG_AUTOALLOCLOGINFO ADD COLUMN IF NOT EXISTS FPLANNAME varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('ORG_AutoAllocateLogInfo', 400, 'BOS', '1', '1',
'<FormMetadata><Id>ORG_AutoAllocateLogInfo</Id><Name>自动分配日志</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>ORG_AutoAllocateLogInfo</Id><Key>ORG_AutoAllocateLogInfo</Key><Name>自动分配日志</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_ORG_AUTOALLOCLOGINFO</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FObjectTypeID</Id><Key>FObjectTypeID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>ObjectTypeID_Id</PropertyName></TextField>
<TextField><Id>FSchemeNumber</Id><Key>FSchemeNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEMENUMBER</FieldName><PropertyName>SchemeNumber</PropertyName></TextField>
<TextField><Id>FSchemeName</Id><Key>FSchemeName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEMENAME</FieldName><PropertyName>SchemeName</PropertyName></TextField>
<TextField><Id>FPlanNumber</Id><Key>FPlanNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPLANNUMBER</FieldName><PropertyName>PlanNumber</PropertyName></TextField>
<TextField><Id>FPlanName</Id><Key>FPlanName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPLANNAME</FieldName><PropertyName>PlanName</PropertyName></TextField>
<TextField><Id>FRunWay</Id><Key>FRunWay</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRUNWAY</FieldName><PropertyName>RunWay</PropertyName></TextField>
<TextField><Id>FExcuteType</Id><Key>FExcuteType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCUTETYPE</FieldName><PropertyName>ExcuteType</PropertyName></TextField>
<TextField><Id>FRunStatus</Id><Key>FRunStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRUNSTATUS</FieldName><PropertyName>RunStatus</PropertyName></TextField>
<DateTimeField><Id>FStartTime</Id><Key>FStartTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTARTTIME</FieldName><PropertyName>StartTime</PropertyName></DateTimeField>
<DateTimeField><Id>FUsedTime</Id><Key>FUsedTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSEDTIME</FieldName><PropertyName>UsedTime</PropertyName></DateTimeField>
<IntegerField><Id>FAllocateId</Id><Key>FAllocateId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FALLOCATEID</FieldName><PropertyName>AllocateId_Id</PropertyName></IntegerField>
<MultiLangTextField><Id>FRemark</Id><Key>FRemark</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREMARK</FieldName><PropertyName>Remark</PropertyName></MultiLangTextField>
<EntryEntity><Id>AutoAllocLogDetail</Id><Key>AutoAllocLogDetail</Key><ElementType>35</ElementType><TableName>T_ORG_AUTOALLOCLOGDETAIL</TableName><EntryPkFieldName>FAUTOALLOCLOGDETAILID</EntryPkFieldName></EntryEntity>
<TextField><Id>FDetailObjectTypeId</Id><Key>FDetailObjectTypeId</Key><ElementType>1</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FDETAILOBJECTTYPEID</FieldName><PropertyName>DetailObjectTypeId</PropertyName></TextField>
<TextField><Id>FDetailStatus</Id><Key>FDetailStatus</Key><ElementType>1</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FDETAILSTATUS</FieldName><PropertyName>DetailStatus</PropertyName></TextField>
<IntegerField><Id>FDetailCreateOrgID</Id><Key>FDetailCreateOrgID</Key><ElementType>2</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FCREATEORGID</FieldName><PropertyName>CreateOrgID_Id</PropertyName></IntegerField>
<IntegerField><Id>FDetailAllocateOrgID</Id><Key>FDetailAllocateOrgID</Key><ElementType>2</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FALLOCATEORGID</FieldName><PropertyName>AllocateOrgID_Id</PropertyName></IntegerField>
<MultiLangTextField><Id>FDetailObjectTypeName</Id><Key>FDetailObjectTypeName</Key><ElementType>7</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FDETAILOBJECTTYPENAME</FieldName><PropertyName>DetailObjectTypeName</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDetailTitle</Id><Key>FDetailTitle</Key><ElementType>7</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FDETAILTITLE</FieldName><PropertyName>DetailTitle</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FDetailRemark</Id><Key>FDetailRemark</Key><ElementType>7</ElementType><EntityKey>AutoAllocLogDetail</EntityKey><FieldName>FDETAILREMARK</FieldName><PropertyName>DetailRemark</PropertyName></MultiLangTextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>ORG_AutoAllocateLogInfo</Id><Key>ORG_AutoAllocateLogInfo</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('ORG_AutoAllocateLogInfo', 2052, '自动分配日志') ON CONFLICT DO NOTHING;
