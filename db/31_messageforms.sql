-- The forms of the message jobs: a queued message whose handler failed (BOS_ExceptionMqStore, MQMessageService), the mobile push
-- settings of a bill type with its digest fields (BAS_MobileFormConfig, XunTongBillHtmlBuilder) and the configured menus of a WeChat
-- or chat-platform public account (MOB_PublishWXMenuDetail, WeiXinUtils; MOB_PublishKDWeiboMenuDetail, KDWeiboUtils), stored as the metadata service stores a form.
CREATE TABLE IF NOT EXISTS T_BOS_EXCEPTIONMQSTORE (FID int PRIMARY KEY);
ALTER TABLE T_BOS_EXCEPTIONMQSTORE ADD COLUMN IF NOT EXISTS FSENDUSERID bigint;
ALTER TABLE T_BOS_EXCEPTIONMQSTORE ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
ALTER TABLE T_BOS_EXCEPTIONMQSTORE ADD COLUMN IF NOT EXISTS FMQTYPE char(1);
ALTER TABLE T_BOS_EXCEPTIONMQSTORE ADD COLUMN IF NOT EXISTS FMSGDATA text;
ALTER TABLE T_BOS_EXCEPTIONMQSTORE ADD COLUMN IF NOT EXISTS FSERVICETYPE varchar(100);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_ExceptionMqStore', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_ExceptionMqStore</Id><Name>异常消息</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ExceptionMqStore</Id><Key>BOS_ExceptionMqStore</Key><Name>异常消息</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>Int32</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BOS_EXCEPTIONMQSTORE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<UserField><Id>FSendUserId</Id><Key>FSendUserId</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSENDUSERID</FieldName><PropertyName>SendUserId</PropertyName></UserField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>CreateDate</PropertyName></DateTimeField>
<TextField><Id>FMqType</Id><Key>FMqType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMQTYPE</FieldName><PropertyName>MqType</PropertyName></TextField>
<LargeTextField><Id>FMsgData</Id><Key>FMsgData</Key><ElementType>24</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMSGDATA</FieldName><PropertyName>MsgData</PropertyName></LargeTextField>
<TextField><Id>FServiceType</Id><Key>FServiceType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSERVICETYPE</FieldName><PropertyName>ServiceType</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ExceptionMqStore</Id><Key>BOS_ExceptionMqStore</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_ExceptionMqStore', 2052, '异常消息') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BAS_MOBILEFORMCONFIG (FID bigint PRIMARY KEY);
ALTER TABLE T_BAS_MOBILEFORMCONFIG ADD COLUMN IF NOT EXISTS FBILLTYPE varchar(100);
ALTER TABLE T_BAS_MOBILEFORMCONFIG ADD COLUMN IF NOT EXISTS FISUSEXUNTONG boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_MOBILEFORMCONFIG ADD COLUMN IF NOT EXISTS FISUSEWEIXIN boolean NOT NULL DEFAULT false;
ALTER TABLE T_BAS_MOBILEFORMCONFIG ADD COLUMN IF NOT EXISTS FENTRYMARKID varchar(100);
ALTER TABLE T_BAS_MOBILEFORMCONFIG ADD COLUMN IF NOT EXISTS FFORBIDSTATUS char(1) NOT NULL DEFAULT 'A';
CREATE TABLE IF NOT EXISTS T_BAS_MOBILEFORMCONFIGENTRY (FENTRYID bigint PRIMARY KEY);
ALTER TABLE T_BAS_MOBILEFORMCONFIGENTRY ADD COLUMN IF NOT EXISTS FID bigint;
ALTER TABLE T_BAS_MOBILEFORMCONFIGENTRY ADD COLUMN IF NOT EXISTS FSEQ int;
ALTER TABLE T_BAS_MOBILEFORMCONFIGENTRY ADD COLUMN IF NOT EXISTS FFIELDKEY varchar(100);
ALTER TABLE T_BAS_MOBILEFORMCONFIGENTRY ADD COLUMN IF NOT EXISTS FISHEADFIELD boolean NOT NULL DEFAULT false;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_MobileFormConfig', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_MobileFormConfig</Id><Name>移动单据配置</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_MobileFormConfig</Id><Key>BAS_MobileFormConfig</Key><Name>移动单据配置</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_MOBILEFORMCONFIG</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<EntryEntity><Id>FEntity</Id><Key>FEntity</Key><ElementType>35</ElementType><TableName>T_BAS_MOBILEFORMCONFIGENTRY</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName><EntryName>BAS_MobileFormConfigEntry</EntryName><SeqFieldKey>FSEQ</SeqFieldKey></EntryEntity>
<TextField><Id>FBillType</Id><Key>FBillType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBILLTYPE</FieldName><PropertyName>BillType</PropertyName></TextField>
<CheckBoxField><Id>FIsUseXunTong</Id><Key>FIsUseXunTong</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISUSEXUNTONG</FieldName><PropertyName>IsUseXunTong</PropertyName></CheckBoxField>
<CheckBoxField><Id>FIsUseWeiXin</Id><Key>FIsUseWeiXin</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISUSEWEIXIN</FieldName><PropertyName>IsUseWeiXin</PropertyName></CheckBoxField>
<TextField><Id>FEntryMarkID</Id><Key>FEntryMarkID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENTRYMARKID</FieldName><PropertyName>FEntryMarkID</PropertyName></TextField>
<TextField><Id>FForbidStatus</Id><Key>FForbidStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORBIDSTATUS</FieldName><PropertyName>ForbidStatus</PropertyName></TextField>
<TextField><Id>FFieldKey</Id><Key>FFieldKey</Key><ElementType>1</ElementType><EntityKey>FEntity</EntityKey><FieldName>FFIELDKEY</FieldName><PropertyName>FFieldKey</PropertyName></TextField>
<CheckBoxField><Id>FIsHeadField</Id><Key>FIsHeadField</Key><ElementType>5</ElementType><EntityKey>FEntity</EntityKey><FieldName>FISHEADFIELD</FieldName><PropertyName>IsHeadField</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_MobileFormConfig</Id><Key>BAS_MobileFormConfig</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_MobileFormConfig', 2052, '移动单据配置') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_MOB_PUBLISHWXMENUDETAIL (FID bigint PRIMARY KEY);
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FMENULEVEL int NOT NULL DEFAULT 1;
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FMENUTYPE varchar(20);
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FPARENTMENU varchar(36);
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FNAME varchar(100);
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FURL varchar(1000);
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FSEQ int NOT NULL DEFAULT 0;
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FSTATUS char(1) NOT NULL DEFAULT '1';
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FOFFICIALACCOUNT varchar(100);
ALTER TABLE T_MOB_PUBLISHWXMENUDETAIL ADD COLUMN IF NOT EXISTS FAGENTID int NOT NULL DEFAULT -1;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('MOB_PublishWXMenuDetail', 100, 'BOS', '1', '1',
'<FormMetadata><Id>MOB_PublishWXMenuDetail</Id><Name>微信菜单明细</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>MOB_PublishWXMenuDetail</Id><Key>MOB_PublishWXMenuDetail</Key><Name>微信菜单明细</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MOB_PUBLISHWXMENUDETAIL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FMenuLevel</Id><Key>FMenuLevel</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMENULEVEL</FieldName><PropertyName>FMenuLevel</PropertyName></IntegerField>
<TextField><Id>FMenuType</Id><Key>FMenuType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMENUTYPE</FieldName><PropertyName>FMenuType</PropertyName></TextField>
<TextField><Id>FParentMenu</Id><Key>FParentMenu</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTMENU</FieldName><PropertyName>FParentMenu</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></TextField>
<TextField><Id>FUrl</Id><Key>FUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FURL</FieldName><PropertyName>FUrl</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>FSeq</PropertyName></IntegerField>
<TextField><Id>FStatus</Id><Key>FStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>FStatus</PropertyName></TextField>
<TextField><Id>FOfficialAccount</Id><Key>FOfficialAccount</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOFFICIALACCOUNT</FieldName><PropertyName>FOfficialAccount</PropertyName></TextField>
<IntegerField><Id>FAgentID</Id><Key>FAgentID</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAGENTID</FieldName><PropertyName>FAgentID</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>MOB_PublishWXMenuDetail</Id><Key>MOB_PublishWXMenuDetail</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('MOB_PublishWXMenuDetail', 2052, '微信菜单明细') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_MOB_PUBLISHKDWEIBOMENUDETAIL (FID bigint PRIMARY KEY);
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FMENULEVEL int NOT NULL DEFAULT 1;
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FMENUTYPE varchar(20);
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FPARENTMENU varchar(36);
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FNAME varchar(100);
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FURL varchar(1000);
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FSEQ int NOT NULL DEFAULT 0;
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FSTATUS char(1) NOT NULL DEFAULT '1';
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FOFFICIALACCOUNT varchar(100);
ALTER TABLE T_MOB_PUBLISHKDWEIBOMENUDETAIL ADD COLUMN IF NOT EXISTS FAPPID varchar(100) NOT NULL DEFAULT '';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('MOB_PublishKDWeiboMenuDetail', 100, 'BOS', '1', '1',
'<FormMetadata><Id>MOB_PublishKDWeiboMenuDetail</Id><Name>公共号菜单明细</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>MOB_PublishKDWeiboMenuDetail</Id><Key>MOB_PublishKDWeiboMenuDetail</Key><Name>公共号菜单明细</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_MOB_PUBLISHKDWEIBOMENUDETAIL</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FMenuLevel</Id><Key>FMenuLevel</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMENULEVEL</FieldName><PropertyName>FMenuLevel</PropertyName></IntegerField>
<TextField><Id>FMenuType</Id><Key>FMenuType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMENUTYPE</FieldName><PropertyName>FMenuType</PropertyName></TextField>
<TextField><Id>FParentMenu</Id><Key>FParentMenu</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARENTMENU</FieldName><PropertyName>FParentMenu</PropertyName></TextField>
<TextField><Id>FName</Id><Key>FName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></TextField>
<TextField><Id>FUrl</Id><Key>FUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FURL</FieldName><PropertyName>FUrl</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>FSeq</PropertyName></IntegerField>
<TextField><Id>FStatus</Id><Key>FStatus</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTATUS</FieldName><PropertyName>FStatus</PropertyName></TextField>
<TextField><Id>FOfficialAccount</Id><Key>FOfficialAccount</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOFFICIALACCOUNT</FieldName><PropertyName>FOfficialAccount</PropertyName></TextField>
<TextField><Id>FAppId</Id><Key>FAppId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FAPPID</FieldName><PropertyName>FAppId</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>MOB_PublishKDWeiboMenuDetail</Id><Key>MOB_PublishKDWeiboMenuDetail</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('MOB_PublishKDWeiboMenuDetail', 2052, '公共号菜单明细') ON CONFLICT DO NOTHING;
