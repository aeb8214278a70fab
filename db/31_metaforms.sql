-- The forms whose data rules narrow the object-type lists (ObjectTypeDataRuleRepository): the metadata design objects (BOS_IDE)
-- and the print templates (BOS_Note), both rows of T_META_OBJECTTYPE, stored as the metadata service stores a form.
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML)
SELECT v.FID, 200, 'BOS', '1', '1', 0, '<FormMetadata><Id>' || v.FID || '</Id><Name>' || v.FNAME || '</Name><ModelTypeId>200</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>' || v.FID || '</Id><Key>' || v.FID || '</Key><Name>' || v.FNAME || '</Name><ElementType>200</ElementType><PkFieldName>FID</PkFieldName><PkFieldType>String</PkFieldType></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><Name>' || v.FNAME || '</Name><ElementType>34</ElementType><TableName>T_META_OBJECTTYPE</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>' || v.FID || '</Id><Key>' || v.FID || '</Key><ElementType>200</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>'
FROM (VALUES ('BOS_IDE', '元数据'), ('BOS_Note', '套打模板')) AS v(FID, FNAME)
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BOS_IDE', 2052, '元数据'), ('BOS_Note', 2052, '套打模板') ON CONFLICT DO NOTHING;
