-- The list form (BOS_List) that ListDataService.GetListRowCount opens a form's list with: the page of the web client's list, with no data
-- of its own, stored as the metadata service stores a form.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BOS_List', 100, 'BOS', '1', '1',
'<FormMetadata><Id>BOS_List</Id><Name>列表</Name><ModelTypeId>100</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BOS_List</Id><Key>BOS_List</Key><Name>列表</Name><ElementType>100</ElementType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType></HeadEntity>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BOS_List</Id><Key>BOS_List</Key><ElementType>100</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_List', 2052, '列表') ON CONFLICT DO NOTHING;
