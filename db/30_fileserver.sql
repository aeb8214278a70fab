-- Files of the file server and their online preview (OnLineViewService).
CREATE TABLE IF NOT EXISTS T_BAS_FileServerFileInfo (
    FFILEID varchar(100) PRIMARY KEY, FSWFLOCATIONPATH varchar(500), FSWFCOUNT varchar(20), FPreviewFilePath varchar(500));
