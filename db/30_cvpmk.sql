-- CvpMkService: masking rules (header, entry, setting).
CREATE TABLE IF NOT EXISTS T_BOS_CvpMkRule (FID varchar(36), FCVPMKTYPE varchar(36), FDOCUMENTSTATUS char(1));
CREATE TABLE IF NOT EXISTS T_BOS_CvpMkRuleEntry (FENTRYID varchar(36), FID varchar(36), FCVPMKRULESET varchar(36));
CREATE TABLE IF NOT EXISTS T_BOS_CvpMkRuleSetting (FID varchar(36), FISSYSPRESET char(1), FCVPMKMODE varchar(20), FRULE varchar(500));
