-- Parameter forms that the code reads beside those of 21_forms.sql.
-- The intelligence-data parameters: the intelligence service's and the visual-identity host's addresses and the cloud they were
-- found on (IntelligenceDataService, VisualIdentityService).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BAS_IntelligenceDataSystemParam', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BAS_IntelligenceDataSystemParam</Id><Name>智能数据参数</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BAS_IntelligenceDataSystemParam</Id><Key>BAS_IntelligenceDataSystemParam</Key><Name>智能数据参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName></HeadEntity>
<TextField><Id>FIntelligenceUrl</Id><Key>FIntelligenceUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIntelligenceUrl</PropertyName></TextField>
<TextField><Id>FIntelligenceCloud</Id><Key>FIntelligenceCloud</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIntelligenceCloud</PropertyName></TextField>
<TextField><Id>FVisualIdentityUrl</Id><Key>FVisualIdentityUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FVisualIdentityUrl</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_IntelligenceDataSystemParam</Id><Key>BAS_IntelligenceDataSystemParam</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BAS_IntelligenceDataSystemParam', 2052, '智能数据参数') ON CONFLICT DO NOTHING;
-- The base-data types and their control strategy (BaseDataService.GetBaseDataPolicyType), on T_META_BASEDATATYPE.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('META_BaseDataType', 200, 'BOS', '1', '1',
'<FormMetadata><Id>META_BaseDataType</Id><Name>基础资料类型</Name><ModelTypeId>200</ModelTypeId><BusinessInfo><Elements>
<Form><Id>META_BaseDataType</Id><Key>META_BaseDataType</Key><Name>基础资料类型</Name><ElementType>200</ElementType><PkFieldName>FBASEDATATYPEID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_BASEDATATYPE</TableName><EntryPkFieldName>FBASEDATATYPEID</EntryPkFieldName></HeadEntity>
<TextField><Id>FStrategyType</Id><Key>FStrategyType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTRATEGYTYPE</FieldName><PropertyName>StrategyType</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>META_BaseDataType</Id><Key>META_BaseDataType</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('META_BaseDataType', 2052, '基础资料类型') ON CONFLICT DO NOTHING;
