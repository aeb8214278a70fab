/*
 * Fills multilingual text fields on target objects in bulk. Callers queue source/target pairs with
 * RegisterField, then call BatchSetValue. BatchSetValue groups the queued entries by the source
 * field's entity. For each entity it collects every distinct non-zero key and field column, then
 * reads all matching rows from the entity's "_L" table in one query through a
 * MultiLanguageDynamicType. SetMutilanguage then builds, for each entry, a LocaleValue from the
 * rows matching that entry's key and writes it onto the target object. The queued list is not
 * cleared, so a second BatchSetValue call repeats the same work.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Convertible.BatchRequest
{
    /// <summary>
    /// 批量设置多语言文本值实例化
    /// </summary>
    class BatchMultiLangSetValue
    {
        /// <summary>
        /// Form metadata that turns each group's entity key into an Entity and supplies the form's
        /// primary-key name for the header entity.
        /// </summary>
        private BusinessInfo _srcBusinessInfo;

        //数据库引擎
        private IDbDriver _dbDriver;

        //多语言字符串和单据多语言文本域配对集合
        private List<Tuple<MultiLangTextField, List<DynamicObject>, MultiLangTextField, DynamicObject>> _srcAndDestDatas;

        /// <summary>
        /// 动态类型：源单据多语言类型
        /// </summary>
        private MultiLanguageDynamicType _srcMutilLanguageType;

        /// <summary>
        /// Creates one OLEDbDriver from ctx, used for every query this instance runs. The
        /// registration list starts empty.
        /// </summary>
        public BatchMultiLangSetValue(Context ctx, BusinessInfo businessInfo)
        {
            this._dbDriver = new OLEDbDriver(ctx);
            this._srcBusinessInfo = businessInfo;
            this._srcAndDestDatas = new List<Tuple<MultiLangTextField, List<DynamicObject>, MultiLangTextField, DynamicObject>>();
        }

        /// <summary>
        /// 注册需要赋值的字段
        /// </summary>
        /// <param name="srcField">源动态对象多语言文本域</param>
        /// <param name="srcDynObjs">源动态对象集合(同实体同主键)</param>
        /// <param name="destField">目标动态对象多语言文本域</param>
        /// <param name="destDynObj">目标动态对象</param>
        public void RegisterField(MultiLangTextField srcField, List<DynamicObject> srcDynObjs, MultiLangTextField destField, DynamicObject destDynObj)
        {
            // Incomplete registrations are dropped silently, so a null argument leaves the target
            // field untouched instead of failing.
            if (srcField == null || srcDynObjs == null || destField == null || destDynObj == null)
            {
                return;
            }
            // An empty source list is also ignored. This lets SetMutilanguage rely on each stored
            // entry having at least one source object for FirstOrDefault.
            if (srcDynObjs.Count == 0)
            {
                return;

            }
            var entityAndFieldTuple = new Tuple<MultiLangTextField, List<DynamicObject>, MultiLangTextField, DynamicObject>(srcField, srcDynObjs, destField, destDynObj);

            // Entries are not merged, so registering the same pair twice sets the target twice
            // from the same rows.
            this._srcAndDestDatas.Add(entityAndFieldTuple);
        }

        /// <summary>
        /// 执行批量赋值逻辑
        /// </summary>
        public void BatchSetValue()
        {
            //无数据，无需执行
            if (_srcAndDestDatas.Count() == 0)
            {
                return;
            }
            // Grouping by the source field's entity key lets one query per entity serve every
            // field and object registered under it.
            var entityGroups = this._srcAndDestDatas.GroupBy(x => x.Item1.Entity.Key).Select(g => g);
            foreach (var entityGroup in entityGroups)
            {
                var srcEntity = this._srcBusinessInfo.GetEntity(entityGroup.Key);
                string srcObjEntityPkName = string.Empty;
                // Two names are tracked. srcEntityPkName is the key column in the "_L" table, and
                // srcObjEntityPkName is the property that holds the key on the source objects.
                var srcEntityPkName = srcObjEntityPkName = srcEntity.EntryPkFieldName;
                if (srcEntity is HeadEntity)
                {
                    // For the header entity, both names are the form's primary-key field.
                    srcEntityPkName = srcObjEntityPkName = this._srcBusinessInfo.GetForm().PkFieldName;
                }
                else
                {
                    // Entry objects carry their key under the entity key, an underscore and the
                    // key name. For example, entity FEntity with key FEntryID is read as
                    // FEntity_FEntryID.
                    srcObjEntityPkName = entityGroup.Key + "_" + srcEntityPkName;
                }
                var multlLanguageObjs = GetMultlLanguageObjs(srcEntity, srcObjEntityPkName, srcEntityPkName, entityGroup);

                // When no rows come back the targets are left unchanged. This includes the case
                // where GetMultlLanguageObjs found no usable key and returned an empty array.
                if (multlLanguageObjs.Count() != 0)
                {
                    SetMutilanguage(multlLanguageObjs, srcObjEntityPkName, srcEntityPkName, entityGroup);
                }
            }
        }

        /// <summary>
        /// 批量转换，转换多语言文本时使用。
        /// </summary>
        /// <param name="multlLanguageObjs"></param>
        /// <param name="srcObjEntityPkName"></param>
        /// <param name="srcEntityPkName"></param>
        /// <param name="entityGroup"></param>
        private void SetMutilanguage(DynamicObject[] multlLanguageObjs, string srcObjEntityPkName, string srcEntityPkName, IGrouping<string, Tuple<MultiLangTextField, List<DynamicObject>, MultiLangTextField, DynamicObject>> entityGroup)
        {
            //处理每个多行文本字段
            foreach (var tuple in entityGroup)
            {
                // Item3 is the destination field; its DynamicProperty writes the built value onto
                // Item4 at the end of this loop.
                var srcField = tuple.Item3;
                // A new LocaleValue is made per entry so translations for one target never mix
                // into another.
                LocaleValue locale = new LocaleValue();

                //获取当前单据主键
                var entityPk = tuple.Item2.FirstOrDefault()[srcObjEntityPkName].ToString();
                // Only the first source object's key is used, since one entry's sources share
                // entity and key. Keys are compared as strings, so key 1001 matches rows whose key
                // column prints as 1001.
                var langObjs = multlLanguageObjs.Where(x => x[srcEntityPkName].ToString().Equals(entityPk));

                //构造当前单据的多语言字段
                foreach (var langObj in langObjs)
                {
                    var Id = langObj["FPKId"];//多语言数据Id
                    // Reads _srcMutilLanguageType, which GetMultlLanguageObjs set for this same
                    // group, so that call must come first. The locale ID must parse as an int, or
                    // int.Parse throws.
                    var langId = int.Parse(this._srcMutilLanguageType.FLocaleId.GetValue(langObj).ToString());//多语言Id
                    // The text comes from the column named by the source field, so the target
                    // receives the source field's translations. A null column becomes an empty
                    // string through Convert.ToString.
                    var value = Convert.ToString(langObj[tuple.Item1.FieldName]);//面向对象多语言文本字段的值
                    // Each matching row contributes one pair of locale ID and text.
                    locale.Add(new KeyValuePair<int, string>(langId, value));
                }
                srcField.DynamicProperty.SetValue(tuple.Item4, locale);
            }
        }

        /// <summary>
        /// 一次性获取需要批量获取的多语言对象集合，减少与数据库的交互
        /// </summary>
        /// <param name="entityGroup"></param>
        /// <returns></returns>
        private DynamicObject[] GetMultlLanguageObjs(Entity srcEntity, string srcObjEntityPkName, string srcEntityPkName, IGrouping<string, Tuple<MultiLangTextField, List<DynamicObject>, MultiLangTextField, DynamicObject>> entityGroup)
        {
            // Field names are collected once each, because several registrations can use the same
            // field column.
            List<string> allFieldNames = new List<string>();
            List<long> allEntityPks = new List<long>();

            //获取当前单据类型的所有字段
            foreach (var tuple in entityGroup)
            {
                //多单据体多语言ID
                if (!allFieldNames.Contains(tuple.Item1.FieldName))
                {
                    allFieldNames.Add(tuple.Item1.FieldName);
                }

                foreach (var item in tuple.Item2)
                {
                    long entityPk = 0;
                    // A key that fails to parse, or parses to zero, leaves entityPk at 0 and is
                    // skipped, so that object is left out of the query.
                    long.TryParse(item[srcObjEntityPkName].ToString(), out entityPk);
                    if (entityPk != 0)
                    {
                        // Contains keeps the keys distinct, so sources with keys 5, 5 and 7 give
                        // the list 5,7.
                        if (!allEntityPks.Contains(entityPk))
                        {
                            allEntityPks.Add(entityPk);
                        }
                    }
                }
            }

            // With no valid keys there is nothing to query.
            if (allEntityPks.Count == 0)
            {
                return new DynamicObject[0];
            }
            // The keys are longs, so the joined list holds only digits and commas. For keys 5 and
            // 7 the condition becomes "<key column> IN (5,7)".
            string entityIDsStr = string.Join(",", allEntityPks.ToArray());

            //拼接SQL条件
            var sql = string.Format(" {0} IN ({1})", srcEntityPkName, entityIDsStr);

            //获取动态类型
            string tableName_L = srcEntity.TableName + "_L";
            // Built on the entity's table name plus "_L", keyed by the same column used in the
            // condition and covering all collected fields. It is kept on the instance because
            // SetMutilanguage reads FLocaleId from it afterwards.
            this._srcMutilLanguageType = new MultiLanguageDynamicType(tableName_L, srcEntityPkName, allFieldNames);

            // The data manager queries through the driver created in the constructor.
            var dataManager = DataManagerUtils.GetDataManager(_srcMutilLanguageType, this._dbDriver);

            //获取多语言数据
            var multlLanguageObjs = DataManagerUtils.ToArray(dataManager.Select(sql));

            return multlLanguageObjs;
        }
    }
}
