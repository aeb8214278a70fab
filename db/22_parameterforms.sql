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
