-- The units of measure (BD_UNIT), their groups (BD_UNITGROUP) and a material's conversions between units (BD_MATERIALUNITCONVERT) that the
-- floating-conversion check reads (IFloadUnitConvertService.IsFloadUnitConvert), stored as the metadata service stores a form.
CREATE TABLE IF NOT EXISTS T_BD_UNIT (FUNITID bigint PRIMARY KEY);
ALTER TABLE T_BD_UNIT ADD COLUMN IF NOT EXISTS FNUMBER varchar(30);
ALTER TABLE T_BD_UNIT ADD COLUMN IF NOT EXISTS FUNITGROUPID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_UNIT ADD COLUMN IF NOT EXISTS FISBASEUNIT char(1) NOT NULL DEFAULT '0';
ALTER TABLE T_BD_UNIT ADD COLUMN IF NOT EXISTS FCONVERTTYPE char(1) NOT NULL DEFAULT '0';
-- The unit's precision, to which the ERP's unit conversion service rounds (ConvertService.GetDestUnitQtyByBaseQty).
ALTER TABLE T_BD_UNIT ADD COLUMN IF NOT EXISTS FPRECISION int NOT NULL DEFAULT 10;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_UNIT', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BD_UNIT</Id><Name>计量单位</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_UNIT</Id><Key>BD_UNIT</Key><Name>计量单位</Name><ElementType>400</ElementType><PkFieldName>FUNITID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_UNIT</TableName><EntryPkFieldName>FUNITID</EntryPkFieldName></HeadEntity>
<BaseDataField><Id>FUnitGroupId</Id><Key>FUnitGroupId</Key><ElementType>13</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FUNITGROUPID</FieldName><PropertyName>UnitGroupId</PropertyName></BaseDataField>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<CheckBoxField><Id>FIsBaseUnit</Id><Key>FIsBaseUnit</Key><ElementType>5</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FISBASEUNIT</FieldName><PropertyName>IsBaseUnit</PropertyName></CheckBoxField>
<TextField><Id>FConvertType</Id><Key>FConvertType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONVERTTYPE</FieldName><PropertyName>ConvertType</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_UNIT</Id><Key>BD_UNIT</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_UNIT', 2052, '计量单位') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BD_UNITGROUP (FUNITGROUPID bigint PRIMARY KEY);
ALTER TABLE T_BD_UNITGROUP ADD COLUMN IF NOT EXISTS FNUMBER varchar(30);
ALTER TABLE T_BD_UNITGROUP ADD COLUMN IF NOT EXISTS FBASEUNITNUMBER varchar(30);
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_UNITGROUP', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BD_UNITGROUP</Id><Name>计量单位组</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_UNITGROUP</Id><Key>BD_UNITGROUP</Key><Name>计量单位组</Name><ElementType>400</ElementType><PkFieldName>FUNITGROUPID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_UNITGROUP</TableName><EntryPkFieldName>FUNITGROUPID</EntryPkFieldName></HeadEntity>
<TextField><Id>FNumber</Id><Key>FNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNUMBER</FieldName><PropertyName>Number</PropertyName></TextField>
<TextField><Id>FBaseUnitNumber</Id><Key>FBaseUnitNumber</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FBASEUNITNUMBER</FieldName><PropertyName>BaseUnitNumber</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_UNITGROUP</Id><Key>BD_UNITGROUP</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_UNITGROUP', 2052, '计量单位组') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS T_BD_MATERIALUNITCONVERT (FUNITCONVERTID bigint PRIMARY KEY);
ALTER TABLE T_BD_MATERIALUNITCONVERT ADD COLUMN IF NOT EXISTS FMATERIALID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_MATERIALUNITCONVERT ADD COLUMN IF NOT EXISTS FCURRENTUNITID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_MATERIALUNITCONVERT ADD COLUMN IF NOT EXISTS FDESTUNITID bigint NOT NULL DEFAULT 0;
ALTER TABLE T_BD_MATERIALUNITCONVERT ADD COLUMN IF NOT EXISTS FCONVERTTYPE char(1) NOT NULL DEFAULT '0';
-- The rate the ERP's unit conversion service reads (ConvertService's quantity conversions): 1 current unit = numerator / denominator base units.
ALTER TABLE T_BD_MATERIALUNITCONVERT ADD COLUMN IF NOT EXISTS FCONVERTNUMERATOR decimal(23,10) NOT NULL DEFAULT 1;
ALTER TABLE T_BD_MATERIALUNITCONVERT ADD COLUMN IF NOT EXISTS FCONVERTDENOMINATOR decimal(23,10) NOT NULL DEFAULT 1;
INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('BD_MATERIALUNITCONVERT', 400, 'BOS', '1', '1',
'<FormMetadata><Id>BD_MATERIALUNITCONVERT</Id><Name>物料单位换算</Name><ModelTypeId>400</ModelTypeId><SubSystemId>BOS</SubSystemId><BusinessInfo><Elements>
<Form><Id>BD_MATERIALUNITCONVERT</Id><Key>BD_MATERIALUNITCONVERT</Key><Name>物料单位换算</Name><ElementType>400</ElementType><PkFieldName>FUNITCONVERTID</PkFieldName></Form>
<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_BD_MATERIALUNITCONVERT</TableName><EntryPkFieldName>FUNITCONVERTID</EntryPkFieldName></HeadEntity>
<IntegerField><Id>FMaterialId</Id><Key>FMaterialId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FMATERIALID</FieldName><PropertyName>MaterialId</PropertyName></IntegerField>
<IntegerField><Id>FCurrentUnitId</Id><Key>FCurrentUnitId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCURRENTUNITID</FieldName><PropertyName>CurrentUnitId</PropertyName></IntegerField>
<IntegerField><Id>FDestUnitId</Id><Key>FDestUnitId</Key><ElementType>2</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FDESTUNITID</FieldName><PropertyName>DestUnitId</PropertyName></IntegerField>
<TextField><Id>FConvertType</Id><Key>FConvertType</Key><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FCONVERTTYPE</FieldName><PropertyName>ConvertType</PropertyName></TextField>
</Elements></BusinessInfo>
<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><FormAppearance><Id>BD_MATERIALUNITCONVERT</Id><Key>BD_MATERIALUNITCONVERT</Key><ElementType>400</ElementType></FormAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>')
ON CONFLICT DO NOTHING;
INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('BD_MATERIALUNITCONVERT', 2052, '物料单位换算') ON CONFLICT DO NOTHING;
