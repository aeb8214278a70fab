-- Test data: a state tracker (order state s1 → receipt state s2) with its tracker and snapshot tables, a source bill that shows the receipt state (linked, audited and close fields, the linked quantity also in boxes)
-- and runs in a business flow whose line to the target sends a message, and a target bill whose link rows draw on the source, stored as the metadata and flow services store them.
CREATE TABLE IF NOT EXISTS T_TEST_STTRACKER (FID int PRIMARY KEY, FAMOUNT decimal(23,10), FVERSION int, S1_TABLEID int, S1_ID int, S1_CID varchar(50), S1_ISAUDIT int DEFAULT 0, S1_ISINVALID int DEFAULT 0,
 S2_TABLEID int, S2_ID int, S2_CID varchar(50), S2_ISAUDIT int DEFAULT 0, S2_ISINVALID int DEFAULT 0);
CREATE TABLE IF NOT EXISTS T_TEST_STSNAP (FCID varchar(50) PRIMARY KEY, FXMLBODY text, FCREATETIME timestamp, FMODIFYTIME timestamp, FFVERSION varchar(10));
CREATE TABLE IF NOT EXISTS T_TEST_STSRC (FID bigint PRIMARY KEY, FBILLNO varchar(80), FDOCUMENTSTATUS char(1), FCLOSESTATUS char(1) DEFAULT 'A');
CREATE TABLE IF NOT EXISTS T_TEST_STSRCENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FQTY decimal(23,10), FUNITID bigint, FLINKQTY decimal(23,10) DEFAULT 0, FAUDITQTY decimal(23,10) DEFAULT 0, FROWCLOSE char(1) DEFAULT 'A');
ALTER TABLE T_TEST_STSRC ADD COLUMN IF NOT EXISTS FBFLOWID varchar(36);
ALTER TABLE T_TEST_STSRCENTRY ADD COLUMN IF NOT EXISTS FAUXUNITID bigint, ADD COLUMN IF NOT EXISTS FLINKAUXQTY decimal(23,10) DEFAULT 0;
CREATE TABLE IF NOT EXISTS T_TEST_STTGT (FID bigint PRIMARY KEY, FBILLNO varchar(80), FDOCUMENTSTATUS char(1));
CREATE TABLE IF NOT EXISTS T_TEST_STTGTENTRY (FENTRYID bigint PRIMARY KEY, FID bigint, FSEQ int, FQTY decimal(23,10));
CREATE TABLE IF NOT EXISTS T_TEST_STTGTENTRY_LK (FLINKID bigint PRIMARY KEY, FENTRYID bigint, FSTABLEID int, FSID bigint, FT1SSTATE varchar(50), FT1AMOUNT decimal(23,10));
-- Pieces (93801) and boxes of ten pieces (93802), of any material.
INSERT INTO T_BD_UNIT (FUNITID, FNUMBER, FPRECISION) VALUES (93801, 'PCS', 2), (93802, 'BOX', 2) ON CONFLICT DO NOTHING;
INSERT INTO T_BD_MATERIALUNITCONVERT (FUNITCONVERTID, FMATERIALID, FCURRENTUNITID, FDESTUNITID, FCONVERTNUMERATOR, FCONVERTDENOMINATOR) VALUES (93811, 0, 93802, 93801, 10, 1) ON CONFLICT DO NOTHING;
INSERT INTO T_META_TRACKERBILLTABLE (FTABLEID, FTABLENAME, FOBJECTTYPEID) VALUES (93411, 'T_TEST_STSRC', 'BOS_TestStSrc'), (93412, 'T_TEST_STSRCENTRY', 'BOS_TestStSrc'),
 (93413, 'T_TEST_STTGT', 'BOS_TestStTgt'), (93414, 'T_TEST_STTGTENTRY', 'BOS_TestStTgt') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestTracker', 0, 'BOS', '1', '1', 0,
'<TrackerMetaData><Id>BOS_TestTracker</Id><Name>测试状态跟踪</Name><SubSystemId>BOS</SubSystemId><Tracker><Id>BOS_TestTracker</Id><Key>BOS_TestTracker</Key><Name>测试状态跟踪</Name><TableName>T_TEST_STTRACKER</TableName><SnapshotTableName>T_TEST_STSNAP</SnapshotTableName>
<States><BusinessStateElement><Id>s1</Id><Key>s1</Key><Name>订单</Name></BusinessStateElement><BusinessStateElement><Id>s2</Id><Key>s2</Key><Name>收货</Name></BusinessStateElement></States>
<Links><StateLinkElement><Id>L12</Id><Key>L12</Key><Name>收货</Name><SourceState><Key>s1</Key></SourceState><TargetState><Key>s2</Key></TargetState><LinkGroup>G1</LinkGroup></StateLinkElement></Links></Tracker></TrackerMetaData>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestStSrc', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestStSrc</Id><Name>测试跟踪源单</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestStSrc</Id><Key>BOS_TestStSrc</Key><Name>测试跟踪源单</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey>
<BillTrackers><BillTrackerElement><Id>T1</Id><Key>T1</Key><StateTrackerID>BOS_TestTracker</StateTrackerID><StateKey>s1</StateKey><WriteFieldKey>FQty</WriteFieldKey>
<ViewStates><ViewStateElement><Id>V2</Id><Key>V2</Key><StateKey>s2</StateKey><ViewStateType>STAND</ViewStateType><ViewFieldKey>FLinkQty</ViewFieldKey><WriteBackFieldKey>FAuditQty</WriteBackFieldKey><PushHighLimitFieldKeyOrConst>0</PushHighLimitFieldKeyOrConst>
<CloseFieldKey>FCloseStatus</CloseFieldKey><EntryCloseFieldKey>FRowClose</EntryCloseFieldKey><CloseLowerLimitFieldKeyOrConst>100</CloseLowerLimitFieldKeyOrConst></ViewStateElement></ViewStates></BillTrackerElement></BillTrackers></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>单据头</Name><ElementType>34</ElementType><TableName>T_TEST_STSRC</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><Name>明细</Name><ElementType>35</ElementType><TableName>T_TEST_STSRCENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey></EntryEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><Name>单据编号</Name><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><Name>单据状态</Name><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<BusinessFlowField><Id>FBFlowId</Id><Key>FBFlowId</Key><Name>业务流程</Name><EntityKey>FBillHead</EntityKey><FieldName>FBFLOWID</FieldName><PropertyName>BFlowId</PropertyName></BusinessFlowField>
<BillStatusField><Id>FCloseStatus</Id><Key>FCloseStatus</Key><Name>关闭状态</Name><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCLOSESTATUS</FieldName><PropertyName>CloseStatus</PropertyName></BillStatusField>
<QtyField><Id>FQty</Id><Key>FQty</Key><Name>数量</Name><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FQTY</FieldName><PropertyName>Qty</PropertyName><ControlFieldKey>FUnitId</ControlFieldKey></QtyField>
<UnitField><Id>FUnitId</Id><Key>FUnitId</Key><Name>单位</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FUNITID</FieldName><PropertyName>UnitId</PropertyName><LookUpObjectID>BD_UNIT</LookUpObjectID></UnitField>
<UnitField><Id>FAuxUnitId</Id><Key>FAuxUnitId</Key><Name>辅助单位</Name><ElementType>13</ElementType><EntityKey>FEntity</EntityKey><FieldName>FAUXUNITID</FieldName><PropertyName>AuxUnitId</PropertyName><LookUpObjectID>BD_UNIT</LookUpObjectID></UnitField>
<QtyField><Id>FLinkAuxQty</Id><Key>FLinkAuxQty</Key><Name>关联辅助数量</Name><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FLINKAUXQTY</FieldName><PropertyName>LinkAuxQty</PropertyName><BaseQtyFieldKey>FLinkQty</BaseQtyFieldKey><ControlFieldKey>FAuxUnitId</ControlFieldKey></QtyField>
<DecimalField><Id>FLinkQty</Id><Key>FLinkQty</Key><Name>关联数量</Name><ElementType>3</ElementType><EntityKey>FEntity</EntityKey><FieldName>FLINKQTY</FieldName><PropertyName>LinkQty</PropertyName></DecimalField>
<DecimalField><Id>FAuditQty</Id><Key>FAuditQty</Key><Name>审核数量</Name><ElementType>3</ElementType><EntityKey>FEntity</EntityKey><FieldName>FAUDITQTY</FieldName><PropertyName>AuditQty</PropertyName></DecimalField>
<BillStatusField><Id>FRowClose</Id><Key>FRowClose</Key><Name>行关闭</Name><ElementType>10</ElementType><EntityKey>FEntity</EntityKey><FieldName>FROWCLOSE</FieldName><PropertyName>RowClose</PropertyName></BillStatusField>
</Elements></BusinessInfo></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BOS_TestStTgt', 100, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BOS_TestStTgt</Id><Name>测试跟踪目标单</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_TestStTgt</Id><Key>BOS_TestStTgt</Key><Name>测试跟踪目标单</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><NumberFieldKey>FBillNo</NumberFieldKey><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey>
<LinkSet><IsNeedLinkTable>true</IsNeedLinkTable><LinkEntitys><LinkEntity><Id>FEntity_Link</Id><Key>FEntity_Link</Key><Name>关联</Name><TableName>T_TEST_STTGTENTRY_LK</TableName><EntryPkFieldName>FLINKID</EntryPkFieldName><ParentEntityKey>FEntity</ParentEntityKey></LinkEntity></LinkEntitys></LinkSet>
<BillTrackers><BillTrackerElement><Id>T1</Id><Key>T1</Key><StateTrackerID>BOS_TestTracker</StateTrackerID><StateKey>s2</StateKey><WriteFieldKey>FQty</WriteFieldKey></BillTrackerElement></BillTrackers></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>单据头</Name><ElementType>34</ElementType><TableName>T_TEST_STTGT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><Name>明细</Name><ElementType>35</ElementType><TableName>T_TEST_STTGTENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><SeqFieldKey>FSeq</SeqFieldKey></EntryEntity>
<LinkEntity><Id>FEntity_Link</Id><Key>FEntity_Link</Key><Name>关联</Name><TableName>T_TEST_STTGTENTRY_LK</TableName><EntryPkFieldName>FLINKID</EntryPkFieldName><ParentEntityKey>FEntity</ParentEntityKey></LinkEntity>
<BillNoField><Id>FBillNo</Id><Key>FBillNo</Key><Name>单据编号</Name><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLNO</FieldName><PropertyName>BillNo</PropertyName></BillNoField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><Name>单据状态</Name><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></BillStatusField>
<QtyField><Id>FQty</Id><Key>FQty</Key><Name>收货数量</Name><ElementType>20</ElementType><EntityKey>FEntity</EntityKey><FieldName>FQTY</FieldName><PropertyName>Qty</PropertyName></QtyField>
<IntegerField><Id>FSTableId</Id><Key>FEntity_Link_FSTableId</Key><ElementType>6</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FSTABLEID</FieldName><PropertyName>STableId</PropertyName></IntegerField>
<IntegerField><Id>FSId</Id><Key>FEntity_Link_FSId</Key><ElementType>6</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FSID</FieldName><PropertyName>SId</PropertyName></IntegerField>
<TextField><Id>FT1SState</Id><Key>FEntity_Link_FT1SState</Key><ElementType>1</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FT1SSTATE</FieldName><PropertyName>T1SState</PropertyName></TextField>
<DecimalField><Id>FT1Amount</Id><Key>FEntity_Link_FT1Amount</Key><ElementType>3</ElementType><EntityKey>FEntity_Link</EntityKey><FieldName>FT1AMOUNT</FieldName><PropertyName>T1Amount</PropertyName></DecimalField>
</Elements></BusinessInfo></FormMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BOS_TestStSrc', 2052, '测试跟踪源单', NULL), ('BOS_TestStTgt', 2052, '测试跟踪目标单', NULL) ON CONFLICT DO NOTHING;
INSERT INTO T_BF_DEFVERSION (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FNVERSION, FISDEFAULT, FOBJECTTYPEID, FSTATUS, FPROCDEFID, FKERNELXML) VALUES ('BFT_STVER', 760, 'BOS', '1', '1', 0, '0001', '1', 'BOS_TestStSrc', '1', 'BFT_STPROC',
'<BusinessFlowVersionMetadata><Id>BFT_STVER</Id><Name>测试跟踪流程</Name><ModelTypeId>760</ModelTypeId><ProcDefId>BFT_STPROC</ProcDefId><NVersion>0001</NVersion><ObjectTypeId>BOS_TestStSrc</ObjectTypeId><Flow><Id>BFT_STVER</Id><ObjectTypeId>BOS_TestStSrc</ObjectTypeId>
<Nodes><BillNodeElement><NodeId>N1</NodeId><FormId>BOS_TestStSrc</FormId></BillNodeElement><BillNodeElement><NodeId>N2</NodeId><FormId>BOS_TestStTgt</FormId></BillNodeElement></Nodes>
<Lines><LineElement><LineId>1</LineId><SourceNodeId>N1</SourceNodeId><TargetNodeId>N2</TargetNodeId><Message><Id>M1</Id><Receivers><UserMember><UserId>93701</UserId></UserMember></Receivers><Title><Text>订单{FBillNo}待收货</Text></Title><Content><Text>请收货</Text></Content></Message></LineElement></Lines></Flow></BusinessFlowVersionMetadata>')
ON CONFLICT (FID) DO UPDATE SET FKERNELXML = EXCLUDED.FKERNELXML;
