-- Forms of the base services (platform settings, field encryption and masking, network control, tax, attachments), in their plainest
-- working form: the entities, fields and operations the code reads, stored as the metadata service stores a form.
-- The base-platform parameters (BasePlatService, UserService's watermark, the main console's item width); values live in T_BAS_SYSPARAMETER.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_BasePlatform', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BD_BasePlatform</Id><Name>基础平台参数</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BD_BasePlatform</Id><Key>BD_BasePlatform</Key><Name>基础平台参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FUserPicType</Id><Key>FUserPicType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUserPicType</PropertyName></TextField>
<CheckBoxField><Id>FCloseIndividuation</Id><Key>FCloseIndividuation</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FCloseIndividuation</PropertyName></CheckBoxField>
<CheckBoxField><Id>FIsEnabledForbidOrgQuery</Id><Key>FIsEnabledForbidOrgQuery</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIsEnabledForbidOrgQuery</PropertyName></CheckBoxField>
<CheckBoxField><Id>FStartOnlyAdminLogin</Id><Key>FStartOnlyAdminLogin</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FStartOnlyAdminLogin</PropertyName></CheckBoxField>
<CheckBoxField><Id>StartWatermark</Id><Key>StartWatermark</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>StartWatermark</PropertyName></CheckBoxField>
<IntegerField><Id>Opacity</Id><Key>Opacity</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>Opacity</PropertyName></IntegerField>
<TextField><Id>WatermarkContentId</Id><Key>WatermarkContentId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>WatermarkContentId</PropertyName></TextField>
<IntegerField><Id>FMainSystemItemMaxWidth</Id><Key>FMainSystemItemMaxWidth</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMainSystemItemMaxWidth</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_BasePlatform</Id><Key>BD_BasePlatform</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_BasePlatform', 2052, '基础平台参数') ON CONFLICT DO NOTHING;
