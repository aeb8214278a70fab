-- The WeChat user-binding form (BOS_WXUser) that IUserWeiXinService reads and saves bindings through, on T_BAS_WXUSERMAP,
-- stored as the metadata service stores a form.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_WXUser', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_WXUser</Id><Name>微信用户绑定</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_WXUser</Id><Key>BOS_WXUser</Key><Name>微信用户绑定</Name><ElementType>100</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_WXUSERMAP</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FAccID</Id><Key>FAccID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FACCID</FieldName><PropertyName>FAccID</PropertyName></TextField>
<TextField><Id>FBussId</Id><Key>FBussId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBUSSID</FieldName><PropertyName>FBussId</PropertyName></TextField>
<TextField><Id>FOpenID</Id><Key>FOpenID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOPENID</FieldName><PropertyName>FOpenID</PropertyName></TextField>
<IntegerField><Id>FUserId</Id><Key>FUserId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_WXUser</Id><Key>BOS_WXUser</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_WXUser', 2052, '微信用户绑定') ON CONFLICT DO NOTHING;
