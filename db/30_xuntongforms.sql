-- The user-option parameter form the chat platform's user map reads (UserXunTongService.GetUserOperationConfig: whether phones are
-- encrypted), stored as the metadata service stores a form; its values live in the user parameters (T_BAS_USERPARAMETER).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('Sec_UserOption', 400, 'BOS', '1', '1',
'<FormMetadata><Id>Sec_UserOption</Id><Name>用户选项</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>Sec_UserOption</Id><Key>Sec_UserOption</Key><Name>用户选项</Name><ElementType>400</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
<CheckBoxField><Id>FUserPhoneEncry</Id><Key>FUserPhoneEncry</Key><Name>用户手机号加密</Name><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUserPhoneEncry</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>Sec_UserOption</Id><Key>Sec_UserOption</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('Sec_UserOption', 2052, '用户选项') ON CONFLICT DO NOTHING;
