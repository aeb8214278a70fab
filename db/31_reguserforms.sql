-- The registered-user sync log (SEC_RegUserSyncLog) that UserService.SaveRegUserLog saves one row to per step of a licence
-- sync, stored as the metadata service stores a form; its table name is chosen, the code names none.
CREATE TABLE IF NOT EXISTS T_SEC_REGUSERSYNCLOG (FID bigint PRIMARY KEY);
ALTER TABLE T_SEC_REGUSERSYNCLOG ADD COLUMN IF NOT EXISTS FUSERID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_SEC_REGUSERSYNCLOG ADD COLUMN IF NOT EXISTS FDATETIME timestamp;
ALTER TABLE T_SEC_REGUSERSYNCLOG ADD COLUMN IF NOT EXISTS FOPERATENAME varchar(100);
ALTER TABLE T_SEC_REGUSERSYNCLOG ADD COLUMN IF NOT EXISTS FREGUSERNAME varchar(255);
ALTER TABLE T_SEC_REGUSERSYNCLOG ADD COLUMN IF NOT EXISTS FOPERATERESULT varchar(20);
ALTER TABLE T_SEC_REGUSERSYNCLOG ADD COLUMN IF NOT EXISTS FDESCRIPTION varchar(500);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('SEC_RegUserSyncLog', 400, 'BOS', '1', '1',
'<FormMetadata><Id>SEC_RegUserSyncLog</Id><Name>注册用户同步日志</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>SEC_RegUserSyncLog</Id><Key>SEC_RegUserSyncLog</Key><Name>注册用户同步日志</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_SEC_REGUSERSYNCLOG</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FUserId</Id><Key>FUserId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName></BaseDataField>
<DateTimeField><Id>FDatetime</Id><Key>FDatetime</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATETIME</FieldName><PropertyName>FDatetime</PropertyName></DateTimeField>
<TextField><Id>FOperateName</Id><Key>FOperateName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOPERATENAME</FieldName><PropertyName>FOperateName</PropertyName></TextField>
<TextField><Id>FRegUserName</Id><Key>FRegUserName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FREGUSERNAME</FieldName><PropertyName>FRegUserName</PropertyName></TextField>
<TextField><Id>FOperateResult</Id><Key>FOperateResult</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOPERATERESULT</FieldName><PropertyName>FOperateResult</PropertyName></TextField>
<TextField><Id>FDescription</Id><Key>FDescription</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESCRIPTION</FieldName><PropertyName>FDescription</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>SEC_RegUserSyncLog</Id><Key>SEC_RegUserSyncLog</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('SEC_RegUserSyncLog', 2052, '注册用户同步日志') ON CONFLICT DO NOTHING;
