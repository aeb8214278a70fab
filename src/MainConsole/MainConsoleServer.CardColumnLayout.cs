/*
 * Saves and reads the card column layouts of a main-console layout solution.
 * SaveUserCardLayoutData loads a solution and, if it is system preset or owned by another user,
 * copies it into a new personal solution with a generated unique name. It then writes each card's
 * column and order from newcardlist into the FCardDetail entries and their FCardColumnLayout rows,
 * assigns keys and sequence numbers, and saves. GetCardDetailsForColLayout reads those rows back
 * for one column count, grouped by FColumnIndex and sorted by FColumnOrder. The
 * _personalLocalValue field is shared and is initialized lazily before any name is built.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.DataEntity.KDH5Card;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public partial class MainConsoleServer : IMainConsoleServer
    {

        /// <summary>
        /// 保存单据体布局数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="solutionid">卡片布局方案ID</param>
        /// <param name="newcardlist">新的卡片布局数据</param>
        /// <param name="layoutcols">卡片布局列数</param>
        /// <param name="errMsg">提示信息</param>
        /// <returns>保存成功实体对象</returns>
        public H5LayoutSolution SaveUserCardLayoutData(Context ctx, long solutionid, Dictionary<int, List<H5LayoutCadDetail>> newcardlist, int layoutcols, LocaleValue layoutName, out string errMsg,bool isCheckLayoutName=false)
        {
            // errMsg stays empty unless the layout-name check fails, so a null return with an
            // empty errMsg means the solution id was not found.
            errMsg = string.Empty;
            FormMetadata meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_H5CardLayoutSolution", true) as FormMetadata;
            IViewService viewServices = ServiceFactory.GetViewService(ctx);
            DynamicObject dydata = viewServices.LoadSingle(ctx, solutionid, meta.BusinessInfo) as DynamicObject;
            // An unknown solution id saves nothing and returns null.
            if (dydata == null)
            {
                return null;
            }

            bool isNewPersonal = false;
            bool isSysPreset = Convert.ToBoolean(ObjectUtils.GetString(dydata["FIsSysPreset"]));
            // Preset solutions and solutions created by other users are never edited in place; the
            // current user gets a personal copy instead. The cast assumes FCreateUserId_Id holds a
            // long.
            if (isSysPreset|| (long)dydata["FCreateUserId_Id"] != ctx.UserId)
            {

                // Clearing Id after cloning makes the later save insert a new solution rather than
                // overwrite the source.
                dydata = OrmUtils.Clone(dydata, false, true) as DynamicObject;
                dydata["Id"] = null;

                dydata["FIsOnlySelf"] = "1";
                dydata["FIsSysPreset"] = false;
                dydata["FIsDefaultLayout"] = "1";
                dydata["DocumentStatus"] = "C";

                dydata["FModifierUserId_Id"] = ctx.UserId;
                dydata["FModifyDate"] = DateTime.Now;
                dydata["FCreateUserId_Id"] = ctx.UserId;
                dydata["FCreateDate"] = DateTime.Now;


                H5LayoutSolution defH5LayoutSolution = null;
                // The current user's existing solutions supply the names that are already taken,
                // and their count (1 when the list is null) seeds the number used in generated
                // names.
                List<H5LayoutSolution> maps = GetCurrentUserLayoutSolution(ctx, out defH5LayoutSolution);
                if(_personalLocalValue==null)
                {
                    initPersonalLocalValue();
                }
                int layoutNum = maps == null ? 1 : maps.Count;
                LocaleValue localvalue = dydata["FLayoutName"] as LocaleValue;
                List<Tuple<int, string>> datatuple = new List<Tuple<int, string>>();
                // datatuple collects (language id, taken name) pairs: for each language of the
                // source name, every existing solution's name in that language, with "" for a
                // solution that has no WorkNames.
                if (localvalue != null && maps != null)
                {
                    //找出用户存在的name名称
                    foreach (var kvp in localvalue)
                    {
                        datatuple.AddRange(maps.Select(x => x.WorkNames).Select(y => new Tuple<int, string>(kvp.Key, y == null ? "" : y[kvp.Key])).ToList());

                    }

                }
                else if(localvalue != null)
                {
                    //加载方案多语属性为空，以当前语言填充多语属性
                    foreach (var kvp in localvalue)
                    {
                        datatuple.Add(new Tuple<int, string>(kvp.Key,kvp.Value));                       
                    }                            
                }
                else
                {
                    // A name that is not multilingual is treated as a single entry under the
                    // user's current language.
                    datatuple.Add(new Tuple<int, string>(ctx.UserLocale.LCID,ObjectUtils.GetString(dydata["FLayoutName"])));
                }
            

                // One generated name is produced per distinct language in the collected pairs.
                var lcidlist = datatuple.Select(x => x.Item1).Distinct();

                LocaleValue resultvalue = new LocaleValue();
                foreach (int lcid in lcidlist)
                {
                    // The personal marker is taken per language and falls back to a localized
                    // resource string when it is blank for that language.
                    string pervalue = _personalLocalValue.GetString(lcid);
                    if(ObjectUtils.IsNullOrEmptyOrWhiteSpace(pervalue))
                    {
                        pervalue = ResManager.LoadKDString("个人", "002002030037037", SubSystemType.BOS);
                    }
                    List<Tuple<int, string>> entdata = datatuple.Where(x => x.Item1 == lcid).ToList();
                    // Builds a candidate name for this language. The caller's layoutName is used
                    // bare on the first attempt and with a "(marker step)" suffix on later ones.
                    // If it is blank, the source name in this language gets the suffix. If that is
                    // also blank, the string form of FLayoutName gets the suffix.
                    Func<int, bool, string> fomat = (step,firstget) =>
                    {
                        string format = "";
                        if (layoutName != null)
                        {
                            format = layoutName[lcid];
                            if (!firstget)
                                format += string.Format("({0}{1})", pervalue, step);
                        }
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(format)&&localvalue != null)
                        {
                            format = localvalue[lcid];
                            format += string.Format("({0}{1})", pervalue, step);
                        }
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(format))
                        {
                            format = ObjectUtils.GetString(dydata["FLayoutName"]);
                            format += string.Format("({0}{1})", pervalue, step);
                        }
                        // Keeping the last 50 characters rather than the first preserves the step
                        // number, so retried candidates stay distinct after trimming.
                        if(format.Length>50)
                        {
                            format = format.Substring(format.Length-50);
                        }
                        return format;
                    };
                    // Example: layoutName is "Home", the user has 2 solutions and one is already
                    // named "Home". The first candidate "Home" is taken, layoutNum becomes 3, and
                    // "Home(marker3)" is stored if that name is free.
                    string sname = fomat(layoutNum,true);
                    // Retries until no taken name in this language matches. layoutNum is not reset
                    // between languages, so a later language continues from the number reached by
                    // an earlier one.
                    while (entdata.Count(x=>x.Item2==sname)>0)
                    {
                        layoutNum++;
                        sname = fomat(layoutNum, false);
                        
                    }
                    resultvalue[lcid] = sname;
                }

                dydata["FLayoutName"] = resultvalue;




                // The copied header gets its new primary key before its entries are rebuilt.
                var seqReader = new SequenceReader(ctx);
                seqReader.AutoSetPrimaryKey(new DynamicObject[] { dydata }, dydata.DynamicObjectType);

                // The copy starts with no cards, users or roles. Because isNewPersonal is set,
                // every card in newcardlist is re-added below through the add path.
                DynamicObjectCollection cards = dydata["FCardDetail"] as DynamicObjectCollection;
                cards.Clear();
                DynamicObjectCollection users = dydata["CARDLAYOUT_USER"] as DynamicObjectCollection;
                users.Clear();
                // A user entry is added to the copy only for this one specific user id. For every
                // other user the copy has no user entries.
                if (ctx.UserId == 16394)
                {
                    DynamicObject newuser = new DynamicObject(users.DynamicCollectionItemPropertyType);
                    newuser["UserId_Id"] = ctx.UserId;
                    newuser["ModifyDateUser"] = DateTime.Now;
                    users.Add(newuser);
                    seqReader.AutoSetPrimaryKey(new DynamicObject[] { newuser }, newuser.DynamicObjectType);
                }
               
              
                DynamicObjectCollection roles = dydata["CARDLAYOUT_ROLE"] as DynamicObjectCollection;
                roles.Clear();

                isNewPersonal = true;
            }
            else if(isCheckLayoutName)
            {
                // For the user's own solution, when the check is requested, each language of the
                // stored name takes the caller's value if that value is non-blank and different.
                // Otherwise the stored value is kept, and the result must then pass the uniqueness
                // check.
                LocaleValue templayoutname = dydata["FLayoutName"] as LocaleValue;
                if( templayoutname != null && layoutName != null)
                {
                    LocaleValue resultName = new LocaleValue();
                    bool isChanagName = false;
                    foreach (var kvv in templayoutname)
                    {

                        // Only languages already present in the stored name are considered; extra
                        // languages in layoutName are ignored.
                        if (!string.IsNullOrWhiteSpace(layoutName[kvv.Key]) && kvv.Value != layoutName[kvv.Key])
                        {
                            resultName[kvv.Key] = layoutName[kvv.Key];
                            isChanagName = true;

                        }
                        else
                        {
                            resultName[kvv.Key] = templayoutname[kvv.Key];
                        }
                        
                    }
                    if(isChanagName)
                    {
                        dydata["FLayoutName"] = resultName;
                    }
                }
                // A plain-string name is wrapped under the user's current language so the check
                // always receives a LocaleValue.
                LocaleValue dydatalayoutname=dydata["FLayoutName"] as LocaleValue;
                if( dydatalayoutname== null)
                {
                    dydatalayoutname = new LocaleValue(dydata["FLayoutName"].ToString(), ctx.UserLocale.LCID);
                }
                // A non-empty message from the name check aborts the save and returns null.
                errMsg = CheckLayoutSolutionName(ctx, dydatalayoutname,solutionid);
                if (!string.IsNullOrWhiteSpace(errMsg))
                {
                    return null;
                }
            }

           

            DynamicObjectCollection cardcols = dydata["FCardDetail"] as DynamicObjectCollection;

         
            DynamicObject dycolls = null;
           
            Entity subbusinessInfo = meta.BusinessInfo.GetEntity("FCardColumnLayout");
            // Each key of newcardlist is a column number in the layoutcols-column layout, and its
            // value holds the cards placed in that column.
            foreach (var kv in newcardlist)
            {
                List<H5LayoutCadDetail> cards = kv.Value;

                foreach (H5LayoutCadDetail hcd in cards)
                {
                    dycolls = null;
                    DynamicObjectCollection subcolls = null;
                    // Add path: the card has no entry id yet, the solution is a fresh personal
                    // copy, or the caller marked it as added. A card marked deleted here is simply
                    // not created.
                    if (hcd.DetailEntryID == 0 || isNewPersonal || hcd.IsAddCard )
                    {
                        if (hcd.IsDeleteCard)
                        {
                            continue;
                        }
                        dycolls = new DynamicObject(cardcols.DynamicCollectionItemPropertyType);
                        dycolls["FCARDID_Id"] = hcd.CardId;
                        cardcols.Add(dycolls);

                        subcolls = dycolls["FCardColumnLayout"] as DynamicObjectCollection;
                        // Pads the new entry's column-layout rows so that it has at least
                        // layoutcols rows, one for each column count from 1 to layoutcols.
                        int currsubct = subcolls == null ? 0 : subcolls.Count;
                        if (currsubct < layoutcols)
                        {
                            if (subcolls == null)
                            {
                                subcolls = new DynamicObjectCollection(subbusinessInfo.DynamicObjectType);
                              
                            }
                            for(int subct=0;subct< (layoutcols - currsubct);subct++)
                            {
                                subcolls.Add(new DynamicObject(subbusinessInfo.DynamicObjectType));
                            }
                        }

                    }
                    else
                    {
                        // Update path: the entry is found by its id. Ids not found are skipped,
                        // and deleted cards are removed from the solution.
                        dycolls = cardcols.FirstOrDefault(x => Convert.ToInt64(x["Id"]) == hcd.DetailEntryID);
                        if (dycolls == null)
                        {
                            continue;
                        }
                        if (hcd.IsDeleteCard)
                        {
                            cardcols.Remove(dycolls);
                            continue;
                        }
                        subcolls = dycolls["FCardColumnLayout"] as DynamicObjectCollection;
                    }
                    // Row i holds the card's position in the (i+1)-column layout. A row whose
                    // FColumnLayoutCols is still 0 is stamped with its column count and a
                    // generated name.
                    for (int i = 0;i < layoutcols; i++)
                    {
                        DynamicObject sub = null;
                        if (i + 1 > subcolls.Count)
                        {
                            sub = new DynamicObject(subbusinessInfo.DynamicObjectType);
                            subcolls.Add(sub);
                        }
                        else
                        {
                            sub = subcolls[i];
                        }

                        if (Convert.ToInt32(sub["FColumnLayoutCols"]) == 0)
                        {
                            sub["FColumnLayoutCols"] = i + 1;
                            sub["FColumnLayoutName"] = string.Format("{0} columns layout", i + 1);

                        }


                        // Only the row for the requested layoutcols takes the column and order
                        // supplied by the caller. Rows for other column counts keep any values
                        // they already have.
                        if (i + 1 == layoutcols)
                        {
                            sub["FColumnIndex"] = kv.Key;
                            sub["FColumnOrder"] = hcd.ColumnOrder;
                           
                        }
                        else if (Convert.ToInt32(sub["FColumnIndex"]) == 0)
                        {
                            // An unset row for a smaller layout gets a default column from the
                            // entry count modulo the column count, with 0 mapped to the last
                            // column. Example: with 5 entries and i = 1 (two columns), 5 % 2 = 1
                            // gives column 1, while 4 entries give 0, which becomes column 2.
                            int ind = cardcols.Count % (i + 1);
                            if (ind == 0)
                            {
                                ind = i + 1;
                            }
                            sub["FColumnIndex"] = ind;
                            sub["FColumnOrder"] = hcd.ColumnOrder;
                       
                        }
                    }
                }
            }


            // After placement, entries are numbered SEQ 1, 2, 3… in collection order. Entries and
            // rows whose Id is still 0 receive primary keys in one batch per type.
            if (cardcols != null)
            {
                List<DynamicObject> newcardcol = new List<DynamicObject>();
                List<DynamicObject> newcols = new List<DynamicObject>();
                SequenceReader seqReader = new SequenceReader(ctx);
                int seq = 1;
                foreach (DynamicObject carddetail in cardcols)
                {
                    if (Convert.ToInt64(carddetail["Id"]) == 0)
                    {
                        newcardcol.Add(carddetail);
                    }
                    DynamicObjectCollection cardsubcols = carddetail["FCardColumnLayout"] as DynamicObjectCollection;
                    if (cardsubcols != null)
                    {
                        foreach (DynamicObject cardsubcol in cardsubcols)
                        {
                            if (Convert.ToInt64(cardsubcol["Id"]) == 0)
                            {
                                newcols.Add(cardsubcol);
                            }
                        }
                    }
                    carddetail["SEQ"] = seq;
                    seq++;
                }
                if (newcardcol.Count > 0)
                {
                    seqReader.AutoSetPrimaryKey(newcardcol.ToArray(), cardcols.DynamicCollectionItemPropertyType);
                }
                if (newcols.Count > 0)
                {
                    seqReader.AutoSetPrimaryKey(newcols.ToArray(), subbusinessInfo.DynamicObjectType);
                }
            }

            // A new personal solution gets a bill number from the numbering service. If none is
            // returned, it keeps the copied number with "(Personal)" appended.
            if (isNewPersonal)
            {
                var newbillno = ServiceFactory.GetBusinessDataService(ctx).BatchGetBillNo(ctx, meta.BusinessInfo, new DynamicObject[] { dydata });
                if(newbillno!=null&&newbillno.Count>0)
                    dydata["BillNo"] = newbillno[0];
                else
                    dydata["BillNo"] = ObjectUtils.GetString(dydata["BillNo"]) + "(Personal)";

            }
            var service = ServiceHelper.GetService<IBusinessDataService>();
            // The header and all its entries are saved in one call, and the returned object is
            // built with the isNewPersonal flag.
            service.Save(ctx, new DynamicObject[] { dydata });
            return CreateH5LayoutSolution(ctx, dydata, isNewPersonal) ;
        }

        /// <summary>
        /// 自动获取新的个人方案名
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="localname">名称</param>
        /// <returns></returns>
        public string GetCreatePersonalLayoutName(Context ctx, string localname)
        {
            // Counts every solution created by the current user, and the count plus one becomes
            // the number in the name. Example: 2 existing solutions and "Home" give
            // "Home(marker3)". The result is not checked against existing names.
            string sqlcount = "SELECT COUNT(*) CNUM FROM T_BAS_H5CARDLAYOUTSOLUTION WHERE FCREATEUSERID=@FCREATEUSERID";
            SqlParam[] parameters = new SqlParam[] { new SqlParam("@FCREATEUSERID", KDDbType.Int32, ctx.UserId) };           
            int max = DBUtils.ExecuteScalar<int>(ctx, sqlcount, 0, parameters);
            // A blank name falls back to a localized default title.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(localname))
            {
                localname = ResManager.LoadKDString("新版主页", "002002000021823", SubSystemType.BOS);
            }
            string format = "";
            if (_personalLocalValue == null)
            {
                initPersonalLocalValue();                        
            }
            // Unlike the save path, this uses the whole marker value's string form rather than a
            // per-language lookup.
            string pervalue = _personalLocalValue.ToString();
            
            format = localname + string.Format("({0}{1})", pervalue, max + 1);
            return format;
        }


        public int GetSolutionCardMaxLayoutColumn(Context ctx, long solutionid)
        {
           
            // Returns the highest FColumnLayoutCols stored for any card entry of the solution.
            string sql = "select max(FCOLUMNLAYOUTCOLS) from T_BAS_H5CARDCOLUMNLAYOUT where FENTRYID in (select FENTRYID from T_BAS_H5LAYOUTCARDDETAIL where FID=@FID)";
            SqlParam[] sqlParam =  new SqlParam[] { new SqlParam("@FID", KDDbType.Int64, solutionid) };
            int maxColumn = DBUtils.ExecuteScalar<int>(ctx, sql, 4, sqlParam);
            return maxColumn;
        }

        public Dictionary<int, List<H5LayoutCadDetail>> GetCardDetailsForColLayout(Context ctx, long solutionid, int layoutcols)
        {
            int maxColumn = GetSolutionCardMaxLayoutColumn(ctx, solutionid);
            // Clamps the requested column count to the largest one stored. Example: a request for
            // 5 columns against a stored maximum of 3 reads the 3-column layout.
            if(layoutcols>maxColumn)
            {
                layoutcols = maxColumn;
            }
            FormMetadata meta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_H5CardLayoutSolution", true) as FormMetadata;
            IViewService viewServices = ServiceFactory.GetViewService(ctx);
            DynamicObject dydata = viewServices.LoadSingle(ctx, solutionid, meta.BusinessInfo) as DynamicObject;
            // An unknown solution id yields an empty dictionary rather than null.
            if (dydata == null)
            {
                return new Dictionary<int, List<H5LayoutCadDetail>>();
            }
            else
            {
                return GetCardDetailsForColLayout(ctx, dydata, layoutcols);
            }



        }

        /// <summary>
        /// 获取方案列布局数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="solutionDyObj"></param>
        /// <param name="layoutcols">布局列</param>
        /// <returns></returns>
        public Dictionary<int, List<H5LayoutCadDetail>> GetCardDetailsForColLayout(Context ctx, DynamicObject solutionDyObj, int layoutcols)
        {
            // A null solution or a missing card collection yields an empty dictionary, so callers
            // never receive null.
            if (solutionDyObj == null)
            {
                return new Dictionary<int, List<H5LayoutCadDetail>>();
            }
            DynamicObjectCollection cardcols = solutionDyObj["FCardDetail"] as DynamicObjectCollection;
            if (cardcols == null)
            {
                return new Dictionary<int, List<H5LayoutCadDetail>>();
            }
            IViewService viewServices = Kingdee.BOS.Contracts.ServiceFactory.GetViewService(ctx);
            FormMetadata cardtypemeta = ServiceHelper.GetService<IMetaDataService>().Load(ctx, "BOS_H5LayOutCardType", true) as FormMetadata;
            Dictionary<int, List<H5LayoutCadDetail>> result = new Dictionary<int, List<H5LayoutCadDetail>>();

            // Caches card types by id so each type is loaded at most once per call.
            Dictionary<long, DynamicObject> cardtypes = new Dictionary<long, DynamicObject>();

            for (int cc = 0; cc < cardcols.Count; cc++)
            {
                DynamicObject carddetail = cardcols[cc];
                // Entries without a card id are skipped.
                if (Convert.ToInt64(carddetail["FCARDID_Id"]) > 0)
                {
                    DynamicObjectCollection cardsubcols = carddetail["FCardColumnLayout"] as DynamicObjectCollection;
                    if (cardsubcols != null)
                    {
                        foreach (DynamicObject cardsubcol in cardsubcols)
                        {
                            // Only rows for the requested column count are read; rows for other
                            // layouts are ignored.
                            if (layoutcols == Convert.ToInt32(cardsubcol["FColumnLayoutCols"]))
                            {
                                int colindex = Convert.ToInt32(cardsubcol["FColumnIndex"]);
                                // The key is created before the index is checked, so a row with
                                // column index 0 leaves an empty list under key 0.
                                if(!result.ContainsKey(colindex))
                                {
                                    result.Add(colindex, new List<H5LayoutCadDetail>());
                                }


                                if (Convert.ToInt32(cardsubcol["FColumnIndex"]) > 0)
                                {
                                    DynamicObject cardtypeobj = carddetail["FCARDID"] as DynamicObject;
                                    // A card is skipped when its card object is missing, its
                                    // ForbidStatus is null, or its ForbidStatus is "B".
                                    if (cardtypeobj == null || cardtypeobj["ForbidStatus"] == null || ObjectUtils.GetString(cardtypeobj["ForbidStatus"]) == "B")
                                    {
                                        continue;
                                    }


                                    H5LayoutCadDetail hcd = new H5LayoutCadDetail();
                                    hcd.CardId = Convert.ToInt64(carddetail["FCARDID_Id"]);
                                    hcd.DetailDynamicObjct = carddetail;


                                    hcd.ColumnIndex = Convert.ToInt32(cardsubcol["FColumnIndex"]);
                                    hcd.ColumnOrder = Convert.ToInt32(cardsubcol["FColumnOrder"]);
                                    // The solution id is parsed from the string form of Id, and 0
                                    // is used when Id is null.
                                    hcd.SoultionID = solutionDyObj["Id"] == null ? 0 : long.Parse(ObjectUtils.GetString(solutionDyObj["Id"]));
                                    hcd.LayoutColumns = layoutcols;

                                    hcd.DetailEntryID = Convert.ToInt64(carddetail["Id"]);
                                    hcd.CardTypeID = cardtypeobj == null ? 0 : Convert.ToInt64(cardtypeobj["FCardType_Id"]);
                                    hcd.IsAllowRepeat = ObjectUtils.GetString(cardtypeobj["FIsRepeat"]) == "1";
                                    if (hcd.CardTypeID > 0)
                                    {
                                        if (!cardtypes.ContainsKey(hcd.CardTypeID))
                                        {
                                            // The loaded card type is cached even when the load
                                            // returns null, so a missing type is not queried
                                            // again.
                                            DynamicObject tempDy = viewServices.LoadSingle(ctx, hcd.CardTypeID, cardtypemeta.BusinessInfo) as DynamicObject;

                                            cardtypes.Add(hcd.CardTypeID, tempDy);
                                        }
                                        hcd.CardTypeDynamicObjct = cardtypes[hcd.CardTypeID];

                                    }

                                    result[colindex].Add(hcd);
                                }



                            }
                        }
                    }
                }
            }
            // Each column is sorted by ColumnOrder. OrderBy is stable, so cards with equal order
            // keep their entry order.
            foreach (int key in result.Keys.ToList())
            {
                result[key] = result[key].OrderBy(x => x.ColumnOrder).ToList();
            }
            return result;
        }





      

    }
}
