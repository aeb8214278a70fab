-- Metadata checks (MetadataCheckService): the check items with their names, and the check tasks with one entry per item and one detail row per finding.
CREATE TABLE IF NOT EXISTS T_BOS_CHECKITEM (FID VARCHAR(100) PRIMARY KEY);
ALTER TABLE T_BOS_CHECKITEM ADD COLUMN IF NOT EXISTS FCHECKDOMAIN VARCHAR(10), ADD COLUMN IF NOT EXISTS FCHECKTYPE VARCHAR(10), ADD COLUMN IF NOT EXISTS FPRIORITY VARCHAR(10), ADD COLUMN IF NOT EXISTS FCLASSNAME VARCHAR(255), ADD COLUMN IF NOT EXISTS FPARAMETERS TEXT;
CREATE TABLE IF NOT EXISTS T_BOS_CHECKITEM_L (FPKID SERIAL PRIMARY KEY);
ALTER TABLE T_BOS_CHECKITEM_L ADD COLUMN IF NOT EXISTS FID VARCHAR(100), ADD COLUMN IF NOT EXISTS FLOCALEID INT, ADD COLUMN IF NOT EXISTS FNAME VARCHAR(255), ADD COLUMN IF NOT EXISTS FDESC VARCHAR(2000);
CREATE TABLE IF NOT EXISTS T_BOS_CHECKTASK (FID VARCHAR(36) PRIMARY KEY);
ALTER TABLE T_BOS_CHECKTASK ADD COLUMN IF NOT EXISTS FCHECKDOMAIN VARCHAR(10), ADD COLUMN IF NOT EXISTS FSTATUS VARCHAR(10), ADD COLUMN IF NOT EXISTS FPROGRESS INT DEFAULT 0, ADD COLUMN IF NOT EXISTS FCHECKSETTINGS TEXT, ADD COLUMN IF NOT EXISTS FCREATORID BIGINT, ADD COLUMN IF NOT EXISTS FLOG TEXT;
CREATE TABLE IF NOT EXISTS T_BOS_CHECKTASKENTRY (FENTRYID VARCHAR(36) DEFAULT newid() PRIMARY KEY);
ALTER TABLE T_BOS_CHECKTASKENTRY ADD COLUMN IF NOT EXISTS FID VARCHAR(36), ADD COLUMN IF NOT EXISTS FCHECKITEMID VARCHAR(100), ADD COLUMN IF NOT EXISTS FSEQ INT, ADD COLUMN IF NOT EXISTS FCHECKRESULTTYPE INT DEFAULT 0;
CREATE TABLE IF NOT EXISTS T_BOS_CHECKTASKDETAIL (FDETAILID VARCHAR(36) DEFAULT newid() PRIMARY KEY);
ALTER TABLE T_BOS_CHECKTASKDETAIL ADD COLUMN IF NOT EXISTS FENTRYID VARCHAR(36), ADD COLUMN IF NOT EXISTS FSEQ INT, ADD COLUMN IF NOT EXISTS FCHECKOBJECT VARCHAR(100), ADD COLUMN IF NOT EXISTS FCHECKPLUGINNAME VARCHAR(255), ADD COLUMN IF NOT EXISTS FCHECKSUBITEMCODE VARCHAR(50), ADD COLUMN IF NOT EXISTS FCHECKSUBITEMNAME VARCHAR(255), ADD COLUMN IF NOT EXISTS FCHECKRESULTTYPE INT DEFAULT 0, ADD COLUMN IF NOT EXISTS FSUPPORTREPAIR CHAR(1) DEFAULT '0', ADD COLUMN IF NOT EXISTS FREPAIRPARAMETERS VARCHAR(2000), ADD COLUMN IF NOT EXISTS FMESSAGE TEXT, ADD COLUMN IF NOT EXISTS FISREPAIRED CHAR(1) DEFAULT '0';
-- The check items of this library: its check classes, each of one type (1 integrity, 2 correctness, 3 performance) and priority (1 low to 3 high), with their names.
INSERT INTO T_BOS_CHECKITEM (FID, FCHECKDOMAIN, FCHECKTYPE, FPRIORITY, FCLASSNAME) VALUES
 ('BOS_FieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_AmountFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.AmountFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_PriceFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.PriceFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_QtyFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.QtyFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_BaseQtyFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.BaseQtyFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_DecimalFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.DecimalFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_BaseDataFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.BaseDataFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_BaseDataTextFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.BaseDataTextFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_BasePropertyFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.BasePropertyFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_MulBaseDataFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.MulBaseDataFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_AssistantFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.AssistantFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_MulAssistantFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.MulAssistantFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ComboFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.ComboFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_BillStatusFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.BillStatusFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ItemClassFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.ItemClassFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ItemClassTypeFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.ItemClassTypeFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_RelatedFlexGroupFieldBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.RelatedFlexGroupFieldBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_FieldKeyUniqueBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FieldKeyUniqueBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_FieldNameUniqueBosCheck', '1', '2', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FieldNameUniqueBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_PropertyNameUniqueBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.PropertyNameUniqueBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ControlPositionBosCheck', '1', '3', '1', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.ControlPositionBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_PanelScrollSettingBosCheck', '1', '3', '1', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.PanelScrollSettingBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_TabPageAppearanceBosCheck', '1', '3', '1', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.TabPageAppearanceBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_EntityVisibleFieldCountLimitBosCheck', '1', '3', '1', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.EntityVisibleFieldCountLimitBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ExpressionDivideByZeroBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.ExpressionDivideByZeroBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ExpressionParentEntityKeyBosCheck', '1', '2', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Defect.ExpressionParentEntityKeyBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_UpdateActionEndlessLoopBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Defect.UpdateActionEndlessLoopBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_ControlFieldEndlessLoopBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.ControlFieldEndlessLoopBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_DependFieldInputOrderBosCheck', '1', '2', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.DependFieldInputOrderBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_FormBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FormBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_EntityBosCheck', '1', '1', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.EntityBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_FormOperationBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FormOperationBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_AttachmentBosCheck', '1', '2', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Defect.AttachmentBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_DomainModelRegisterClassBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.Fault.DomainModelRegisterClassBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_DbPrimaryKeyBosCheck', '1', '3', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.DbPrimaryKeyBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_DbForeignKeyIndexBosCheck', '1', '3', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.DbForeignKeyIndexBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_FieldLengthBosCheck', '1', '1', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.FieldLengthBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_SequenceUniqueBosCheck', '1', '2', '3', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.SequenceUniqueBosCheck,Kingdee.BOS.App.Core'),
 ('BOS_MetadataCheckPlugInBosCheck', '1', '2', '2', 'Kingdee.BOS.App.Core.BosCheck.MetadataCheck.MetadataCheckPlugInBosCheck,Kingdee.BOS.App.Core')
ON CONFLICT DO NOTHING;
INSERT INTO T_BOS_CHECKITEM_L (FID, FLOCALEID, FNAME) SELECT v.FID, v.FLOCALEID, v.FNAME FROM (VALUES
 ('BOS_FieldBosCheck', 2052, '字段定义检查'),
 ('BOS_AmountFieldBosCheck', 2052, '金额字段检查'),
 ('BOS_PriceFieldBosCheck', 2052, '单价字段检查'),
 ('BOS_QtyFieldBosCheck', 2052, '数量字段检查'),
 ('BOS_BaseQtyFieldBosCheck', 2052, '基本数量字段检查'),
 ('BOS_DecimalFieldBosCheck', 2052, '小数字段检查'),
 ('BOS_BaseDataFieldBosCheck', 2052, '基础资料字段检查'),
 ('BOS_BaseDataTextFieldBosCheck', 2052, '基础资料文本字段检查'),
 ('BOS_BasePropertyFieldBosCheck', 2052, '基础属性字段检查'),
 ('BOS_MulBaseDataFieldBosCheck', 2052, '多选基础资料字段检查'),
 ('BOS_AssistantFieldBosCheck', 2052, '辅助资料字段检查'),
 ('BOS_MulAssistantFieldBosCheck', 2052, '多选辅助资料字段检查'),
 ('BOS_ComboFieldBosCheck', 2052, '下拉列表字段检查'),
 ('BOS_BillStatusFieldBosCheck', 2052, '单据状态字段检查'),
 ('BOS_ItemClassFieldBosCheck', 2052, '多类别基础资料字段检查'),
 ('BOS_ItemClassTypeFieldBosCheck', 2052, '多类别基础资料类型字段检查'),
 ('BOS_RelatedFlexGroupFieldBosCheck', 2052, '维度关联字段检查'),
 ('BOS_FieldKeyUniqueBosCheck', 2052, '字段标识唯一性检查'),
 ('BOS_FieldNameUniqueBosCheck', 2052, '字段名称唯一性检查'),
 ('BOS_PropertyNameUniqueBosCheck', 2052, '实体属性名唯一性检查'),
 ('BOS_ControlPositionBosCheck', 2052, '控件位置检查'),
 ('BOS_PanelScrollSettingBosCheck', 2052, '面板滚动设置检查'),
 ('BOS_TabPageAppearanceBosCheck', 2052, '页签外观检查'),
 ('BOS_EntityVisibleFieldCountLimitBosCheck', 2052, '分录可见字段数检查'),
 ('BOS_ExpressionDivideByZeroBosCheck', 2052, '表达式除零检查'),
 ('BOS_ExpressionParentEntityKeyBosCheck', 2052, '表达式实体检查'),
 ('BOS_UpdateActionEndlessLoopBosCheck', 2052, '值更新死循环检查'),
 ('BOS_ControlFieldEndlessLoopBosCheck', 2052, '控制字段死循环检查'),
 ('BOS_DependFieldInputOrderBosCheck', 2052, '依赖字段录入顺序检查'),
 ('BOS_FormBosCheck', 2052, '表单检查'),
 ('BOS_EntityBosCheck', 2052, '实体检查'),
 ('BOS_FormOperationBosCheck', 2052, '表单操作检查'),
 ('BOS_AttachmentBosCheck', 2052, '附件检查'),
 ('BOS_DomainModelRegisterClassBosCheck', 2052, '领域模型注册检查'),
 ('BOS_DbPrimaryKeyBosCheck', 2052, '数据库主键检查'),
 ('BOS_DbForeignKeyIndexBosCheck', 2052, '数据库索引检查'),
 ('BOS_FieldLengthBosCheck', 2052, '字段长度检查'),
 ('BOS_SequenceUniqueBosCheck', 2052, '主键种子检查'),
 ('BOS_MetadataCheckPlugInBosCheck', 2052, '表单检测插件')
) AS v(FID, FLOCALEID, FNAME) WHERE NOT EXISTS (SELECT 1 FROM T_BOS_CHECKITEM_L l WHERE l.FID = v.FID AND l.FLOCALEID = v.FLOCALEID);
