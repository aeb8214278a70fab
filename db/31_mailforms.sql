-- The mail servers (BAS_MAILSERVER, a base-data form with its look-up object) and the users' mail accounts (BAS_MAILACCOUNTSETTING) that
-- SendMailService and the mail alert channel load: an account refers to its sending server, loaded with the server's settings.
ALTER TABLE T_BAS_MAILACCOUNT ADD COLUMN IF NOT EXISTS FACCOUNT varchar(255);
ALTER TABLE T_BAS_MAILACCOUNT ADD COLUMN IF NOT EXISTS FUSERNAME varchar(255);
ALTER TABLE T_BAS_MAILACCOUNT ADD COLUMN IF NOT EXISTS FPASSWORD varchar(255);
ALTER TABLE T_BAS_MAILACCOUNT ADD COLUMN IF NOT EXISTS FSENDMAILSERVER varchar(36);
INSERT INTO T_META_LOOKUPCLASS (FFORMID, FID, FTABLENAME, FPKFIELDNAME, FPKFIELDTYPE, FNUMBERFIELDNAME, FNAMEFIELDNAME) VALUES
 ('BAS_MAILSERVER', 'BAS_MAILSERVER', 'T_BAS_MAILSERVER', 'FID', 0, 'FMAILSERVER', '')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BAS_MAILSERVER', 400, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BAS_MAILSERVER</Id><Name>邮件服务器</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_MAILSERVER</Id><Key>BAS_MAILSERVER</Key><Name>邮件服务器</Name><ElementType>400</ElementType><SubsysId>BOS</SubsysId><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_MAILSERVER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<TextField><Id>FMailServer</Id><Key>FMailServer</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMAILSERVER</FieldName><PropertyName>FMailServer</PropertyName></TextField>
<TextField><Id>FSMTPPort</Id><Key>FSMTPPort</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSMTPPORT</FieldName><PropertyName>FSMTPPort</PropertyName></TextField>
<CheckBoxField><Id>FSSL</Id><Key>FSSL</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSSL</FieldName><PropertyName>FSSL</PropertyName></CheckBoxField>
<CheckBoxField><Id>FSTDSSL</Id><Key>FSTDSSL</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSTDSSL</FieldName><PropertyName>FSTDSSL</PropertyName></CheckBoxField>
<IntegerField><Id>FEmailSendType</Id><Key>FEmailSendType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEMAILSENDTYPE</FieldName><PropertyName>FEmailSendType</PropertyName></IntegerField>
<IntegerField><Id>FMessageType</Id><Key>FMessageType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMESSAGETYPE</FieldName><PropertyName>FMessageType</PropertyName></IntegerField>
<TextField><Id>FParameters</Id><Key>FParameters</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPARAMETERS</FieldName><PropertyName>FParameters</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_MAILSERVER</Id><Key>BAS_MAILSERVER</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BAS_MAILSERVER', 2052, '邮件服务器', NULL) ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('BAS_MAILACCOUNTSETTING', 400, 'BOS', '1', '1', 0,
'<FormMetadata><Id>BAS_MAILACCOUNTSETTING</Id><Name>邮箱设置</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BAS_MAILACCOUNTSETTING</Id><Key>BAS_MAILACCOUNTSETTING</Key><Name>邮箱设置</Name><ElementType>400</ElementType><SubsysId>BOS</SubsysId><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_MAILACCOUNT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<UserField><Id>FUserId</Id><Key>FUserId</Key><ElementType>15</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName></UserField>
<TextField><Id>FAccount</Id><Key>FAccount</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FACCOUNT</FieldName><PropertyName>FAccount</PropertyName></TextField>
<TextField><Id>FEmailAddress</Id><Key>FEmailAddress</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FEMAILADDRESS</FieldName><PropertyName>FEmailAddress</PropertyName></TextField>
<TextField><Id>FUserName</Id><Key>FUserName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERNAME</FieldName><PropertyName>FUserName</PropertyName></TextField>
<TextField><Id>FPassword</Id><Key>FPassword</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPASSWORD</FieldName><PropertyName>FPassword</PropertyName></TextField>
<BaseDataField><Id>FSendMailServer</Id><Key>FSendMailServer</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSENDMAILSERVER</FieldName><PropertyName>FSendMailServer</PropertyName><LookUpObjectID>BAS_MAILSERVER</LookUpObjectID><RefPropertyKeys><RefPropertyElement><Id>FMailServer</Id><Key>FMailServer</Key></RefPropertyElement><RefPropertyElement><Id>FSMTPPort</Id><Key>FSMTPPort</Key></RefPropertyElement><RefPropertyElement><Id>FSSL</Id><Key>FSSL</Key></RefPropertyElement><RefPropertyElement><Id>FSTDSSL</Id><Key>FSTDSSL</Key></RefPropertyElement><RefPropertyElement><Id>FEmailSendType</Id><Key>FEmailSendType</Key></RefPropertyElement><RefPropertyElement><Id>FMessageType</Id><Key>FMessageType</Key></RefPropertyElement><RefPropertyElement><Id>FParameters</Id><Key>FParameters</Key></RefPropertyElement></RefPropertyKeys></BaseDataField>
<CheckBoxField><Id>FIsDefault</Id><Key>FIsDefault</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>FIsDefault</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BAS_MAILACCOUNTSETTING</Id><Key>BAS_MAILACCOUNTSETTING</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('BAS_MAILACCOUNTSETTING', 2052, '邮箱设置', NULL) ON CONFLICT DO NOTHING;
