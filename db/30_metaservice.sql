-- Metadata service plug-ins: the number of a base-data type, by which a base-data form reads its strategy type (BaseMetaServicePlugIn).
ALTER TABLE T_META_BASEDATATYPE ADD COLUMN IF NOT EXISTS FNUMBER varchar(100);
