-- Batch-edit log (BatchEditService).
CREATE TABLE IF NOT EXISTS T_BAS_BatchEdit (
    FBatchID varchar(36) PRIMARY KEY, FFormName varchar(255), FFormID varchar(100), FFieldName varchar(255),
    FFieldKey varchar(100), FMODIFIERID bigint, FMODIFYDATE timestamp, FHasRead char(1) DEFAULT '0');
CREATE TABLE IF NOT EXISTS T_BAS_BatchEditDetail (
    FID varchar(36) PRIMARY KEY, FBatchID varchar(36), FDataNumber varchar(255), FDataID varchar(100),
    FResult char(1), FMessage varchar(2000));
