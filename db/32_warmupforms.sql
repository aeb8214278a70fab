-- The forms the server's warm-up loads (IApplicationInitializationService: its metadata step and the H5 console's), each a form
-- with its head entity, as the warm-up reads no more of them; the multi-organisation switch also with the parameter
-- OrganizationService.SetContextMultiOrgProperty reads. And the logins the permission step reads (users seen in the last day).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_HtmlConsole', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_HtmlConsole</Id><Name>电脑版桌面</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_HtmlConsole</Id><Key>BOS_HtmlConsole</Key><Name>电脑版桌面</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_HtmlConsole</Id><Key>BOS_HtmlConsole</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_HtmlConsole', 2052, '电脑版桌面') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_HtmlConsoleMain', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_HtmlConsoleMain</Id><Name>桌面主页</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_HtmlConsoleMain</Id><Key>BOS_HtmlConsoleMain</Key><Name>桌面主页</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_HtmlConsoleMain</Id><Key>BOS_HtmlConsoleMain</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_HtmlConsoleMain', 2052, '桌面主页') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_HtmlConsoleMainFooter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_HtmlConsoleMainFooter</Id><Name>桌面页脚</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_HtmlConsoleMainFooter</Id><Key>BOS_HtmlConsoleMainFooter</Key><Name>桌面页脚</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_HtmlConsoleMainFooter</Id><Key>BOS_HtmlConsoleMainFooter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_HtmlConsoleMainFooter', 2052, '桌面页脚') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_MainSystemMenuCard', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_MainSystemMenuCard</Id><Name>系统菜单卡片</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_MainSystemMenuCard</Id><Key>BOS_MainSystemMenuCard</Key><Name>系统菜单卡片</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_MainSystemMenuCard</Id><Key>BOS_MainSystemMenuCard</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_MainSystemMenuCard', 2052, '系统菜单卡片') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_INFOFLOWLAYOUTPANEL_CARD', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_INFOFLOWLAYOUTPANEL_CARD</Id><Name>信息流卡片</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_INFOFLOWLAYOUTPANEL_CARD</Id><Key>BOS_INFOFLOWLAYOUTPANEL_CARD</Key><Name>信息流卡片</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_INFOFLOWLAYOUTPANEL_CARD</Id><Key>BOS_INFOFLOWLAYOUTPANEL_CARD</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_INFOFLOWLAYOUTPANEL_CARD', 2052, '信息流卡片') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_INFOFLOWLAYOUTPANEL_SMARTCARD', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_INFOFLOWLAYOUTPANEL_SMARTCARD</Id><Name>信息流智能卡片</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_INFOFLOWLAYOUTPANEL_SMARTCARD</Id><Key>BOS_INFOFLOWLAYOUTPANEL_SMARTCARD</Key><Name>信息流智能卡片</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_INFOFLOWLAYOUTPANEL_SMARTCARD</Id><Key>BOS_INFOFLOWLAYOUTPANEL_SMARTCARD</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_INFOFLOWLAYOUTPANEL_SMARTCARD', 2052, '信息流智能卡片') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('SEC_KDRoles', 200, 'BOS', '1', '1',
'<FormMetadata><Id>SEC_KDRoles</Id><Name>角色</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>SEC_KDRoles</Id><Key>SEC_KDRoles</Key><Name>角色</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>SEC_KDRoles</Id><Key>SEC_KDRoles</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('SEC_KDRoles', 2052, '角色') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('WF_ProcManager', 200, 'BOS', '1', '1',
'<FormMetadata><Id>WF_ProcManager</Id><Name>流程管理</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>WF_ProcManager</Id><Key>WF_ProcManager</Key><Name>流程管理</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>WF_ProcManager</Id><Key>WF_ProcManager</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('WF_ProcManager', 2052, '流程管理') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_StandardFilter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_StandardFilter</Id><Name>标准过滤</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_StandardFilter</Id><Key>BOS_StandardFilter</Key><Name>标准过滤</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_StandardFilter</Id><Key>BOS_StandardFilter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_StandardFilter', 2052, '标准过滤') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BillUserParameter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BillUserParameter</Id><Name>单据用户参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BillUserParameter</Id><Key>BOS_BillUserParameter</Key><Name>单据用户参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_USERPARAMETER</TableName></HeadEntity>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BillUserParameter</Id><Key>BOS_BillUserParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BillUserParameter', 2052, '单据用户参数') ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('Org_StartMultiOrg', 200, 'BOS', '1', '1',
'<FormMetadata><Id>Org_StartMultiOrg</Id><Name>启用多组织</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>Org_StartMultiOrg</Id><Key>Org_StartMultiOrg</Key><Name>启用多组织</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<CheckBoxField><Id>FStartMultiOrg</Id><Key>FStartMultiOrg</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>StartMultiOrg</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>Org_StartMultiOrg</Id><Key>Org_StartMultiOrg</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('Org_StartMultiOrg', 2052, '启用多组织') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_SEC_USERLOGINSITUATION (FUSERID bigint NOT NULL DEFAULT 0);
ALTER TABLE T_SEC_USERLOGINSITUATION ADD COLUMN IF NOT EXISTS FDATETIME timestamp;
