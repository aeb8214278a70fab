-- The H5 console's layouts as forms (IMainConsoleServer): a user's card layout (BOS_H5UserLayout: its groups of cards, each
-- group's cards as a sub-entry), stored as the metadata service stores a form, over the tables of 30_console.sql.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_H5UserLayout', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_H5UserLayout</Id><Name>H5用户布局</Name><ModelTypeId>400</ModelTypeId><BusinessInfo><Elements>
<Form><Id>BOS_H5UserLayout</Id><Key>BOS_H5UserLayout</Key><Name>H5用户布局</Name><ElementType>400</ElementType><PkFieldName>FID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_H5USERLAYOUT</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FUserId</Id><Key>FUserId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>FUserId</PropertyName><LookUpObjectID>SEC_User</LookUpObjectID></BaseDataField>
<TextField><Id>FLayoutNo</Id><Key>FLayoutNo</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLAYOUTNO</FieldName><PropertyName>LayoutNo</PropertyName></TextField>
<IntegerField><Id>FLayoutType</Id><Key>FLayoutType</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FLAYOUTTYPE</FieldName><PropertyName>LayoutType</PropertyName></IntegerField>
<EntryEntity><Id>BUSINESSGROUP</Id><Key>BUSINESSGROUP</Key><ElementType>35</ElementType><TableName>T_BAS_BUSINESSGROUP</TableName><EntryPkFieldName>FENTRYID</EntryPkFieldName></EntryEntity>
<IntegerField><Id>FGroupSeq</Id><Key>FGroupSeq</Key><ElementType>2</ElementType><EntityKey>BUSINESSGROUP</EntityKey><FieldName>FSEQ</FieldName><PropertyName>SEQ</PropertyName></IntegerField>
<SubEntryEntity><Id>CARDDETAIL</Id><Key>CARDDETAIL</Key><ElementType>60502</ElementType><TableName>T_BAS_CARDDETAIL</TableName><EntryPkFieldName>FDETAILID</EntryPkFieldName><ParentEntityKey>BUSINESSGROUP</ParentEntityKey></SubEntryEntity>
<IntegerField><Id>FCardSeq</Id><Key>FCardSeq</Key><ElementType>2</ElementType><EntityKey>CARDDETAIL</EntityKey><FieldName>FSEQ</FieldName><PropertyName>SEQ</PropertyName></IntegerField>
<BaseDataField><Id>FCardType</Id><Key>FCardType</Key><ElementType>13</ElementType><EntityKey>CARDDETAIL</EntityKey><FieldName>FCARDTYPE</FieldName><PropertyName>CardType</PropertyName></BaseDataField>
<TextField><Id>FParameter</Id><Key>FParameter</Key><ElementType>1</ElementType><EntityKey>CARDDETAIL</EntityKey><FieldName>FPARAMETER</FieldName><PropertyName>Parameter</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_H5UserLayout</Id><Key>BOS_H5UserLayout</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_H5UserLayout', 2052, 'H5用户布局') ON CONFLICT DO NOTHING;
