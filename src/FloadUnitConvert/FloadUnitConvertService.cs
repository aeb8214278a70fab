/*
 * Decides whether converting a quantity between two units is a floating conversion.
 * IsFloadUnitConvert loads both units through the BD_UNIT metadata and passes them to
 * IsFloadConvert; it returns false when the metadata is missing or both units do not come back.
 * Units in the same group float when either is marked ConvertType "1". Units in different groups
 * are first resolved to their groups' base units, and the material's conversion entry between
 * those two base units decides the answer.
 */
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using System.Linq;
namespace Kingdee.BOS.App.Core.FloadUnitConvert
{
    public class FloadUnitConvertService : IFloadUnitConvertService
    {
        #region IFloadUnitConvertService 成员
        public bool IsFloadUnitConvert(Context ctx, long materailId, long sourceUnitId, long targetUnitId)
        {
            var bret = false;
            DynamicObject sourceUnitObject = null;
            DynamicObject targetUnitObject = null;
            var serviceProvider = new MetaDataService();
            var unitMetaData = serviceProvider.Load(ctx, "BD_UNIT", true) as FormMetadata;
            if (unitMetaData == null)
            {
                return bret;
            }
            var viewSserceProvider = new ViewService();
            var objs = viewSserceProvider.Load(ctx, new object[] { sourceUnitId, targetUnitId },unitMetaData.BusinessInfo.GetDynamicObjectType());
            // Both ids must come back, or the result stays false. The units are then matched by
            // Id, so the order Load returns them in does not matter.
            if (objs != null && objs.Count() == 2)
            {
                sourceUnitObject = objs.Where(p => (long)p["Id"] == sourceUnitId).FirstOrDefault();
                targetUnitObject = objs.Where(p => (long)p["Id"] == targetUnitId).FirstOrDefault();
                bret = IsFloadConvert(ctx, materailId, sourceUnitObject, targetUnitObject, unitMetaData);
            }
            return bret;
        }
        #endregion

        private bool IsFloadConvert(Context ctx, long materialId, DynamicObject sourceUnitObj, DynamicObject targetUnitObj, FormMetadata unitMetaData)
        {
            var bret = false;
            var sourceUnitGroup = (long)sourceUnitObj["UnitGroupId_Id"];
            var targetUnitGroup = (long)targetUnitObj["UnitGroupId_Id"];
            long baseUnitId = 0;//源单计量单位组的基本计量单位
            long destUnitId = 0;//目标单计量单位组的基本计量单位
            var sourceBaseUnitNumber = "";
            var destBaseUnitNumber = "";

            // Within one group only the units' own ConvertType flags count and the material is not
            // consulted; a source with "1" and a target with "0" gives true.
            if (sourceUnitGroup == targetUnitGroup)//同一个计量单位组里的同样支持浮动换算
            {
                if (sourceUnitObj["ConvertType"].ToString() == "1" || targetUnitObj["ConvertType"].ToString() == "1")
                {
                    bret = true;
                }
            }
            else
            {
                // Across groups, each side is mapped to its group's base unit before the material
                // conversion table is queried.
                var serviceProvider = new MetaDataService();
                var viewSserceProvider = new ViewService();
                var unitGroupMetaData = serviceProvider.Load(ctx, "BD_UNITGROUP", true) as FormMetadata;
                //----------------取源单的基本计量单位----------------
                if ((bool)sourceUnitObj["IsBaseUnit"])
                {
                    // A unit flagged IsBaseUnit is its own base unit, which skips the two lookups
                    // below.
                    baseUnitId = (long)sourceUnitObj["Id"];
                }
                else
                {
                    // Reads the group's BaseUnitNumber and looks up the unit by FNUMBER. Element 0
                    // is read directly, so the group and a unit with that number are expected to
                    // exist.
                    var sourceUnitGroupObjs = viewSserceProvider.Load(ctx, new object[] { sourceUnitGroup }, unitGroupMetaData.BusinessInfo.GetDynamicObjectType());
                    sourceBaseUnitNumber = sourceUnitGroupObjs[0]["BaseUnitNumber"].ToString();
                    var parameter = new QueryBuilderParemeter();
                    parameter.BusinessInfo = unitMetaData.BusinessInfo;
                    // Apostrophes are doubled so the number stays one SQL string literal; A'B
                    // becomes FNUMBER = 'A''B'.
                    parameter.FilterClauseWihtKey = string.Format("FNUMBER = '{0}'", sourceBaseUnitNumber.Replace("'", "''"));
                    var objs = viewSserceProvider.Load(ctx, unitMetaData.BusinessInfo.GetDynamicObjectType(), parameter);
                    baseUnitId = (long)objs[0]["Id"];
                }

                //----------------取目标单的基本计量单位----------------
                if ((bool)targetUnitObj["IsBaseUnit"])
                {
                    destUnitId = (long)targetUnitObj["Id"];
                }
                else
                {
                    var destUnitgroupObjs = viewSserceProvider.Load(ctx, new object[] { targetUnitGroup }, unitGroupMetaData.BusinessInfo.GetDynamicObjectType());
                    destBaseUnitNumber = destUnitgroupObjs[0]["BaseUnitNumber"].ToString();
                    var parameter = new QueryBuilderParemeter();
                    parameter.BusinessInfo = unitMetaData.BusinessInfo;
                    parameter.FilterClauseWihtKey = string.Format("FNUMBER = '{0}'", destBaseUnitNumber.Replace("'", "''"));
                    var objs = viewSserceProvider.Load(ctx, unitMetaData.BusinessInfo.GetDynamicObjectType(), parameter);
                    destUnitId = (long)objs[0]["Id"];
                }

                //----------------查询当前物料下，基本计量单位与源计量单位和目标计量单位的换算关系----------------
                var metaData = serviceProvider.Load(ctx, "BD_MATERIALUNITCONVERT", true) as FormMetadata;

                var convertParameter = new QueryBuilderParemeter();
                convertParameter.BusinessInfo = metaData.BusinessInfo;
                // Matches an entry in either direction between the two base units. With material
                // 100 and base units 7 and 9 the filter reads FMATERIALID = 100 and
                // ((FCURRENTUNITID = 7 and FDESTUNITID = 9) or (FCURRENTUNITID = 9 and FDESTUNITID
                // = 7)).
                convertParameter.FilterClauseWihtKey = string.Format("FMATERIALID = {0} and ((FCURRENTUNITID = {1} and FDESTUNITID = {2}) or (FCURRENTUNITID = {2} and FDESTUNITID = {1}))",
                    materialId,
                    baseUnitId,
                    destUnitId);

                var convertRows = viewSserceProvider.Load(ctx, metaData.BusinessInfo.GetDynamicObjectType(), convertParameter);
                // Only the first matching entry is checked; no entry, or a ConvertType other than
                // "1", leaves the result false.
                if (convertRows != null && convertRows.Length > 0 && convertRows[0]["ConvertType"].ToString() == "1")
                {
                    bret = true;
                }
            }

            return bret;
        }
    }
}
