-- The alert forms the warn service reads through the ORM, on the tables of 30_warn.sql: a plan's message setting (BAS_WarnMessageSet,
-- IWarnService.GetWarnMessageSetting) and a run's execution record with its sent-message details (BAS_WarnExecuteDetail,
-- IWarnService.DeleteWarnExecuteResult), stored as the metadata service stores a form.
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FRECEIVERVALUE text;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FMAILADDRECEIVERVALUE text;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FSENDMODES int NOT NULL DEFAULT 1;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FSENDERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FRESULTMAXNUM int;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FTOTALRESULTMAXNUM int;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FISSENDMOBILEMSG boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FMOBILEMSGNUMBER int NOT NULL DEFAULT 200;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FMAILMESSAGE boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FQYWXDDMESSAGE boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FANYUSERPROCESS boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNMESSAGESET ADD COLUMN IF NOT EXISTS FAUTHSEPARATED boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNMESSAGESET_L ADD COLUMN IF NOT EXISTS FTITLE varchar(255);
ALTER TABLE T_BAS_WARNMESSAGESET_L ADD COLUMN IF NOT EXISTS FCONTENT text;
ALTER TABLE T_BAS_WARNMESSAGESET_L ADD COLUMN IF NOT EXISTS FMERGETITLE varchar(2000);
ALTER TABLE T_BAS_WARNMESSAGESET_L ADD COLUMN IF NOT EXISTS FOUTOFFTITLE varchar(2000);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnMessageSet', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnMessageSet</Id><Name>消息设置</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnMessageSet</Id><Key>BAS_WarnMessageSet</Key><Name>消息设置</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNMESSAGESET</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FReceiverValue</Id><Key>FReceiverValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRECEIVERVALUE</FieldName><PropertyName>ReceiverValue</PropertyName></TextField>
<TextField><Id>FMailAddReceiverValue</Id><Key>FMailAddReceiverValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAILADDRECEIVERVALUE</FieldName><PropertyName>MailAddReceiverValue</PropertyName></TextField>
<IntegerField><Id>FSendModes</Id><Key>FSendModes</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSENDMODES</FieldName><PropertyName>FSendModes</PropertyName></IntegerField>
<UserField><Id>FSender</Id><Key>FSender</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSENDERID</FieldName><PropertyName>Sender</PropertyName></UserField>
<MultiLangTextField><Id>FTitle</Id><Key>FTitle</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTITLE</FieldName><PropertyName>Title</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FContent</Id><Key>FContent</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONTENT</FieldName><PropertyName>Content</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FMergeTitle</Id><Key>FMergeTitle</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMERGETITLE</FieldName><PropertyName>MergeTitle</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FOutOffTitle</Id><Key>FOutOffTitle</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOUTOFFTITLE</FieldName><PropertyName>OutOffTitle</PropertyName></MultiLangTextField>
<IntegerField><Id>FResultMaxnum</Id><Key>FResultMaxnum</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRESULTMAXNUM</FieldName><PropertyName>ResultMaxnum</PropertyName></IntegerField>
<IntegerField><Id>FTotalResultMaxnum</Id><Key>FTotalResultMaxnum</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTOTALRESULTMAXNUM</FieldName><PropertyName>FTotalResultMaxnum</PropertyName></IntegerField>
<CheckBoxField><Id>FISSendMobileMsg</Id><Key>FISSendMobileMsg</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSENDMOBILEMSG</FieldName><PropertyName>FISSendMobileMsg</PropertyName></CheckBoxField>
<IntegerField><Id>FMobileMsgNUmber</Id><Key>FMobileMsgNUmber</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMOBILEMSGNUMBER</FieldName><PropertyName>FMobileMsgNUmber</PropertyName></IntegerField>
<CheckBoxField><Id>FMailMessage</Id><Key>FMailMessage</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAILMESSAGE</FieldName><PropertyName>FMailMessage</PropertyName></CheckBoxField>
<CheckBoxField><Id>FQywxDdMessage</Id><Key>FQywxDdMessage</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FQYWXDDMESSAGE</FieldName><PropertyName>FQywxDdMessage</PropertyName></CheckBoxField>
<CheckBoxField><Id>FCanProcessMsg</Id><Key>FCanProcessMsg</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCANPROCESSMSG</FieldName><PropertyName>FCanProcessMsg</PropertyName></CheckBoxField>
<CheckBoxField><Id>FAnyUserProcess</Id><Key>FAnyUserProcess</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FANYUSERPROCESS</FieldName><PropertyName>FAnyUserProcess</PropertyName></CheckBoxField>
<CheckBoxField><Id>FAuthSeparated</Id><Key>FAuthSeparated</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAUTHSEPARATED</FieldName><PropertyName>AuthSeparated</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnMessageSet</Id><Key>BAS_WarnMessageSet</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnMessageSet', 2052, '消息设置') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnExecuteDetail', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnExecuteDetail</Id><Name>监控执行记录</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnExecuteDetail</Id><Key>BAS_WarnExecuteDetail</Key><Name>监控执行记录</Name><ElementType>200</ElementType><PkFieldName>FEXECUTERESULTID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNEXECUTERESULT</TableName><EntryPkFieldName>FEXECUTERESULTID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><ElementType>35</ElementType><TableName>T_BAS_WARNEXECUTEDETAIL</TableName><EntryPkFieldName>FDETAILID</EntryPkFieldName><EntryName>FEntity</EntryName></EntryEntity>
<TextField><Id>FWarnId</Id><Key>FWarnId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNID</FieldName><PropertyName>WarnId</PropertyName></TextField>
<TextField><Id>FWarnObject</Id><Key>FWarnObject</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNOBJECT</FieldName><PropertyName>WarnObject</PropertyName></TextField>
<TextField><Id>FExecuteStatus</Id><Key>FExecuteStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTESTATUS</FieldName><PropertyName>ExecuteStatus</PropertyName></TextField>
<DateTimeField><Id>FExecuteStartTime</Id><Key>FExecuteStartTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTESTARTTIME</FieldName><PropertyName>ExecuteStartTime</PropertyName></DateTimeField>
<TextField><Id>FTitle</Id><Key>FTitle</Key><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FTITLE</FieldName><PropertyName>Title</PropertyName></TextField>
<TextField><Id>FReceiverId</Id><Key>FReceiverId</Key><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FRECEIVERID</FieldName><PropertyName>ReceiverId</PropertyName></TextField>
<TextField><Id>FSendStatus</Id><Key>FSendStatus</Key><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FSENDSTATUS</FieldName><PropertyName>SendStatus</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnExecuteDetail</Id><Key>BAS_WarnExecuteDetail</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnExecuteDetail', 2052, '监控执行记录') ON CONFLICT DO NOTHING;
-- The alert display records (BAS_WarnDisplayMsg, WarnMsgDisplayChannel): a message row's data for one user, on T_BAS_WARNMSGDISPLAYDATA of 30_warn.sql.
ALTER TABLE T_BAS_WARNMSGDISPLAYDATA ADD COLUMN IF NOT EXISTS FCREATETIME timestamp;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnDisplayMsg', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnDisplayMsg</Id><Name>监控消息展示</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnDisplayMsg</Id><Key>BAS_WarnDisplayMsg</Key><Name>监控消息展示</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNMSGDISPLAYDATA</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FidMsgID</Id><Key>FidMsgID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FIDMSGID</FieldName><PropertyName>FidMsgID</PropertyName></TextField>
<IntegerField><Id>FUserID</Id><Key>FUserID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserID</PropertyName></IntegerField>
<LargeTextField><Id>FData</Id><Key>FData</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATA</FieldName><PropertyName>FData</PropertyName></LargeTextField>
<DateTimeField><Id>FCreateTime</Id><Key>FCreateTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATETIME</FieldName><PropertyName>FCreateTime</PropertyName></DateTimeField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnDisplayMsg</Id><Key>BAS_WarnDisplayMsg</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnDisplayMsg', 2052, '监控消息展示') ON CONFLICT DO NOTHING;
-- The alert condition form (BAS_WarnCondition): the data-rule form a plan's condition is stored under when its warn object names none
-- (WarnParserV2/V3.CreateWarnCondition read its table and key).
CREATE TABLE IF NOT EXISTS T_BAS_WARNCONDITION (FID varchar(36) PRIMARY KEY);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnCondition', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnCondition</Id><Name>监控条件</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnCondition</Id><Key>BAS_WarnCondition</Key><Name>监控条件</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNCONDITION</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnCondition</Id><Key>BAS_WarnCondition</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnCondition', 2052, '监控条件') ON CONFLICT DO NOTHING;
-- The alert messages a run saves (NomalWarnMessageChannel, the send handlers, WarnWriter): one merged message for each receiver
-- (BAS_WARNMERGEMESSAGE, its title in every language) and its detail messages (BAS_WARNINSIDEMESSAGE), on the tables of 30_warn.sql.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WARNMERGEMESSAGE', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WARNMERGEMESSAGE</Id><Name>监控合并消息</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WARNMERGEMESSAGE</Id><Key>BAS_WARNMERGEMESSAGE</Key><Name>监控合并消息</Name><ElementType>200</ElementType><PkFieldName>FMESSAGEID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNMERGEMESSAGE</TableName><EntryPkFieldName>FMESSAGEID</EntryPkFieldName></HeadEntity>
<MultiLangTextField><Id>FMergeTitle</Id><Key>FMergeTitle</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMERGETITLE</FieldName><PropertyName>FMergeTitle</PropertyName></MultiLangTextField>
<TextField><Id>FWARNID</Id><Key>FWARNID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNID</FieldName><PropertyName>FWARNID</PropertyName></TextField>
<IntegerField><Id>FRECEIVERID</Id><Key>FRECEIVERID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FRECEIVERID</FieldName><PropertyName>FRECEIVERID</PropertyName></IntegerField>
<UserField><Id>FSENDERID</Id><Key>FSENDERID</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSENDERID</FieldName><PropertyName>FSENDERID</PropertyName></UserField>
<DateTimeField><Id>FCREATETIME</Id><Key>FCREATETIME</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATETIME</FieldName><PropertyName>FCREATETIME</PropertyName></DateTimeField>
<TextField><Id>FWARNLEVEL</Id><Key>FWARNLEVEL</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNLEVEL</FieldName><PropertyName>FWARNLEVEL</PropertyName></TextField>
<TextField><Id>FSTATUS</Id><Key>FSTATUS</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>FSTATUS</PropertyName></TextField>
<TextField><Id>FProcessStatus</Id><Key>FProcessStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPROCESSSTATUS</FieldName><PropertyName>FProcessStatus</PropertyName></TextField>
<TextField><Id>FUserMsgGroupID</Id><Key>FUserMsgGroupID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERMSGGROUPID</FieldName><PropertyName>FUserMsgGroupID</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WARNMERGEMESSAGE</Id><Key>BAS_WARNMERGEMESSAGE</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WARNMERGEMESSAGE', 2052, '监控合并消息') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WARNINSIDEMESSAGE', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WARNINSIDEMESSAGE</Id><Name>监控消息明细</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WARNINSIDEMESSAGE</Id><Key>BAS_WARNINSIDEMESSAGE</Key><Name>监控消息明细</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNINSIDEMESSAGE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<MultiLangTextField><Id>FTitle</Id><Key>FTitle</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTITLE</FieldName><PropertyName>FTitle</PropertyName></MultiLangTextField>
<MultiLangTextField><Id>FContent</Id><Key>FContent</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONTENT</FieldName><PropertyName>FContent</PropertyName></MultiLangTextField>
<TextField><Id>FMESSAGEID</Id><Key>FMESSAGEID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMESSAGEID</FieldName><PropertyName>FMESSAGEID</PropertyName></TextField>
<LargeTextField><Id>FKEYVALUE</Id><Key>FKEYVALUE</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FKEYVALUE</FieldName><PropertyName>FKEYVALUE</PropertyName></LargeTextField>
<TextField><Id>FWARNLEVEL</Id><Key>FWARNLEVEL</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNLEVEL</FieldName><PropertyName>FWARNLEVEL</PropertyName></TextField>
<TextField><Id>FProcessStatus</Id><Key>FProcessStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPROCESSSTATUS</FieldName><PropertyName>FProcessStatus</PropertyName></TextField>
<IntegerField><Id>FProcessPersonId</Id><Key>FProcessPersonId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPROCESSPERSONID</FieldName><PropertyName>FProcessPersonId</PropertyName></IntegerField>
<TextField><Id>FDetailMsgGroupID</Id><Key>FDetailMsgGroupID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDETAILMSGGROUPID</FieldName><PropertyName>FDetailMsgGroupID</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WARNINSIDEMESSAGE</Id><Key>BAS_WARNINSIDEMESSAGE</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WARNINSIDEMESSAGE', 2052, '监控消息明细') ON CONFLICT DO NOTHING;
-- The reminder a run leaves when it goes over a message limit (BAS_WarnExecRemind, WarnParserV3.SaveExecuteRemind; IWarnService.UpdateReadedWarnExecRemind).
CREATE TABLE IF NOT EXISTS T_BAS_WARNEXECREMIND (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_BAS_WARNEXECREMIND ADD COLUMN IF NOT EXISTS FWARNBILLNO varchar(100);
ALTER TABLE T_BAS_WARNEXECREMIND ADD COLUMN IF NOT EXISTS FWARNNAME varchar(255);
ALTER TABLE T_BAS_WARNEXECREMIND ADD COLUMN IF NOT EXISTS FEXECUTETIME timestamp;
ALTER TABLE T_BAS_WARNEXECREMIND ADD COLUMN IF NOT EXISTS FUSERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_WARNEXECREMIND ADD COLUMN IF NOT EXISTS FNOTE varchar(2000);
ALTER TABLE T_BAS_WARNEXECREMIND ADD COLUMN IF NOT EXISTS FISREAD char(1) NOT NULL DEFAULT '0';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnExecRemind', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnExecRemind</Id><Name>监控执行提醒</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnExecRemind</Id><Key>BAS_WarnExecRemind</Key><Name>监控执行提醒</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNEXECREMIND</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FWarnBillNo</Id><Key>FWarnBillNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNBILLNO</FieldName><PropertyName>FWarnBillNo</PropertyName></TextField>
<TextField><Id>FWarnName</Id><Key>FWarnName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNNAME</FieldName><PropertyName>FWarnName</PropertyName></TextField>
<DateTimeField><Id>FExecuteTime</Id><Key>FExecuteTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEXECUTETIME</FieldName><PropertyName>FExecuteTime</PropertyName></DateTimeField>
<UserField><Id>FUserId</Id><Key>FUserId</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName></UserField>
<TextField><Id>FNote</Id><Key>FNote</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTE</FieldName><PropertyName>FNote</PropertyName></TextField>
<TextField><Id>FIsRead</Id><Key>FIsRead</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISREAD</FieldName><PropertyName>FIsRead</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnExecRemind</Id><Key>BAS_WarnExecRemind</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnExecRemind', 2052, '监控执行提醒') ON CONFLICT DO NOTHING;
-- The home-page alert cards (BAS_WarnCardMsg, WarnCardMessageChannel): a message row's card data for one user and plan, and the cards users keep.
CREATE TABLE IF NOT EXISTS T_BAS_WARNCARDDISPLAYDATA (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_BAS_WARNCARDDISPLAYDATA ADD COLUMN IF NOT EXISTS FIDMSGID varchar(36);
ALTER TABLE T_BAS_WARNCARDDISPLAYDATA ADD COLUMN IF NOT EXISTS FUSERID bigint;
ALTER TABLE T_BAS_WARNCARDDISPLAYDATA ADD COLUMN IF NOT EXISTS FWARNID varchar(36);
ALTER TABLE T_BAS_WARNCARDDISPLAYDATA ADD COLUMN IF NOT EXISTS FDATA text;
ALTER TABLE T_BAS_WARNCARDDISPLAYDATA ADD COLUMN IF NOT EXISTS FCREATETIME timestamp;
CREATE TABLE IF NOT EXISTS T_BAS_WARNUSERCARD (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_WARNUSERCARD ADD COLUMN IF NOT EXISTS FWARNID varchar(36);
ALTER TABLE T_BAS_WARNUSERCARD ADD COLUMN IF NOT EXISTS FUSERID bigint;
ALTER TABLE T_BAS_WARNUSERCARD ADD COLUMN IF NOT EXISTS FISSHOW char(1);
ALTER TABLE T_BAS_WARNUSERCARD ADD COLUMN IF NOT EXISTS FSTATUS char(1);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnCardMsg', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnCardMsg</Id><Name>监控消息卡片</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnCardMsg</Id><Key>BAS_WarnCardMsg</Key><Name>监控消息卡片</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNCARDDISPLAYDATA</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FidMsgID</Id><Key>FidMsgID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FIDMSGID</FieldName><PropertyName>FidMsgID</PropertyName></TextField>
<IntegerField><Id>FUserID</Id><Key>FUserID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserID</PropertyName></IntegerField>
<TextField><Id>FWarnId</Id><Key>FWarnId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNID</FieldName><PropertyName>FWarnId</PropertyName></TextField>
<LargeTextField><Id>FData</Id><Key>FData</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATA</FieldName><PropertyName>FData</PropertyName></LargeTextField>
<DateTimeField><Id>FCreateTime</Id><Key>FCreateTime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATETIME</FieldName><PropertyName>FCreateTime</PropertyName></DateTimeField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnCardMsg</Id><Key>BAS_WarnCardMsg</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnCardMsg', 2052, '监控消息卡片') ON CONFLICT DO NOTHING;
-- The warn-object registry (BAS_WarnObject) and its plug-in registrations (BAS_WarnObjRegPlugin), which WarnObjectSyncTask builds
-- from each warn form's metadata, on T_BAS_WARNOBJECT(_L) and T_BAS_WARNOBJPLUGIN(_L) of 30_warn.sql.
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FDATASOURCEID varchar(100);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FSUBSYSID varchar(100);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FMODELTYPEID varchar(20);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FCONDITIONFORM varchar(100);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FMODIFYDATE timestamp;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FSUPPLIERNAME varchar(255);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FISSYSPRESET boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FISEXPAND boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FAPPPLUGINID varchar(2000);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FMSGPLUGINID varchar(2000);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FCONTROLPLUGINID varchar(2000);
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FCREATORID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FMODIFIERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FAUDITORID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FAUDITDATE timestamp;
ALTER TABLE T_BAS_WARNOBJECT ADD COLUMN IF NOT EXISTS FDOCUMENTSTATUS char(1) NOT NULL DEFAULT 'A';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnObject', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnObject</Id><Name>监控对象</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnObject</Id><Key>BAS_WarnObject</Key><Name>监控对象</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><DocumentStatusFieldKey>FDocumentStatus</DocumentStatusFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNOBJECT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>FNumber</PropertyName></TextField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></MultiLangTextField>
<TextField><Id>FDataSourceid</Id><Key>FDataSourceid</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATASOURCEID</FieldName><PropertyName>FDataSourceid</PropertyName></TextField>
<TextField><Id>FSubSysid</Id><Key>FSubSysid</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUBSYSID</FieldName><PropertyName>FSubSysid</PropertyName></TextField>
<TextField><Id>FModelTypeId</Id><Key>FModelTypeId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODELTYPEID</FieldName><PropertyName>FModelTypeId</PropertyName></TextField>
<TextField><Id>FConditionForm</Id><Key>FConditionForm</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONDITIONFORM</FieldName><PropertyName>FConditionForm</PropertyName></TextField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCreateDate</PropertyName></DateTimeField>
<DateTimeField><Id>FModifyDate</Id><Key>FModifyDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFYDATE</FieldName><PropertyName>FModifyDate</PropertyName></DateTimeField>
<TextField><Id>FSupplierName</Id><Key>FSupplierName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSUPPLIERNAME</FieldName><PropertyName>FSupplierName</PropertyName></TextField>
<CheckBoxField><Id>FIsSysPreset</Id><Key>FIsSysPreset</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISSYSPRESET</FieldName><PropertyName>FIsSysPreset</PropertyName></CheckBoxField>
<CheckBoxField><Id>FIsExpand</Id><Key>FIsExpand</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISEXPAND</FieldName><PropertyName>FIsExpand</PropertyName></CheckBoxField>
<TextField><Id>FAppPluginid</Id><Key>FAppPluginid</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAPPPLUGINID</FieldName><PropertyName>FAppPluginid</PropertyName></TextField>
<TextField><Id>FMsgPluginid</Id><Key>FMsgPluginid</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMSGPLUGINID</FieldName><PropertyName>FMsgPluginid</PropertyName></TextField>
<TextField><Id>FControlPluginid</Id><Key>FControlPluginid</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONTROLPLUGINID</FieldName><PropertyName>FControlPluginid</PropertyName></TextField>
<IntegerField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCreatorId</PropertyName></IntegerField>
<IntegerField><Id>FModifierId</Id><Key>FModifierId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMODIFIERID</FieldName><PropertyName>FModifierId</PropertyName></IntegerField>
<IntegerField><Id>FAuditorID</Id><Key>FAuditorID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAUDITORID</FieldName><PropertyName>FAuditorID</PropertyName></IntegerField>
<DateTimeField><Id>FAuditDate</Id><Key>FAuditDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAUDITDATE</FieldName><PropertyName>FAuditDate</PropertyName></DateTimeField>
<BillStatusField><Id>FDocumentStatus</Id><Key>FDocumentStatus</Key><ElementType>10</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDOCUMENTSTATUS</FieldName><PropertyName>FDocumentStatus</PropertyName></BillStatusField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnObject</Id><Key>BAS_WarnObject</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnObject', 2052, '监控对象') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnObjRegPlugin', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnObjRegPlugin</Id><Name>监控对象插件注册</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnObjRegPlugin</Id><Key>BAS_WarnObjRegPlugin</Key><Name>监控对象插件注册</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>Int32</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WARNOBJPLUGIN</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FPluginName</Id><Key>FPluginName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPLUGINNAME</FieldName><PropertyName>FPluginName</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>FSeq</PropertyName></IntegerField>
<TextField><Id>FIsEnable</Id><Key>FIsEnable</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISENABLE</FieldName><PropertyName>FIsEnable</PropertyName></TextField>
<TextField><Id>FWarnObject</Id><Key>FWarnObject</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FWARNOBJECT</FieldName><PropertyName>FWarnObject</PropertyName></TextField>
<TextField><Id>FType</Id><Key>FType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTYPE</FieldName><PropertyName>FType</PropertyName></TextField>
<MultiLangTextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>FDescription</PropertyName></MultiLangTextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnObjRegPlugin</Id><Key>BAS_WarnObjRegPlugin</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnObjRegPlugin', 2052, '监控对象插件注册') ON CONFLICT DO NOTHING;
-- The alert system parameters (BAS_WarnSystemParameter: the data centre sending is enabled for, mail approval), read and saved through
-- ISystemParameterService as BOS_XunTongConfig is (30_xuntongforms.sql); its values live in T_BAS_SYSPARAMETER.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_WarnSystemParameter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_WarnSystemParameter</Id><Name>业务监控参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_WarnSystemParameter</Id><Key>BAS_WarnSystemParameter</Key><Name>业务监控参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName></HeadEntity>
<IntegerField><Id>AppVersion</Id><Key>AppVersion</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>AppVersion</PropertyName></IntegerField>
<TextField><Id>FDbid</Id><Key>FDbid</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FDbid</PropertyName></TextField>
<CheckBoxField><Id>FEnableSendMsg</Id><Key>FEnableSendMsg</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEnableSendMsg</PropertyName></CheckBoxField>
<CheckBoxField><Id>FMailApprovalEnable</Id><Key>FMailApprovalEnable</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMailApprovalEnable</PropertyName></CheckBoxField>
<TextField><Id>FMailApprovalServerUrl</Id><Key>FMailApprovalServerUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMailApprovalServerUrl</PropertyName></TextField>
<IntegerField><Id>FMailApprovalUrlValidityDays</Id><Key>FMailApprovalUrlValidityDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMailApprovalUrlValidityDays</PropertyName></IntegerField>
<CheckBoxField><Id>FMailHeadShowDcName</Id><Key>FMailHeadShowDcName</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMailHeadShowDcName</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_WarnSystemParameter</Id><Key>BAS_WarnSystemParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_WarnSystemParameter', 2052, '业务监控参数') ON CONFLICT DO NOTHING;
