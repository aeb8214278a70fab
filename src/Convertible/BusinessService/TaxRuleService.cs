/*
 * Assigns tax data to the rows of a bill produced by a push conversion and recomputes the tax
 * amounts from that data. DoAction climbs from the converted row to the header object and resolves
 * the bill's material, partner, bill type, organization, tax rate, tax combination and tax detail
 * sub-entry fields from the service metadata. For each row it then asks the tax service for either
 * a default tax rate or a default tax combination, as chosen by a system parameter. When that
 * parameter is on and a tax detail sub-entry is configured, each parent row that has both details
 * and a combination is processed in turn. Its sub-entry is rebuilt from the combination, each tax
 * is computed and then clamped to its tax type's tolerance, and the seller-withheld total is
 * written back to the row. Field elements, tax rules, services and tax types are cached on the
 * instance, so DoAction must resolve the fields before the helpers that read them run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.JSON;
using Kingdee.BOS.App;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.BusinessService;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.Validation;

using Kingdee.BOS.Contracts.Globalization.Tax;
using Kingdee.BOS.Core.Globalization.Tax;
using System.ServiceModel;

namespace Kingdee.BOS.App.Core.Convertible.BusinessService
{
    /// <summary>
    /// 税额计算业务
    /// </summary>
    public class TaxRuleService : PushFormBusinessService
    {
        #region 常量定义
        /// <summary>
        /// Property names read from tax rate objects and from the rows of a tax combination's entry
        /// collection; the "_Id" forms hold the key of the referenced object.
        /// </summary>
        private const string TaxRateId = "TaxRateId";
        private const string TaxRateId_Id = "TaxRateId_Id";
        private const string TaxRate = "TaxRate";
        private const string InCostPercent = "InCostPercent";
        private const string IsVat = "IsVat";
        private const string SellerWithHold = "SellerWithHold";
        private const string BuyerWithHold = "BuyerWithHold";
        private const string BD_TAXMIXENTRY = "BD_TAXMIXENTRY";
        private const string TaxBenchMark = "TaxBenchMark";
        private const string TaxBenchMarkCorrValue = "TaxBenchMarkCorrValue";

        // 服务切换基准:不含税金额
        private const string TBM001 = "61dbcaf32b2e4596a2b857cea8aec639";
        // 服务切换基准:价税合计
        private const string TBM002 = "d78902778db94e969604fbf464edcb31";

        // 【新增税种】实体
        private const string TaxCombinationComputeDetailEntity = "BD_TAXMIXENTRY";

        // 公用税额计算业务子类型
        private const string Const_BussValue_FY = "FY";

        // 通用实体字段
        private const string FBILLTYPEID = "FBillTypeID";

        private const string FIN_ORM_BUSINESSTYPE = "BUSINESSTYPE";

        #endregion

        #region 公共成员定义
        /// <summary>
        /// Null until IsUseTaxCombination first reads the system parameter; after that it holds the
        /// answer for the life of this instance.
        /// </summary>
        private bool? _isUseTaxCombination = null;

        /// <summary>
        /// 税额计算子实体
        /// </summary>
        private TaxDetailSubEntryEntity _taxRuleEntry = null;
        /// <summary>
        /// 取默认税率使用
        /// </summary>
        private Field _taxRate = null;
        /// <summary>
        /// 取默认税组合使用
        /// </summary>
        private TaxCombinationField _taxCombination = null;
        /// <summary>
        /// 单据类型
        /// </summary>
        private BillTypeField _billTypeField = null;

        /// <summary>
        /// 供应商/客户
        /// </summary>
        private BaseDataField _customerOrsupplierField = null;
        /// <summary>
        /// 物料
        /// </summary>
        private BaseDataField _materialField = null;

        /// <summary>
        /// 主体表模型
        /// </summary>
        private OrgField _mainOrgField = null;

        /// <summary>
        /// Tax type objects keyed by the tax rate id string and filled by GetTaxType, so a rate
        /// whose tax type resolves is loaded only once per instance.
        /// </summary>
        Dictionary<string, DynamicObject> taxTypeCache = new Dictionary<string, DynamicObject>();

        #endregion

        #region 公共属性定义
        /// <summary>
        /// Service references created on first use by the matching properties further down and
        /// reused afterwards.
        /// </summary>
        ITaxService _taxService = null;
        IViewService _viewService = null;
        IMetaDataService _metaDataService = null;
        /// <summary>
        /// Rule list loaded once by AllTaxRule and passed to every tax service lookup this instance
        /// makes.
        /// </summary>
        private List<TaxRule> _allTaxRule = null;

        /// <summary>
        /// 启用了【使用税种】
        /// </summary>
        private bool IsUseTaxCombination
        {
            get
            {
                // The parameter is read only once; setting false first means a null parameter
                // value leaves the feature off, while any other value goes through
                // Convert.ToBoolean and must be convertible.
                if (!_isUseTaxCombination.HasValue)
                {
                    _isUseTaxCombination = false;
                    ISystemParameterService systemParameterService = ServiceFactory.GetSystemParameterService(Context);
                    object value = systemParameterService.GetParamter(Context, -1, -1, "EnalbeTaxMixSystemParameter", "ENABLEDTAXMIX", 0);
                    if (value != null)
                    {
                        _isUseTaxCombination = Convert.ToBoolean(value);
                    }
                }

                return _isUseTaxCombination.Value;
            }
        }
        #endregion


        #region 业务方法实现

        /// <summary>
        /// 业务服务调用入口
        /// </summary>
        /// <param name="e">单据转换推式业务参数，包含目标单据已经生成的数据对象（包含头部、单据体的数据包）</param>
        public override void DoAction(PushBusinessServiceArgs e)
        {
            // Without a header entity there is no object to bind the model to, so nothing is done.
            Entity headEntity = e.BusinessInfo.Entrys.FirstOrDefault(w => w is HeadEntity);
            if (headEntity == null)
                return;

            // The service receives one data row of the target bill; GetHeadDataObject walks up its
            // parents so the model works on the whole bill, including every entry row.
            DynamicObject dataObject = e.DataEntity.DataEntity;
            e.Model.DataObject = this.GetHeadDataObject(dataObject, headEntity);

            // Null when no ancestor of the row has the header's object type.
            if (e.Model.DataObject == null)
                return;

            // Only tax rule service metadata carries the field keys this service needs.
            TaxRuleBusinessServiceMeta billMeta = e.FormBusinessService as TaxRuleBusinessServiceMeta;
            if (billMeta == null)
                return;

            // Returns false when the material field is not found, which skips filling defaults,
            // but the recomputation below can still run because the sub-entry is resolved before
            // that check.
            if (this.InitFieldsValidate(billMeta, e.BusinessInfo))
            {
                // Defaults are filled for the rows of whichever entity holds the material field.
                this.InvokeTaxSetValue(e, this._materialField.Entity);
            }

            // 价格变化后（例如，税率/数量）重新计算税额
            if (this._taxRuleEntry != null && IsUseTaxCombination)
            {
                // Runs after the defaults are filled and reads the combination each parent row
                // holds at that point.
                ProcessParentAmountFactorChange(e);
            }
        }

        private DynamicObject GetHeadDataObject(DynamicObject entityRowData, Entity headEntity)
        {
            // Comparison is by object type name, so a row nested at any depth reaches the header;
            // a sub-entry row, for example, climbs to its entry row and then to the header. A null
            // parent ends the loop and the method returns null.
            while (entityRowData != null && entityRowData.DynamicObjectType.Name != headEntity.DynamicObjectType.Name)
            {
                entityRowData = entityRowData.Parent as DynamicObject;
            }
            return entityRowData;
        }

        /// <summary>
        /// 初始化重要字段服务
        /// </summary>
        /// <param name="serviceMeta"></param>
        private bool InitFieldsValidate(TaxRuleBusinessServiceMeta serviceMeta, BusinessInfo businessInfo)
        {
            // The resolved fields are stored on the instance for the helper methods; only a
            // missing metadata object or a missing material field makes this return false.
            if (serviceMeta == null) return false;

            // A key that does not resolve, or that resolves to another element type, leaves the
            // matching field null; the helpers check for that before writing.
            this._taxRuleEntry = businessInfo.GetElement(serviceMeta.FTaxEntryKey) as TaxDetailSubEntryEntity;

            this._billTypeField = businessInfo.GetElement(serviceMeta.FBillTypeKey) as BillTypeField;
            this._customerOrsupplierField = businessInfo.GetElement(serviceMeta.FCustomerOrsupplierKey) as BaseDataField;
            this._materialField = businessInfo.GetElement(serviceMeta.FMaterialKey) as BaseDataField;
            // Taken from the bill's own metadata rather than from a key in the service metadata.
            this._mainOrgField = businessInfo.MainOrgField;

            if (this._materialField == null) return false;

            //这两个必须要要有一个
            this._taxRate = businessInfo.GetField(serviceMeta.FTaxRateKey);
            // Neither the tax rate field nor the combination field affects the return value;
            // SetDefaultTaxRate and AutoFillTaxCombinationValue each return early when their
            // target field and the sub-entry are both absent.
            this._taxCombination = businessInfo.GetElement(serviceMeta.FTaxCombinationKey) as TaxCombinationField;


            return true;
        }

        /// <summary>
        /// 调用生成税额
        /// </summary>
        /// <param name="e"></param>
        /// <param name="entity"></param>
        private void InvokeTaxSetValue(PushBusinessServiceArgs e, Entity entity)
        {
            // Only direct entry entities are handled; a material field on the header or on a
            // sub-entry leaves every row untouched.
            if (entity is EntryEntity && !(entity is SubEntryEntity))
            {
                DynamicObjectCollection dyos = e.Model.GetEntityDataObject(entity);
                foreach (DynamicObject obj in dyos)
                {
                    // The system parameter decides for the whole bill whether a tax combination or
                    // a single tax rate is filled, and since the property caches it every row
                    // takes the same branch.
                    if (IsUseTaxCombination)
                    {
                        this.AutoFillTaxCombinationValue(e, entity, obj);
                    }
                    else
                    {
                        this.SetDefaultTaxRate(e, entity, obj);
                    }

                }
            }
        }

        ///     通过【引自销售订单】等之类的单据执行了重算后，当【税种】发现变化，我们需要将【税种】重新计算（包括计税基准，切换服务，修正率等等信息）
        ///     【合并】、【生成下游单据】等之类的单据不需要走这个流程
        ///  <summary>
        ///  处理父实体数量或单价更改导致的税额计算
        ///  </summary>
        ///  <param name="e">PushBusinessServiceArgs</param>
        private void ProcessParentAmountFactorChange(PushBusinessServiceArgs e)
        {
            // The sub-entry must hang under a parent entry, because tax details are kept per
            // parent row.
            if (this._taxRuleEntry == null || ((SubEntryEntity)this._taxRuleEntry).ParentEntity == null)
                return;

            // 处理税额，回写父实体
            DynamicObjectCollection parentEntityObject = e.Model.GetEntityDataObject(((SubEntryEntity)this._taxRuleEntry).ParentEntity);

            int row;
            DynamicObjectCollection subEntityObject;
            Field taxCombinationField;
            DynamicObject taxCombinaton;
            foreach (DynamicObject parentObj in parentEntityObject)
            {
                // Position of this row within the parent entity, used by SetValue in Compute and
                // ComputeTotalTaxAmount to write the total back to it.
                row = e.Model.GetRowIndex(((SubEntryEntity)this._taxRuleEntry).ParentEntity, parentObj);
                subEntityObject = (DynamicObjectCollection)parentObj[this._taxRuleEntry.EntryName];
                // The RelateTaxCombination key must resolve to a field of the bill; that field's
                // property is then read from each parent row.
                taxCombinationField = e.BusinessInfo.GetField(this._taxRuleEntry.RelateTaxCombination);
                taxCombinaton = (DynamicObject)parentObj[taxCombinationField.PropertyName];

                // Rows without a detail collection or without a combination keep their current tax
                // details and total.
                if (subEntityObject != null && taxCombinaton != null)
                {
                    // Order matters: the details are rebuilt from the combination, Compute stores
                    // standard tax amounts in them, and ComputeTotalTaxAmount then treats those
                    // stored amounts as the previous values it compares its own figures against.
                    UpdateTaxDetailsSubEntryEntity(e, subEntityObject, taxCombinaton, this._taxRuleEntry);
                    this.Compute(e, parentObj, this._taxRuleEntry, row);
                    this.ComputeTotalTaxAmount(e, parentObj, this._taxRuleEntry, row);

                }

            }

        }

        private void UpdateTaxDetailsSubEntryEntity(PushBusinessServiceArgs e, DynamicObjectCollection subEntityObject, DynamicObject taxCombinaton, TaxDetailSubEntryEntity subEntity)
        {
            if (subEntityObject == null || taxCombinaton == null)
            {
                return;
            }

            // Existing detail rows are discarded, so the sub-entry afterwards holds exactly the
            // combination's taxes and no earlier entries.
            subEntityObject.Clear();


            // Each row of the combination's entry collection references one tax rate by id.
            DynamicObjectCollection taxMixEntry = (DynamicObjectCollection)taxCombinaton[BD_TAXMIXENTRY];
            List<object> listTaxRateIds = new List<object>();
            foreach (var item in taxMixEntry)
            {
                listTaxRateIds.Add(item[TaxRateId_Id]);
            }
            if (listTaxRateIds.Count > 0)
            {
                //读取税率信息
                DynamicObject[] taxRates = this.ViewService.Load(this.Context, listTaxRateIds.ToArray(), this.TaxRateFormMetadata.BusinessInfo.GetDynamicObjectType());
                if (taxRates != null)
                {
                    if (taxMixEntry.Count > 0)
                    {
                        int i = 0;
                        foreach (object taxRateId in listTaxRateIds)
                        {
                            // Ids are compared as integers, so both sides must be convertible by
                            // Convert.ToInt32. An id without a loaded tax rate is skipped and the
                            // following rows still get a contiguous Seq; an id listed twice
                            // produces one detail row per occurrence.
                            DynamicObject taxRate = taxRates.FirstOrDefault(w => Convert.ToInt32(w["Id"]) == Convert.ToInt32(taxRateId));
                            if (taxRate != null)
                            {
                                // EntityNameMaps translates the logical names to this sub-entry's
                                // own property names, so the same code can fill sub-entries whose
                                // properties are named differently.
                                DynamicObject record = (DynamicObject)subEntityObject.DynamicCollectionItemPropertyType.CreateInstance();
                                record["Seq"] = i + 1;
                                record[subEntity.EntityNameMaps.GetValue(TaxRateId)] = taxRate;
                                record[subEntity.EntityNameMaps.GetValue(TaxRateId) + "_Id"] = taxRate["Id"];
                                // The unboxing casts require the tax rate's TaxRate and
                                // InCostPercent properties to hold decimal values.
                                record[subEntity.EntityNameMaps.GetValue(TaxRate)] = (decimal)taxRate[TaxRate];
                                record[subEntity.EntityNameMaps.GetValue("CostPercent")] = (decimal)taxRate[InCostPercent];
                                record[subEntity.EntityNameMaps.GetValue("VAT")] = taxRate[IsVat];
                                record[subEntity.EntityNameMaps.GetValue("SellerWithholding")] = taxRate[SellerWithHold];
                                record[subEntity.EntityNameMaps.GetValue("BuyerWithholding")] = taxRate[BuyerWithHold];

                                subEntityObject.Add(record);
                                i++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 计算税额明细，并回写卖方扣缴的合计税额
        /// </summary>
        private void Compute(PushBusinessServiceArgs e, DynamicObject parentObj, TaxDetailSubEntryEntity subEntity, int row)
        {
            // Each tax's base is the unit price times quantity minus the row discount, optionally
            // raised by the taxes computed before it, then multiplied by the rate and the
            // correction factor.
            var qty = new Decimal(0);
            Decimal logValue = new Decimal(1);
            Decimal totalTaxAmount = new Decimal(0);
            Decimal rowDiscount = new Decimal(0);
            Decimal totalAmount = new Decimal(0);
            Decimal totalBillDiscount = new Decimal(0);
            Decimal allAmounts = new Decimal(0);
            Decimal taxRate = new Decimal(0);
            // 计税分子
            int taxBenchMark = 0;
            // 计税基准修正系数
            Decimal taxBenchMarkCorrValue = 0;
            bool isSellerWithhold = true;
            DynamicObject taxCombinaton = null;

            //数量  20
            qty = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateQty).PropertyName]);
            // 单价 5
            totalAmount = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateUnitPrice).PropertyName]);
            // 如果没有数量或者单价则不需计算
            if (qty == new Decimal(0) || totalAmount == new Decimal(0))
            {
                // Returning here leaves both the detail rows and the parent's tax amount
                // unchanged; the check also keeps the division by qty in the tax-inclusive branch
                // from dividing by zero.
                return;
            }
            //行折扣额
            if (!string.IsNullOrWhiteSpace(subEntity.RelateRowDiscount))
            {
                //行折扣金额
                rowDiscount = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateRowDiscount).PropertyName]);
            }
            //整单折扣额
            if (!string.IsNullOrWhiteSpace(subEntity.RelateTotalBillDiscount))
            {
                totalBillDiscount = this.GetShareBillDiscount(allAmounts, "");
            }

            // The combination is read from the parent row so that each tax's calculation base and
            // correction value can be looked up in its entry row.
            taxCombinaton = (DynamicObject)parentObj[e.BusinessInfo.GetField(subEntity.RelateTaxCombination).PropertyName];

            // 获取税额组合信息
            DynamicObjectCollection taxSubCollection = (DynamicObjectCollection)parentObj[((Entity)subEntity).EntryName];

            // An empty detail collection skips the loop but still reaches SetValue below, so the
            // parent's tax amount becomes zero.
            if (taxSubCollection != null && taxSubCollection.Count > 0)
            {
                // 已计算的各税种税额累计
                decimal sum = 0;
                string taxRateId;
                decimal taxAmount;

                // Taxes are processed in collection order and can build on earlier ones through
                // sum. Example with quantity 20, unit price 5 and no discount: a first tax of 10
                // percent on base 0 gives 100 × 0.10 = 10, and a second tax of 5 percent on base 1
                // with correction 10 gives ((5 + 10/20) × 20) × 0.05 = 5.5, then 5.5 × 1.10 =
                // 6.05.
                foreach (DynamicObject taxSub in taxSubCollection)
                {
                    // Stored rates are percentages; dividing by 100 turns 13 into 0.13.
                    taxRate = (Convert.ToDecimal(taxSub[subEntity.EntityNameMaps.GetValue(TaxRate)])) / 100;

                    isSellerWithhold = Convert.ToBoolean(taxSub[subEntity.EntityNameMaps.GetValue("SellerWithholding")]);
                    taxRateId = taxSub[subEntity.EntityNameMaps.GetValue(TaxRateId) + "_Id"].ToString();

                    // Yields 0 and 0 when the rate is not found in the combination, which selects
                    // the amount excluding tax and no correction.
                    GetTaxBenchMarkAndtaxBenchMarkCorrValue(taxCombinaton, taxRateId, out taxBenchMark, out taxBenchMarkCorrValue);


                    // 计算逻辑
                    taxAmount = 0;

                    // 1.计算税额
                    if (taxBenchMark == 0)
                    {
                        // 不含税金额
                        taxAmount = (totalAmount / logValue * qty - (rowDiscount + totalBillDiscount)) * taxRate;
                    }
                    else
                    {
                        // 含税金额
                        taxAmount = ((totalAmount + (sum / qty)) / logValue * qty - (rowDiscount + totalBillDiscount)) * taxRate;
                    }

                    // 2.计算调整的税额
                    taxAmount *= (1 + (taxBenchMarkCorrValue / 100));

                    // 卖方扣缴才计入合计税额
                    if (isSellerWithhold)
                        totalTaxAmount += taxAmount;

                    // With both example taxes seller-withheld the total is 16.05; if the second
                    // were buyer-withheld its 6.05 would still be stored on its detail row, but
                    // the total would be 10.
                    taxSub[subEntity.EntityNameMaps.GetValue("TaxAmount")] = taxAmount;
                    // The cost amount is the tax times the detail row's cost percentage; 6.05 with
                    // 40 percent gives 2.42.
                    taxSub[subEntity.EntityNameMaps.GetValue("CostAmount")] = taxAmount * Convert.ToDecimal(taxSub[subEntity.EntityNameMaps.GetValue("CostPercent")]) / 100.0m;
                    // Sum includes every earlier tax whether seller-withheld or not, so
                    // buyer-withheld taxes also enlarge the tax-inclusive base of the taxes after
                    // them.
                    sum += taxAmount;
                }
            }

            //税额
            e.Model.SetValue(subEntity.RelateTaxAmount, totalTaxAmount, row);
        }

        /// <summary>
        /// 按容差修正税额明细，并回写卖方扣缴的合计税额
        /// </summary>
        private void ComputeTotalTaxAmount(PushBusinessServiceArgs e, DynamicObject parentObj, TaxDetailSubEntryEntity subEntity, int row)
        {
            // Repeats the calculation in Compute, then passes each result through
            // GetReviseTaxAmount together with the amount already stored on the detail row, and
            // keeps the revised value.
            var qty = new Decimal(0);
            Decimal logValue = new Decimal(1);
            Decimal totalTaxAmount = new Decimal(0);
            Decimal rowDiscount = new Decimal(0);
            Decimal totalAmount = new Decimal(0);
            Decimal totalBillDiscount = new Decimal(0);
            Decimal allAmounts = new Decimal(0);
            Decimal taxRate = new Decimal(0);
            // 计税分子
            int taxBenchMark = 0;
            // 计税基准修正系数
            Decimal taxBenchMarkCorrValue = 0;
            bool isSellerWithhold = true;
            DynamicObject taxCombinaton = null;

            //数量  20
            qty = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateQty).PropertyName]);

            // 单价 5
            totalAmount = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateUnitPrice).PropertyName]);

            // 显示数量为0或者单价为0，则不需计算
            if (qty == new Decimal(0) || totalAmount == new Decimal(0))
            {
                // As in Compute, returning here keeps the values that are already stored and
                // prevents a division by zero.
                return;
            }

            //行折扣额
            if (!string.IsNullOrWhiteSpace(subEntity.RelateRowDiscount))
            {
                //行折扣金额
                rowDiscount = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateRowDiscount).PropertyName]);
            }

            //整单折扣额
            if (!string.IsNullOrWhiteSpace(subEntity.RelateTotalBillDiscount))
            {
                totalBillDiscount = this.GetShareBillDiscount(allAmounts, "");
            }

            taxCombinaton = (DynamicObject)parentObj[e.BusinessInfo.GetField(subEntity.RelateTaxCombination).PropertyName];

            //数量  20
            qty = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateQty).PropertyName]);
            // 单价 5
            totalAmount = Convert.ToDecimal(parentObj[e.BusinessInfo.GetField(subEntity.RelateUnitPrice).PropertyName]);

            #region 更新计税字段

            // 获取税额组合信息
            DynamicObjectCollection taxSubCollection = (DynamicObjectCollection)parentObj[((Entity)subEntity).EntryName];

            // Unlike Compute, an empty detail collection skips the write as well, so the parent
            // keeps the tax amount Compute set.
            if (taxSubCollection != null && taxSubCollection.Count > 0)
            {
                // 已计算的各税种税额累计
                decimal sum = 0;
                string taxRateId;
                decimal taxAmount;

                foreach (DynamicObject taxSub in taxSubCollection)
                {
                    taxRate = (Convert.ToDecimal(taxSub[subEntity.EntityNameMaps.GetValue(TaxRate)])) / 100;

                    isSellerWithhold = Convert.ToBoolean(taxSub[subEntity.EntityNameMaps.GetValue("SellerWithholding")]);
                    taxRateId = taxSub[subEntity.EntityNameMaps.GetValue(TaxRateId) + "_Id"].ToString();

                    //切换服务(TaxBenchMark)和修正率(TaxBenchMarkCorrValue)
                    GetTaxBenchMarkAndtaxBenchMarkCorrValue(taxCombinaton, taxRateId, out taxBenchMark, out taxBenchMarkCorrValue);

                    // 计算逻辑
                    taxAmount = 0;

                    // 1.计算税额
                    if (taxBenchMark == 0)
                    {
                        // 不含税金额
                        taxAmount = (totalAmount / logValue * qty - (rowDiscount + totalBillDiscount)) * taxRate;
                    }
                    else
                    {
                        // 含税金额
                        taxAmount = ((totalAmount + (sum / qty)) / logValue * qty - (rowDiscount + totalBillDiscount)) * taxRate;
                    }

                    // 2.计算调整的税额
                    taxAmount *= (1 + (taxBenchMarkCorrValue / 100));

                    // When called from ProcessParentAmountFactorChange, this is the amount Compute
                    // just stored, so for the first tax it equals the new standard amount and,
                    // being non-negative there, it is kept unchanged.
                    decimal oldTaxAmount = Convert.ToDecimal(taxSub[subEntity.EntityNameMaps.GetValue("TaxAmount")]);

                    //获取修正后的税额
                    decimal reviseTaxAmount = this.GetReviseTaxAmount(taxSub[subEntity.EntityNameMaps.GetValue(TaxRateId) + "_Id"].ToString(), taxAmount, oldTaxAmount);

                    // 卖方扣缴才计入合计税额
                    if (isSellerWithhold)
                        totalTaxAmount += reviseTaxAmount;

                    // Later taxes build their tax-inclusive base on the revised amounts, so a
                    // clamp applied to one tax changes the base of every tax after it.
                    sum += reviseTaxAmount;

                    taxSub[subEntity.EntityNameMaps.GetValue("TaxAmount")] = reviseTaxAmount;
                    taxSub[subEntity.EntityNameMaps.GetValue("CostAmount")] = reviseTaxAmount * Convert.ToDecimal(taxSub[subEntity.EntityNameMaps.GetValue("CostPercent")]) / 100.0m;
                }

                //税额
                e.Model.SetValue(subEntity.RelateTaxAmount, totalTaxAmount, row);
            }
            #endregion
        }

        /// <summary>
        /// 按税种的容差比例和容差范围修正税额
        /// </summary>
        /// <param name="taxRateId">税率ID</param>
        /// <param name="stdTaxAmount">标准税额</param>
        /// <param name="inputTaxAmount">原税额</param>
        /// <returns></returns>
        private decimal GetReviseTaxAmount(string taxRateId, decimal stdTaxAmount, decimal inputTaxAmount)
        {
            // Example: standard 100, tolerance percentage 0.05 and tolerance range 2 give an upper
            // limit of max(102, 105) = 105 and a lower limit of min(98, 95) = 95; an input of 103
            // is kept, 110 becomes 105 and 90 becomes 95.
            decimal reviseTaxAmount = stdTaxAmount;
            DynamicObject taxType = this.GetTaxType(taxRateId);

            // The percentage is applied directly as a fraction (1 + 0.05), not divided by 100, and
            // both tolerances are taken as absolute values, so their sign does not matter.
            decimal taxTolerancePercentage = Convert.ToDecimal(taxType["TaxTolerancePercentage"]);
            decimal taxToleranceRange = Convert.ToDecimal(taxType["TaxToleranceRange"]);

            // 税额区间 = 标准税额（按容差上下浮动）
            decimal taxUpLimit = Math.Max((stdTaxAmount + Math.Abs(taxToleranceRange)), (stdTaxAmount * (1 + Math.Abs(taxTolerancePercentage))));
            decimal taxLowLimit = Math.Min((stdTaxAmount - Math.Abs(taxToleranceRange)), (stdTaxAmount * (1 - Math.Abs(taxTolerancePercentage))));
            // Whichever tolerance gives the wider band wins on each side, so the input only has to
            // satisfy one of the two tolerances.
            if (inputTaxAmount >= taxLowLimit && inputTaxAmount <= taxUpLimit)
            {
                reviseTaxAmount = inputTaxAmount;
            }
            else if (inputTaxAmount > taxUpLimit)
            {
                reviseTaxAmount = taxUpLimit;
            }
            else
            {
                reviseTaxAmount = taxLowLimit;
            }

            // A zero or negative result becomes 0; with standard 1 and range 2 the lower limit is
            // min(-1, 0.95) = -1, so an input of -5 is clamped to -1 and returned as 0.
            return reviseTaxAmount <= 0 ? 0 : reviseTaxAmount;
        }

        private Decimal GetShareBillDiscount(decimal totalBillDiscount, string parentEntityKey)
        {
            return 0;
        }

        /// <summary>
        /// 获得税组合BD_TAXMIXENTRY实体中对应行的切换服务和修正值
        /// </summary>
        /// <param name="dyn">TaxCombination</param>
        /// <param name="curTaxId">税率ID</param>
        /// <param name="taxBenchMark">切换服务</param>
        /// <param name="taxBenchMarkCorrValue">修正值</param>
        private void GetTaxBenchMarkAndtaxBenchMarkCorrValue(DynamicObject dyn, string curTaxId, out int taxBenchMark, out decimal taxBenchMarkCorrValue)
        {
            // Defaults of 0 and 0 are returned when the combination, its entry collection or a
            // matching row is missing.
            taxBenchMark = 0;
            taxBenchMarkCorrValue = 0;

            if (dyn != null)
            {
                DynamicObjectCollection ds = dyn["BD_TAXMIXENTRY"] as DynamicObjectCollection;
                if (ds != null)
                {
                    // Matches the entry row's tax rate id as text against the id string taken from
                    // the detail row; if a rate appears twice, the first matching row wins.
                    var container = from p in ds where p[TaxRateId_Id].ToString() == curTaxId select p;
                    DynamicObject result = container.FirstOrDefault();

                    if (result != null)
                    {
                        // 切换服务
                        var taxBenchMarkIsContaintAmount = ((DynamicObject)result[TaxBenchMark])["Id"].ToString();
                        // Only the base whose id matches TBM001 selects the formula on the amount
                        // excluding tax; any other base id, TBM002 included, selects the
                        // tax-inclusive formula. The comparison ignores case.
                        if (taxBenchMarkIsContaintAmount.Equals(TBM001, StringComparison.InvariantCultureIgnoreCase))
                        {
                            taxBenchMark = 0;
                        }
                        else
                        {
                            taxBenchMark = 1;
                        }

                        // 修正系数
                        if (result[TaxBenchMarkCorrValue] != null && !String.IsNullOrEmpty(result[TaxBenchMarkCorrValue].ToString()))
                        {
                            // A null or empty correction value leaves 0, so the tax is multiplied
                            // by exactly 1.
                            taxBenchMarkCorrValue = Convert.ToDecimal(result[TaxBenchMarkCorrValue]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取税种
        /// </summary>
        /// <param name="taxRateId">税率ID</param>
        /// <returns>税种实体</returns>
        private DynamicObject GetTaxType(string taxRateId)
        {
            DynamicObject taxType = null;
            // A cached null is treated as a miss, so a rate whose tax type was not found is looked
            // up again on the next call.
            if (this.taxTypeCache.TryGetValue(taxRateId, out taxType) && taxType != null)
            {
                return taxType;
            }
            // Two loads are made, first the tax rate by id and then its tax type by the rate's
            // TaxType_Id; if the rate itself is not found nothing is cached and null is returned.
            DynamicObject taxRate = this.ViewService.LoadSingle(this.Context, taxRateId, this.TaxRateFormMetadata.BusinessInfo.GetDynamicObjectType());
            if (taxRate != null)
            {
                taxType = this.ViewService.Load(this.Context, new object[] { taxRate["TaxType_Id"] }, this.TaxTypeFormMetadata.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();
                this.taxTypeCache[taxRateId] = taxType;
            }
            return taxType;
        }

        /// <summary>
        /// 基础资料-税率表
        /// </summary>
        private FormMetadata TaxRateFormMetadata
        {
            get
            {
                // Fetched through GetFormMetaData on each access; the property keeps no copy of
                // its own.
                return GetFormMetaData("BD_TaxRate");
            }
        }

        /// <summary>
        /// 基础资料-税种
        /// </summary>
        private FormMetadata TaxTypeFormMetadata
        {
            get
            {
                return GetFormMetaData("BD_TAXTYPE");
            }
        }

        /// <summary>
        /// 准备业务方法重载需要的参数
        /// </summary>
        /// <param name="e"></param>
        /// <param name="entity"></param>
        /// <param name="rowObj"></param>
        /// <param name="taxType">请求类型</param>
        /// <returns></returns>
        private TaxRuleConditionParam PrepareTaxRuleConditionParam(PushBusinessServiceArgs e, Entity entity, DynamicObject rowObj, TaxType taxType = TaxType.TaxCombination)
        {
            // Builds the lookup key for the tax service from the bill form, main organization,
            // bill type and partner with its tax category, plus the material and its tax category
            // taken from the given row.
            TaxRuleConditionParam param = new TaxRuleConditionParam();
            param.TaxType = taxType;
            param.Bill = e.BusinessInfo.GetForm().Id;
            if (this._mainOrgField != null)
            {
                DynamicObject mainOrg = e.Model.GetValue(this._mainOrgField.Key) as DynamicObject;
                // An empty organization is sent as -1, and an empty bill type below is sent as
                // null.
                param.MainBusinessOrg = mainOrg == null ? -1 : int.Parse(mainOrg["Id"].ToString());
            }
            if (this._billTypeField != null)
            {
                DynamicObject billType = e.Model.GetValue(this._billTypeField.Key) as DynamicObject;
                param.BillType = billType != null ? billType["Id"].ToString() : null;

            }

            if (this._customerOrsupplierField != null)
            {
                // 如果物料或者供应商没有纳税类别字段，需要重新更新数据对象
                if (this._customerOrsupplierField.LookUpObject.FormId == "BD_Supplier")
                {
                    //  供应商
                    param.PartnerType = PartnerType.Supplier;

                    DynamicObject supplier = e.Model.GetValue(this._customerOrsupplierField.Key) as DynamicObject;

                    if (supplier != null)
                    {
                        param.SupplierOrCustomer = supplier["Id"].ToString();

                        // A supplier object without the SupplierFinance collection is reloaded
                        // with metadata reduced to FTaxType, so that the tax category can be read.
                        if (!supplier.DynamicObjectType.Properties.ContainsKey("SupplierFinance"))
                        {
                            BusinessInfo businessInfo = GetFormMetaData("BD_Supplier").BusinessInfo.GetSubBusinessInfo(new List<string>() { "FTaxType" });

                            supplier = this.LoadSingle(supplier["Id"], businessInfo);
                        }
                        // The category is taken from the first SupplierFinance row.
                        param.TaxCategoryForSupplierOrCustomer = ((DynamicObjectCollection)supplier["SupplierFinance"])[0]["FTaxType_Id"].ToString();
                    }
                }
                else
                {
                    //  客户
                    param.PartnerType = PartnerType.Customer;

                    DynamicObject customer = e.Model.GetValue(this._customerOrsupplierField.Key) as DynamicObject;

                    if (customer != null)
                    {
                        param.SupplierOrCustomer = customer["Id"].ToString();

                        // The same reload applies to customers, whose category is read from
                        // TaxType_Id on the customer object itself.
                        if (!customer.DynamicObjectType.Properties.ContainsKey("TaxType_Id"))
                        {
                            BusinessInfo businessInfo = GetFormMetaData("BD_Customer").BusinessInfo.GetSubBusinessInfo(new List<string>() { "FTaxType" });

                            customer = this.LoadSingle(customer["Id"], businessInfo);
                        }
                        param.TaxCategoryForSupplierOrCustomer = customer["TaxType_Id"].ToString();
                    }
                }
            }
            // Read from the row passed in rather than from the header, so each entry row can match
            // a different rule.
            DynamicObject objMaterail = this._materialField.GetFieldValue(rowObj) as DynamicObject;
            if (objMaterail != null)
            {
                param.Material = objMaterail["Id"].ToString();
                // Expense items are sent with no material tax category; the form id comparison
                // ignores case.
                if (StringUtils.EqualsIgnoreCase(this._materialField.LookUpObject.FormId, "BD_Expense"))
                {
                    param.TaxCategoryForMaterial = null;
                }
                else
                {
                    // Reloaded with reduced metadata when the material object lacks MaterialBase,
                    // and the category is then read from the first MaterialBase row.
                    if (!objMaterail.DynamicObjectType.Properties.ContainsKey("MaterialBase"))
                    {
                        BusinessInfo businessInfo = GetFormMetaData("BD_MATERIAL").BusinessInfo.GetSubBusinessInfo(new List<string>() { "FTaxType" });

                        objMaterail = this.LoadSingle(objMaterail["Id"], businessInfo);
                    }
                    param.TaxCategoryForMaterial = ((DynamicObjectCollection)objMaterail["MaterialBase"])[0]["TaxType_Id"].ToString();
                }
            }
            return param;
        }

        /// <summary>
        /// 设置默认的税额需要服务通过
        /// </summary>
        /// <param name="e"></param>
        /// <param name="entity"></param>
        /// <param name="rowObj"></param>
        private void SetDefaultTaxRate(PushBusinessServiceArgs e, Entity entity, DynamicObject rowObj)
        {
            // There is nothing to write to when neither the sub-entry nor a separate tax rate
            // field exists.
            if (this._taxRuleEntry == null && this._taxRate == null) return;

            TaxRuleConditionParam param = this.PrepareTaxRuleConditionParam(e, entity, rowObj, TaxType.TaxRate);

            // The rules from AllTaxRule are passed in, so the rule list is loaded once for all
            // rows of the bill.
            TaxRuleResult result = this.TaxService.GetResult(this.Context, param, this.AllTaxRule);

            DynamicObject defaultTaxRate = result.DefaultValue as DynamicObject;

            // No match, or a match without a default rate object, leaves the row unchanged.
            if (result.IsFind && defaultTaxRate != null)
            {
                int row = e.Model.GetRowIndex(entity, rowObj);
                // The sub-entry's tax rate field takes precedence over the separately configured
                // tax rate field.
                string fieldKey = this._taxRuleEntry != null ? this._taxRuleEntry.RelateTaxRate : this._taxRate.Key;

                Field setField = e.BusinessInfo.GetField(fieldKey);
                // A base data field receives the tax rate object itself; any other field receives
                // its numeric TaxRate value.
                if (setField != null && setField is BaseDataField)
                {
                    e.Model.SetValue(fieldKey, defaultTaxRate, row);
                }
                else if (setField != null)
                {
                    e.Model.SetValue(fieldKey, Convert.ToDecimal(defaultTaxRate[TaxRate]), row);
                }
            }
        }

        /// <summary>
        /// 填充默认税组合方法
        /// </summary>
        /// <param name="e"></param>
        /// <param name="entity"></param>
        /// <param name="rowObj"></param>
        private void AutoFillTaxCombinationValue(PushBusinessServiceArgs e, Entity entity, DynamicObject rowObj)
        {
            if (this._taxRuleEntry == null && this._taxCombination == null)
                return;

            TaxRuleConditionParam param = this.PrepareTaxRuleConditionParam(e, entity, rowObj, TaxType.TaxCombination);

            TaxRuleResult result = this.TaxService.GetResult(this.Context, param, this.AllTaxRule);

            // The row is written only when the service reports a match; the chosen field receives
            // the rule's default combination id, with the sub-entry's combination field preferred.
            if (result.IsFind)
            {
                int row = e.Model.GetRowIndex(entity, rowObj);
                string fieldKey = this._taxRuleEntry != null ? this._taxRuleEntry.RelateTaxCombination : this._taxCombination.Key;
                e.Model.SetValue(fieldKey, result.DefaultMixId, row);
            }
        }
        #endregion

        #region 内部方法定义
        /// <summary>
        /// 计税算法服务
        /// </summary>
        private ITaxService TaxService
        {
            get
            {
                // Created on first access and kept for the lifetime of the instance; the view and
                // metadata service properties below follow the same pattern.
                if (_taxService == null)
                    _taxService = ServiceFactory.GetService<ITaxService>(this.Context);

                return _taxService;
            }
        }

        /// <summary>
        /// 视图加载服务
        /// </summary>
        private IViewService ViewService
        {
            get
            {
                if (_viewService == null)
                    _viewService = ServiceFactory.GetService<IViewService>(this.Context);

                return _viewService;
            }
        }

        /// <summary>
        /// 元数据加载服务
        /// </summary>
        private IMetaDataService MetaDataService
        {
            get
            {
                if (_metaDataService == null)
                    _metaDataService = ServiceFactory.GetMetaDataService(this.Context);

                return _metaDataService;
            }
        }

        /// <summary>
        /// 全部税额转换信息
        /// </summary>
        protected List<TaxRule> AllTaxRule
        {
            get
            {
                // Loaded once per instance with a header filter on document status and forbid
                // status, so tax rule changes made later are not seen by this instance.
                if (_allTaxRule == null)
                    _allTaxRule = this.TaxService.Load(this.Context, OQLFilter.CreateHeadEntityFilter("FDOCUMENTSTATUS='C' and FFORBIDSTATUS='A'"));

                return _allTaxRule;
            }
        }

        /// <summary>
        /// 简化获取MetaData的编写
        /// </summary>
        /// <param name="formid">表单标识</param>
        /// <returns></returns>
        public FormMetadata GetFormMetaData(String formid)
        {
            // Used to fetch the tax rate, tax type, supplier, customer and material metadata.
            return this.MetaDataService.Load(this.Context, formid, true) as FormMetadata;
        }

        public DynamicObject LoadSingle(object pk, BusinessInfo businessInfo)
        {
            // Goes through the cached load and returns the first object, or null when nothing is
            // found for the key.
            DynamicObject[] result = this.ViewService.LoadWithCache(this.Context, new object[] { pk }, businessInfo.GetDynamicObjectType());

            return result.FirstOrDefault();
        }
        #endregion

    }
}
