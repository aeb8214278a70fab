-- The H5 console's layouts as forms (IMainConsoleServer): a user's card layout (BOS_H5UserLayout: its groups of cards, each
-- group's cards as a sub-entry), stored as the metadata service stores a form, over the tables of 30_console.sql.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_H5UserLayout', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_H5UserLayout</Id><Name>H5用户布局</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_H5UserLayout</Id><Key>BOS_H5UserLayout</Key><Name>H5用户布局</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_H5USERLAYOUT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FUserId</Id><Key>FUserId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName><LookUpObjectID>SEC_User</LookUpObjectID></BaseDataField>
<TextField><Id>FLayoutNo</Id><Key>FLayoutNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLAYOUTNO</FieldName><PropertyName>LayoutNo</PropertyName></TextField>
<IntegerField><Id>FLayoutType</Id><Key>FLayoutType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLAYOUTTYPE</FieldName><PropertyName>LayoutType</PropertyName></IntegerField>
<EntryEntity><Id>BUSINESSGROUP</Id><Key>BUSINESSGROUP</Key><ElementType>35</ElementType><TableName>T_BAS_BUSINESSGROUP</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<IntegerField><Id>FGroupSeq</Id><Key>FGroupSeq</Key><ElementType>2</ElementType><EntityKey>BUSINESSGROUP</EntityKey><FieldName>FSEQ</FieldName><PropertyName>SEQ</PropertyName></IntegerField>
<SubEntryEntity><Id>CARDDETAIL</Id><Key>CARDDETAIL</Key><ElementType>60502</ElementType><TableName>T_BAS_CARDDETAIL</TableName><EntryPkFieldName>FDETAILID</EntryPkFieldName><ParentEntityKey>BUSINESSGROUP</ParentEntityKey></SubEntryEntity>
<IntegerField><Id>FCardSeq</Id><Key>FCardSeq</Key><ElementType>2</ElementType><EntityKey>CARDDETAIL</EntityKey><FieldName>FSEQ</FieldName><PropertyName>SEQ</PropertyName></IntegerField>
<BaseDataField><Id>FCardType</Id><Key>FCardType</Key><ElementType>13</ElementType><EntityKey>CARDDETAIL</EntityKey><FieldName>FCARDTYPE</FieldName><PropertyName>CardType</PropertyName></BaseDataField>
<TextField><Id>FParameter</Id><Key>FParameter</Key><ElementType>1</ElementType><EntityKey>CARDDETAIL</EntityKey><FieldName>FPARAMETER</FieldName><PropertyName>Parameter</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_H5UserLayout</Id><Key>BOS_H5UserLayout</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_H5UserLayout', 2052, 'H5用户布局') ON CONFLICT DO NOTHING;
-- The cached data of custom layout cards (BOS_H5CardLayoutDataCache) that the layout-card cache schedule refreshes or deletes
-- (LayoutCardDataCacheService); its table name is chosen, the code names none.
CREATE TABLE IF NOT EXISTS T_BAS_H5CARDLAYOUTDATACACHE (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FFORBITSTATUS char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FCREATORID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FUPDATETIME timestamp;
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FEXCTIME timestamp;
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FEXCTIMEEND timestamp;
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FEXCRESULT char(1);
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FREMARKS varchar(2000);
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FOBJECTTYPE varchar(100);
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FEXTANDPARAMETER varchar(2000);
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FCACHETYPE varchar(20);
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FSETCONDITION bytea;
ALTER TABLE T_BAS_H5CARDLAYOUTDATACACHE ADD COLUMN IF NOT EXISTS FLOADDATA bytea;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_H5CardLayoutDataCache', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_H5CardLayoutDataCache</Id><Name>自定义界面缓存数据</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_H5CardLayoutDataCache</Id><Key>BOS_H5CardLayoutDataCache</Key><Name>自定义界面缓存数据</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_H5CARDLAYOUTDATACACHE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FForbitStatus</Id><Key>FForbitStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBITSTATUS</FieldName><PropertyName>FForbitStatus</PropertyName></TextField>
<BaseDataField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCreatorId</PropertyName><LookUpObjectID>SEC_User</LookUpObjectID></BaseDataField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></DateTimeField>
<DateTimeField><Id>FUpdateTime</Id><Key>FUpdateTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUPDATETIME</FieldName><PropertyName>FUpdateTime</PropertyName></DateTimeField>
<DateTimeField><Id>FExcTime</Id><Key>FExcTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCTIME</FieldName><PropertyName>FExcTime</PropertyName></DateTimeField>
<DateTimeField><Id>FExcTimeEnd</Id><Key>FExcTimeEnd</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCTIMEEND</FieldName><PropertyName>FExcTimeEnd</PropertyName></DateTimeField>
<TextField><Id>FExcResult</Id><Key>FExcResult</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXCRESULT</FieldName><PropertyName>FExcResult</PropertyName></TextField>
<TextField><Id>FRemarks</Id><Key>FRemarks</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREMARKS</FieldName><PropertyName>FRemarks</PropertyName></TextField>
<BaseDataField><Id>FObjectType</Id><Key>FObjectType</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPE</FieldName><PropertyName>FObjectType</PropertyName></BaseDataField>
<TextField><Id>FExtandParameter</Id><Key>FExtandParameter</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXTANDPARAMETER</FieldName><PropertyName>FExtandParameter</PropertyName></TextField>
<TextField><Id>FCacheType</Id><Key>FCacheType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCACHETYPE</FieldName><PropertyName>FCacheType</PropertyName></TextField>
<ImageField><Id>FSetCondition</Id><Key>FSetCondition</Key><EntityKey>FBillHead</EntityKey><FieldName>FSETCONDITION</FieldName><PropertyName>FSetCondition</PropertyName></ImageField>
<ImageField><Id>FLoadData</Id><Key>FLoadData</Key><EntityKey>FBillHead</EntityKey><FieldName>FLOADDATA</FieldName><PropertyName>FLoadData</PropertyName></ImageField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_H5CardLayoutDataCache</Id><Key>BOS_H5CardLayoutDataCache</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_H5CardLayoutDataCache', 2052, '自定义界面缓存数据') ON CONFLICT DO NOTHING;
-- The users' logins by client type, by which the schedule finds a card's creator online.
CREATE TABLE IF NOT EXISTS T_BAS_USERLOGINRECORD (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_USERLOGINRECORD ADD COLUMN IF NOT EXISTS FUSERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_USERLOGINRECORD ADD COLUMN IF NOT EXISTS FDATETIME timestamp;
ALTER TABLE T_BAS_USERLOGINRECORD ADD COLUMN IF NOT EXISTS FCLIENTTYPE varchar(10);
-- A home-page layout solution (BOS_H5CardLayoutSolution): its name by locale, its flags, and the users and roles it is shared
-- with as two entries (their table names are chosen, the code names none).
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FISONLYSELF char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FPERMISSIONID varchar(100);
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FMODIFYDATE timestamp;
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'C';
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTION ADD COLUMN IF NOT EXISTS FISDEFAULTLAYOUT char(1) NOT NULL DEFAULT '0';
CREATE TABLE IF NOT EXISTS T_BAS_H5CARDLAYOUTSOLUTIONUSER (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTIONUSER ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTIONUSER ADD COLUMN IF NOT EXISTS FUSERID bigint NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS T_BAS_H5CARDLAYOUTSOLUTIONROLE (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTIONROLE ADD COLUMN IF NOT EXISTS FID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_H5CARDLAYOUTSOLUTIONROLE ADD COLUMN IF NOT EXISTS FROLEID bigint NOT NULL DEFAULT 0;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_H5CardLayoutSolution', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_H5CardLayoutSolution</Id><Name>H5卡片布局方案</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_H5CardLayoutSolution</Id><Key>BOS_H5CardLayoutSolution</Key><Name>H5卡片布局方案</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_H5CARDLAYOUTSOLUTION</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FCreateUserId</Id><Key>FCreateUserId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEUSERID</FieldName><PropertyName>FCreateUserId</PropertyName></IntegerField>
<TextField><Id>FIsAllowEdit</Id><Key>FIsAllowEdit</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISALLOWEDIT</FieldName><PropertyName>FIsAllowEdit</PropertyName></TextField>
<TextField><Id>FIsStdConsole</Id><Key>FIsStdConsole</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSTDCONSOLE</FieldName><PropertyName>FIsStdConsole</PropertyName></TextField>
<TextField><Id>FStdOdeId</Id><Key>FStdOdeId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTDODEID</FieldName><PropertyName>FSTDODEID</PropertyName></TextField>
<TextField><Id>FStdConsoleFormId</Id><Key>FStdConsoleFormId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTDCONSOLEFORMID</FieldName><PropertyName>FSTDCONSOLEFORMID</PropertyName></TextField>
<TextField><Id>FIsSysPreset</Id><Key>FIsSysPreset</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSYSPRESET</FieldName><PropertyName>FIsSysPreset</PropertyName></TextField>
<TextField><Id>FIsOnlySelf</Id><Key>FIsOnlySelf</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISONLYSELF</FieldName><PropertyName>FIsOnlySelf</PropertyName></TextField>
<TextField><Id>FPermissionId</Id><Key>FPermissionId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPERMISSIONID</FieldName><PropertyName>FPERMISSIONID</PropertyName></TextField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></DateTimeField>
<DateTimeField><Id>FModifyDate</Id><Key>FModifyDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYDATE</FieldName><PropertyName>FModifyDate</PropertyName></DateTimeField>
<TextField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>DocumentStatus</PropertyName></TextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>FForbidStatus</PropertyName></TextField>
<TextField><Id>FIsDefaultLayout</Id><Key>FIsDefaultLayout</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULTLAYOUT</FieldName><PropertyName>FIsDefaultLayout</PropertyName></TextField>
<MultiLangTextField><Id>FLayoutName</Id><Key>FLayoutName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLAYOUTNAME</FieldName><PropertyName>FLayoutName</PropertyName></MultiLangTextField>
<EntryEntity><Id>FEntityUser</Id><Key>FEntityUser</Key><ElementType>35</ElementType><TableName>T_BAS_H5CARDLAYOUTSOLUTIONUSER</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<IntegerField><Id>FUserIdList</Id><Key>FUserIdList</Key><ElementType>2</ElementType><EntityKey>FEntityUser</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserIdList</PropertyName></IntegerField>
<EntryEntity><Id>FEntryRole</Id><Key>FEntryRole</Key><ElementType>35</ElementType><TableName>T_BAS_H5CARDLAYOUTSOLUTIONROLE</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<IntegerField><Id>FUserRoleId</Id><Key>FUserRoleId</Key><ElementType>2</ElementType><EntityKey>FEntryRole</EntityKey><FieldName>FROLEID</FieldName><PropertyName>FUserRoleId</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_H5CardLayoutSolution</Id><Key>BOS_H5CardLayoutSolution</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_H5CardLayoutSolution', 2052, 'H5卡片布局方案') ON CONFLICT DO NOTHING;
