-- QRCodeService: scan-login codes by token.
CREATE TABLE IF NOT EXISTS T_BAS_QRCODE (FID int, FTOKEN varchar(255), FTICKET varchar(255), FEXPIRETIME timestamp, FQRCODEURL varchar(500));
