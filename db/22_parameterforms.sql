-- The platform's system-parameter form, in its plainest working form: the parameters the code reads from it
-- (KDConfigurationService upload whitelist and batch flex control, BaseDataSavePlugIn delayed allocation sync).
-- Its values are stored as XML in T_BAS_SYSPARAMETER; the form has no table of its own.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_PlatformConfig', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_PlatformConfig</Id><Name>平台参数</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BOS_PlatformConfig</Id><Key>BOS_PlatformConfig</Key><Name>平台参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
<TextField><Id>FUploadWhiteList</Id><Key>FUploadWhiteList</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>UploadWhiteList</PropertyName></TextField>
<IntegerField><Id>FIsEnableBatchControlFlex</Id><Key>FIsEnableBatchControlFlex</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>IsEnableBatchControlFlex</PropertyName></IntegerField>
<CheckBoxField><Id>FSyncAllocateDelay</Id><Key>FSyncAllocateDelay</Key><ElementType>8</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>SyncAllocateDelay</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_PlatformConfig</Id><Key>BOS_PlatformConfig</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_PlatformConfig', 2052, '平台参数') ON CONFLICT DO NOTHING;
-- The intelligence-data parameters: the intelligence service's and the visual-identity host's addresses and the cloud they were
-- found on (IntelligenceDataService, VisualIdentityService).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_IntelligenceDataSystemParam', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_IntelligenceDataSystemParam</Id><Name>智能数据参数</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BAS_IntelligenceDataSystemParam</Id><Key>BAS_IntelligenceDataSystemParam</Key><Name>智能数据参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
<TextField><Id>FIntelligenceUrl</Id><Key>FIntelligenceUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIntelligenceUrl</PropertyName></TextField>
<TextField><Id>FIntelligenceCloud</Id><Key>FIntelligenceCloud</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIntelligenceCloud</PropertyName></TextField>
<TextField><Id>FVisualIdentityUrl</Id><Key>FVisualIdentityUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FVisualIdentityUrl</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_IntelligenceDataSystemParam</Id><Key>BAS_IntelligenceDataSystemParam</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_IntelligenceDataSystemParam', 2052, '智能数据参数') ON CONFLICT DO NOTHING;
