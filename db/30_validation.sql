-- The bill-type parameters that a bill's validators read (BillLinkValidator through BusinessDataReader.LoadBillTypePara): each bill type's parameter XML.
ALTER TABLE T_BAS_BILLTYPE ADD COLUMN IF NOT EXISTS FPARASETTINGXML text;
