-- Schedule messages and the workflow write-back log, cleared by the ClearScheduleMsg task.
CREATE TABLE IF NOT EXISTS T_BAS_SCHEDULEMSG (
    FMSGID VARCHAR(36) NOT NULL PRIMARY KEY,
    FSCHEDULETYPEID VARCHAR(100) NOT NULL DEFAULT '',
    FSCHEDULENAME VARCHAR(255),
    FMSGTYPE VARCHAR(100),
    FMSGHAPPENTIME TIMESTAMP,
    FMSGDETAIL TEXT
);
CREATE TABLE IF NOT EXISTS T_BF_WBLOG (
    FID VARCHAR(36) NOT NULL PRIMARY KEY,
    FCREATETIME TIMESTAMP
);
-- System parameters (SystemParameterService): one XML parameter object per organisation, book and policy.
CREATE TABLE IF NOT EXISTS T_BAS_SYSPARAMETER (
    FPARAMETEROBJID VARCHAR(100) NOT NULL DEFAULT '',
    FORGID BIGINT NOT NULL DEFAULT 0,
    FACCTBOOKID BIGINT NOT NULL DEFAULT 0,
    FACCTPOLICYID BIGINT NOT NULL DEFAULT 0,
    FPARAMETERS TEXT
);
-- BFHisDataRepository marks the end of moving archive files with a parameter row of this id; the SMS
-- service (SMSService.InintMcSmsInfo) also asks for one parameter row by its FID.
ALTER TABLE T_BAS_SYSPARAMETER ADD COLUMN IF NOT EXISTS FID VARCHAR(100);
