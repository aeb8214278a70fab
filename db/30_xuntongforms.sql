-- The parameter forms of the chat platform. The user-option form, SEC_User's parameter object, that its user map and UserService read (UserXunTongService.GetUserOperationConfig: whether phones are
-- encrypted), stored as the metadata service stores a form; its values live in the user parameters (T_BAS_USERPARAMETER).
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('Sec_UserOption', 200, 'BOS', '1', '1',
'<FormMetadata><Id>Sec_UserOption</Id><Name>用户选项</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>Sec_UserOption</Id><Key>Sec_UserOption</Key><Name>用户选项</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_USERPARAMETER</TableName></HeadEntity>
<CheckBoxField><Id>FUserPhoneEncry</Id><Key>FUserPhoneEncry</Key><Name>用户手机号加密</Name><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUserPhoneEncry</PropertyName></CheckBoxField>
<CheckBoxField><Id>FAddStaffToAddUser</Id><Key>FAddStaffToAddUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FAddStaffToAddUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FForbidStaffToForbidUser</Id><Key>FForbidStaffToForbidUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FForbidStaffToForbidUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FUpdateStaffToUpdateUser</Id><Key>FUpdateStaffToUpdateUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUpdateStaffToUpdateUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FUnForbidStaffToUnForbidUser</Id><Key>FUnForbidStaffToUnForbidUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FUnForbidStaffToUnForbidUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FNoSyncUserAmount</Id><Key>FNoSyncUserAmount</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FNoSyncUserAmount</PropertyName></CheckBoxField>
<CheckBoxField><Id>FNoAddNewRegUser</Id><Key>FNoAddNewRegUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FNoAddNewRegUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FRegForbiddenUser</Id><Key>FRegForbiddenUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FRegForbiddenUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FAutoRegUser</Id><Key>FAutoRegUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FAutoRegUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>fAutoSyncRegUser</Id><Key>fAutoSyncRegUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>fAutoSyncRegUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>fAutoSyncYZJUser</Id><Key>fAutoSyncYZJUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>fAutoSyncYZJUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FNoAddUserToYZJ</Id><Key>FNoAddUserToYZJ</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FNoAddUserToYZJ</PropertyName></CheckBoxField>
<CheckBoxField><Id>FAllowForbiddenUser</Id><Key>FAllowForbiddenUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FAllowForbiddenUser</PropertyName></CheckBoxField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>Sec_UserOption</Id><Key>Sec_UserOption</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('Sec_UserOption', 2052, '用户选项') ON CONFLICT DO NOTHING;

-- The chat platform's system parameters (BOS_XunTongConfig: team, keys, addresses and switches), read and saved through
-- ISystemParameterService; its values live in T_BAS_SYSPARAMETER.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_XunTongConfig', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_XunTongConfig</Id><Name>云之家集成配置</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_XunTongConfig</Id><Key>BOS_XunTongConfig</Key><Name>云之家集成配置</Name><ElementType>200</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_SYSPARAMETER</TableName></HeadEntity>
<TextField><Id>FEID</Id><Key>FEID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEID</PropertyName></TextField>
<TextField><Id>FEName</Id><Key>FEName</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEName</PropertyName></TextField>
<TextField><Id>FEmail</Id><Key>FEmail</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEmail</PropertyName></TextField>
<TextField><Id>FContacts</Id><Key>FContacts</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FContacts</PropertyName></TextField>
<TextField><Id>FMobileNumber</Id><Key>FMobileNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMobileNumber</PropertyName></TextField>
<TextField><Id>FConnectServerURL</Id><Key>FConnectServerURL</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FConnectServerURL</PropertyName></TextField>
<TextField><Id>FConnectContentType</Id><Key>FConnectContentType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FConnectContentType</PropertyName></TextField>
<TextField><Id>FMsgStatusServerUrl</Id><Key>FMsgStatusServerUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMsgStatusServerUrl</PropertyName></TextField>
<TextField><Id>FPushUrl</Id><Key>FPushUrl</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FPushUrl</PropertyName></TextField>
<TextField><Id>FCloudServiceHost</Id><Key>FCloudServiceHost</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FCloudServiceHost</PropertyName></TextField>
<TextField><Id>FDBID</Id><Key>FDBID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FDBID</PropertyName></TextField>
<TextField><Id>FCLIENTAPPKEY</Id><Key>FCLIENTAPPKEY</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FCLIENTAPPKEY</PropertyName></TextField>
<TextField><Id>FCLIENTAPPSECRET</Id><Key>FCLIENTAPPSECRET</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FCLIENTAPPSECRET</PropertyName></TextField>
<TextField><Id>FCLIENTID</Id><Key>FCLIENTID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FCLIENTID</PropertyName></TextField>
<TextField><Id>FGATEWAYAPPID</Id><Key>FGATEWAYAPPID</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FGATEWAYAPPID</PropertyName></TextField>
<TextField><Id>FGATEWAYAPPSECRET</Id><Key>FGATEWAYAPPSECRET</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FGATEWAYAPPSECRET</PropertyName></TextField>
<TextField><Id>FReadOnly</Id><Key>FReadOnly</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FReadOnly</PropertyName></TextField>
<TextField><Id>FReadAndWrite</Id><Key>FReadAndWrite</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FReadAndWrite</PropertyName></TextField>
<TextField><Id>FSingIn</Id><Key>FSingIn</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FSingIn</PropertyName></TextField>
<TextField><Id>FTimeHelp</Id><Key>FTimeHelp</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FTimeHelp</PropertyName></TextField>
<TextField><Id>FFileUpLoad</Id><Key>FFileUpLoad</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FFileUpLoad</PropertyName></TextField>
<TextField><Id>FMeeting</Id><Key>FMeeting</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FMeeting</PropertyName></TextField>
<TextField><Id>FLinkApp</Id><Key>FLinkApp</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FLinkApp</PropertyName></TextField>
<TextField><Id>FIMService</Id><Key>FIMService</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIMService</PropertyName></TextField>
<TextField><Id>FLinkspace</Id><Key>FLinkspace</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FLinkspace</PropertyName></TextField>
<TextField><Id>FSSOINFO</Id><Key>FSSOINFO</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FSSOINFO</PropertyName></TextField>
<TextField><Id>FKeyPath</Id><Key>FKeyPath</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FKeyPath</PropertyName></TextField>
<TextField><Id>FLocalServerDir</Id><Key>FLocalServerDir</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FLocalServerDir</PropertyName></TextField>
<TextField><Id>FSelSendLightAppMsg</Id><Key>FSelSendLightAppMsg</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FSelSendLightAppMsg</PropertyName></TextField>
<TextField><Id>FResendLightAppMsg</Id><Key>FResendLightAppMsg</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FResendLightAppMsg</PropertyName></TextField>
<CheckBoxField><Id>FEnabled</Id><Key>FEnabled</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FEnabled</PropertyName></CheckBoxField>
<CheckBoxField><Id>FScopeConflictIntersect</Id><Key>FScopeConflictIntersect</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FScopeConflictIntersect</PropertyName></CheckBoxField>
<CheckBoxField><Id>FScopeAllusersEnabled</Id><Key>FScopeAllusersEnabled</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FScopeAllusersEnabled</PropertyName></CheckBoxField>
<CheckBoxField><Id>FPushAllUser</Id><Key>FPushAllUser</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FPushAllUser</PropertyName></CheckBoxField>
<CheckBoxField><Id>FPushNotification</Id><Key>FPushNotification</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FPushNotification</PropertyName></CheckBoxField>
<CheckBoxField><Id>FIsPrivate</Id><Key>FIsPrivate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIsPrivate</PropertyName></CheckBoxField>
<CheckBoxField><Id>CKIsEncrpyt</Id><Key>CKIsEncrpyt</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>CKIsEncrpyt</PropertyName></CheckBoxField>
<CheckBoxField><Id>StartYZJUnifiedProc</Id><Key>StartYZJUnifiedProc</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>StartYZJUnifiedProc</PropertyName></CheckBoxField>
<CheckBoxField><Id>AgreetYZJUnifiedProc</Id><Key>AgreetYZJUnifiedProc</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>AgreetYZJUnifiedProc</PropertyName></CheckBoxField>
<CheckBoxField><Id>SendMsgToNotifyCenter</Id><Key>SendMsgToNotifyCenter</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>SendMsgToNotifyCenter</PropertyName></CheckBoxField>
<CheckBoxField><Id>FNotRebuildTransferUrl</Id><Key>FNotRebuildTransferUrl</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FNotRebuildTransferUrl</PropertyName></CheckBoxField>
<CheckBoxField><Id>TaskNotSendNotifyMsg</Id><Key>TaskNotSendNotifyMsg</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>TaskNotSendNotifyMsg</PropertyName></CheckBoxField>
<CheckBoxField><Id>FIsDefaultTeam</Id><Key>FIsDefaultTeam</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FIsDefaultTeam</PropertyName></CheckBoxField>
<IntegerField><Id>FYZJVersion</Id><Key>FYZJVersion</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FYZJVersion</PropertyName></IntegerField>
<IntegerField><Id>FLightAppMsgResendTimeLimit</Id><Key>FLightAppMsgResendTimeLimit</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><PropertyName>FLightAppMsgResendTimeLimit</PropertyName></IntegerField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_XunTongConfig</Id><Key>BOS_XunTongConfig</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_XunTongConfig', 2052, '云之家集成配置') ON CONFLICT DO NOTHING;
