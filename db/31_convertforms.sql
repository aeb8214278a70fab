-- The business-flow system parameters (BF_SystemParameter): tail differences, multi-language and failure tips of a conversion, why-no-data
-- notes, write-back logging and the months or days that history, backup and file moves keep; a parameter form, its values stored in T_BAS_SYSPARAMETER.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BF_SystemParameter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BF_SystemParameter</Id><Name>业务流程系统参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BF_SystemParameter</Id><Key>BF_SystemParameter</Key><Name>业务流程系统参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<CheckBoxField><Id>FEnableTailDiff</Id><Key>FEnableTailDiff</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEnableTailDiff</PropertyName></CheckBoxField>
<CheckBoxField><Id>FEnableMultiLangTake</Id><Key>FEnableMultiLangTake</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEnableMultiLangTake</PropertyName></CheckBoxField>
<CheckBoxField><Id>FTakeFailTip</Id><Key>FTakeFailTip</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FTakeFailTip</PropertyName></CheckBoxField>
<CheckBoxField><Id>FNotShowWhyNoData</Id><Key>FNotShowWhyNoData</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FNotShowWhyNoData</PropertyName></CheckBoxField>
<CheckBoxField><Id>FChkEnabled</Id><Key>FChkEnabled</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FChkEnabled</PropertyName></CheckBoxField>
<IntegerField><Id>FToHisMonth</Id><Key>FToHisMonth</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FToHisMonth</PropertyName></IntegerField>
<IntegerField><Id>FMonthToBK</Id><Key>FMonthToBK</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMonthToBK</PropertyName></IntegerField>
<IntegerField><Id>FMonthToFile</Id><Key>FMonthToFile</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMonthToFile</PropertyName></IntegerField>
<IntegerField><Id>FHoldDays</Id><Key>FHoldDays</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FHoldDays</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BF_SystemParameter</Id><Key>BF_SystemParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BF_SystemParameter', 2052, '业务流程系统参数') ON CONFLICT DO NOTHING;
-- The tax-combination switch (EnalbeTaxMixSystemParameter.ENABLEDTAXMIX) that the tax service of a conversion reads (TaxRuleService).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('EnalbeTaxMixSystemParameter', 200, 'BD', '1', '1',
'<FormMetadata><Id>EnalbeTaxMixSystemParameter</Id><Name>税组合参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BD</SubSystemId><BusinessInfo><Elements>
<Form><Id>EnalbeTaxMixSystemParameter</Id><Key>EnalbeTaxMixSystemParameter</Key><Name>税组合参数</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<CheckBoxField><Id>ENABLEDTAXMIX</Id><Key>ENABLEDTAXMIX</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>ENABLEDTAXMIX</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>EnalbeTaxMixSystemParameter</Id><Key>EnalbeTaxMixSystemParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('EnalbeTaxMixSystemParameter', 2052, '税组合参数') ON CONFLICT DO NOTHING;
