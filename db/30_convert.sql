-- Conversion (ConvertMetaDataService): the names of forms in every language, as the rule catalogue joins them.
CREATE OR REPLACE VIEW V_META_OBJECTTYPE_L AS SELECT FID, FLOCALEID, FNAME FROM T_META_OBJECTTYPE_L;
