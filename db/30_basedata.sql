-- Assistant data entries, base-data control policy target organisations, uncommon characters and log backups
-- (AssistantDataService, BaseDataControlPolicyService, AcronymService, LogClearService).
CREATE TABLE IF NOT EXISTS T_BAS_ASSISTANTDATAENTRY (
    FENTRYID varchar(36) PRIMARY KEY, FID varchar(36), FNUMBER varchar(100), FFORBIDSTATUS char(1) DEFAULT 'A');
CREATE TABLE IF NOT EXISTS T_ORG_BDCtrlTOrgEntry (
    FTARGETORGENTRYID varchar(36) PRIMARY KEY, FPOLICYID varchar(36), FTARGETORGID integer, FISFORBIDDEN char(1));
CREATE TABLE IF NOT EXISTS T_ORG_BDCtrlPropEntry (
    FPROPENTRYID varchar(36) PRIMARY KEY, FTARGETORGENTRYID varchar(36), FKEY varchar(100), FCONTROLTYPEID integer,
    FDEFAULTVALUE varchar(255), FLOCKED char(1));
CREATE TABLE IF NOT EXISTS T_BAS_ACRONYM (FCHINESE varchar(10), FACRONYM varchar(10));
CREATE TABLE IF NOT EXISTS T_BAS_BackupFile (FID varchar(36) PRIMARY KEY, FFILEID varchar(100));
