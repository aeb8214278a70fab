-- Forms the console, chart, filter-scheme and parameter services load by id, in their plainest working form: the fields
-- their code reads and writes, stored as the metadata service stores a form.
-- The sub-systems (IBusinessDataService.GetConsoleSubSystem, NetworkCtrlService): each reads as a SubSystem with its name.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_SubSystem', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_SubSystem</Id><Name>子系统</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_SubSystem</Id><Key>BOS_SubSystem</Key><Name>子系统</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType><NameFieldKey>FName</NameFieldKey></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_META_SUBSYSTEM</TableName><EntryPkFieldName>FID</EntryPkFieldName><DataEntityClass>Kingdee.BOS.Core.Metadata.SystemElement.SubSystem,Kingdee.BOS.Stubs</DataEntityClass></HeadEntity>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_SubSystem</Id><Key>BOS_SubSystem</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_SubSystem', 2052, '子系统') ON CONFLICT DO NOTHING;
-- A user's home-page charts (IBusinessChartService): the data source form, the fields and ranges the chart draws, its name and owner.
ALTER TABLE T_BAS_BUSINESSCHART ADD COLUMN IF NOT EXISTS FDATARANGEMULVALUE varchar(255);
ALTER TABLE T_BAS_BUSINESSCHART ADD COLUMN IF NOT EXISTS FCREATEDATE timestamp;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_BUSINESSCHART', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_BUSINESSCHART</Id><Name>业务图表</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_BUSINESSCHART</Id><Key>BOS_BUSINESSCHART</Key><Name>业务图表</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_BUSINESSCHART</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FDataSourceObject</Id><Key>FDataSourceObject</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATASOURCEOBJECT</FieldName><PropertyName>FDATASOURCEOBJECT</PropertyName><LookUpObject><Id>BOS_ObjectType</Id><FormId>BOS_ObjectType</FormId><TableName>T_META_OBJECTTYPE</TableName><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></LookUpObject></BaseDataField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>FName</PropertyName></MultiLangTextField>
<TextField><Id>FXFieldKey</Id><Key>FXFieldKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FXFIELDKEY</FieldName><PropertyName>FXFIELDKEY</PropertyName></TextField>
<TextField><Id>FYFieldKey</Id><Key>FYFieldKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FYFIELDKEY</FieldName><PropertyName>FYFIELDKEY</PropertyName></TextField>
<TextField><Id>FGatherStatusFieldKey</Id><Key>FGatherStatusFieldKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FGATHERSTATUSFIELDKEY</FieldName><PropertyName>FGATHERSTATUSFIELDKEY</PropertyName></TextField>
<TextField><Id>FGatherTimeFieldKey</Id><Key>FGatherTimeFieldKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FGATHERTIMEFIELDKEY</FieldName><PropertyName>FGATHERTIMEFIELDKEY</PropertyName></TextField>
<TextField><Id>FChartType</Id><Key>FChartType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCHARTTYPE</FieldName><PropertyName>FCHARTTYPE</PropertyName></TextField>
<TextField><Id>FGatherType</Id><Key>FGatherType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FGATHERTYPE</FieldName><PropertyName>FGATHERTYPE</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>FSEQ</PropertyName></IntegerField>
<TextField><Id>FTimeRangeKey</Id><Key>FTimeRangeKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIMERANGEKEY</FieldName><PropertyName>FTIMERANGEKEY</PropertyName></TextField>
<DateTimeField><Id>FTimeRangeStart</Id><Key>FTimeRangeStart</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIMERANGESTART</FieldName><PropertyName>FTIMERANGESTART</PropertyName></DateTimeField>
<DateTimeField><Id>FTimeRangeEnd</Id><Key>FTimeRangeEnd</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FTIMERANGEEND</FieldName><PropertyName>FTIMERANGEEND</PropertyName></DateTimeField>
<TextField><Id>FDataRangeKey</Id><Key>FDataRangeKey</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATARANGEKEY</FieldName><PropertyName>FDATARANGEKEY</PropertyName></TextField>
<TextField><Id>FDataRangeValue</Id><Key>FDataRangeValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATARANGEVALUE</FieldName><PropertyName>FDATARANGEVALUE</PropertyName></TextField>
<TextField><Id>FDataRangeMulValue</Id><Key>FDataRangeMulValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDATARANGEMULVALUE</FieldName><PropertyName>FDATARANGEMulVALUE</PropertyName></TextField>
<TextField><Id>FEntitySelectValue</Id><Key>FEntitySelectValue</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FENTITYSELECTVALUE</FieldName><PropertyName>FENTITYSELECTVALUE</PropertyName></TextField>
<TextField><Id>FFilterId</Id><Key>FFilterId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFILTERID</FieldName><PropertyName>FFILTERID</PropertyName></TextField>
<TextField><Id>FIsDefault</Id><Key>FIsDefault</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISDEFAULT</FieldName><PropertyName>FISDEFAULT</PropertyName></TextField>
<CheckBoxField><Id>FIsPublic</Id><Key>FIsPublic</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISPUBLIC</FieldName><PropertyName>FISPUBLIC</PropertyName></CheckBoxField>
<BaseDataField><Id>FCreatorId</Id><Key>FCreatorId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATORID</FieldName><PropertyName>FCreatorid</PropertyName></BaseDataField>
<DateTimeField><Id>FCreateDate</Id><Key>FCreateDate</Key><ElementType>4</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCREATEDATE</FieldName><PropertyName>FCREATEDATE</PropertyName></DateTimeField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_BUSINESSCHART</Id><Key>BOS_BUSINESSCHART</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_BUSINESSCHART', 2052, '业务图表') ON CONFLICT DO NOTHING;
-- The filter schemes a user publishes as quick views (ICommonFilterService.PublishScheme, DeleteScheme; the H5 data cards).
ALTER TABLE T_BAS_QUICKVIEWSCHEME_L ADD COLUMN IF NOT EXISTS FLOCALEID int NOT NULL DEFAULT 2052;
ALTER TABLE T_BAS_QUICKVIEWSCHEME_L ADD COLUMN IF NOT EXISTS FNAME varchar(255);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_QuickViewScheme', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_QuickViewScheme</Id><Name>快捷查看方案</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_QuickViewScheme</Id><Key>BOS_QuickViewScheme</Key><Name>快捷查看方案</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_QUICKVIEWSCHEME</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FFormId</Id><Key>FFormId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FFORMID</FieldName><PropertyName>FormId</PropertyName></BaseDataField>
<BaseDataField><Id>FUserID</Id><Key>FUserID</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUSERID</FieldName><PropertyName>UserID</PropertyName></BaseDataField>
<MultiLangTextField><Id>FName</Id><Key>FName</Key><ElementType>7</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNAME</FieldName><PropertyName>Name</PropertyName></MultiLangTextField>
<TextField><Id>FSchemeId</Id><Key>FSchemeId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSCHEMEID</FieldName><PropertyName>SchemeId</PropertyName></TextField>
<IntegerField><Id>FSeq</Id><Key>FSeq</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FSEQ</FieldName><PropertyName>Seq</PropertyName></IntegerField>
<CheckBoxField><Id>FIsH5DataCard</Id><Key>FIsH5DataCard</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISH5DATACARD</FieldName><PropertyName>FISH5DataCard</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_QuickViewScheme</Id><Key>BOS_QuickViewScheme</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_QuickViewScheme', 2052, '快捷查看方案') ON CONFLICT DO NOTHING;
-- The released parameter forms (ISystemParameterService.InitParametersByAcctBook starts a new account book from those kept by book).
CREATE TABLE IF NOT EXISTS T_BAS_RELEASEPARAMETER (FID varchar(36) PRIMARY KEY);
ALTER TABLE T_BAS_RELEASEPARAMETER ADD COLUMN IF NOT EXISTS FOBJECTTYPEID varchar(100);
ALTER TABLE T_BAS_RELEASEPARAMETER ADD COLUMN IF NOT EXISTS FPUBCLASSID varchar(100);
ALTER TABLE T_BAS_RELEASEPARAMETER ADD COLUMN IF NOT EXISTS FISACCTBOOK char(1) NOT NULL DEFAULT '0';
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_ReleaseParameter', 200, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_ReleaseParameter</Id><Name>发布参数</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_ReleaseParameter</Id><Key>BOS_ReleaseParameter</Key><Name>发布参数</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BAS_RELEASEPARAMETER</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FObjectTypeId</Id><Key>FObjectTypeId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FOBJECTTYPEID</FieldName><PropertyName>ObjectTypeId</PropertyName></BaseDataField>
<TextField><Id>FPubClassId</Id><Key>FPubClassId</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FPUBCLASSID</FieldName><PropertyName>PubClassId</PropertyName></TextField>
<CheckBoxField><Id>FIsAcctBook</Id><Key>FIsAcctBook</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISACCTBOOK</FieldName><PropertyName>IsAcctBook</PropertyName></CheckBoxField>
</Elements></BusinessInfo><LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_ReleaseParameter</Id><Key>BOS_ReleaseParameter</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_ReleaseParameter', 2052, '发布参数') ON CONFLICT DO NOTHING;
