/*
 * Turns the source field keys in a conversion rule's field maps into readable name paths built
 * from the source form's entity and field names. The constructor loads the source form's business
 * info once, and every lookup starts from it. Lookups that follow a base data reference load the
 * referenced form through the same reader. SetMappingName is the entry point: it calls
 * GetFieldNamePath for each mapped source key, which either matches an entity key directly or
 * hands dotted paths to the recursive GetfieldNamePath.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.Operation;

namespace Kingdee.BOS.App.Core.Convertible.DesignerMetadataService
{
    internal class FieldNamePathService : AppServerObject
    {
        MetadataXmlReader _reader;
        BusinessInfo _sourceInfo;

        /// <summary>
        /// Loads the source form metadata right away, so a form id that does not load fails here
        /// rather than during name lookup.
        /// </summary>
        internal FieldNamePathService(Context ctx, string sourceFormId)
            : base(ctx)
        {
            _reader = new MetadataXmlReader(ctx);
            _sourceInfo = ((FormMetadata)_reader.Load(sourceFormId)).BusinessInfo;
        }
        /// <summary>
        /// Edits the field maps in place. First throws if the rule has no
        /// DefaultConvertPolicyElement policy.
        /// </summary>
        internal void SetMappingName(ref ConvertRuleMetaData metadata)
        {
            var policy = metadata.Rule.Policies.First(t => typeof(DefaultConvertPolicyElement).IsInstanceOfType(t)) as DefaultConvertPolicyElement;
            foreach (var item in policy.FieldMaps)
            {
                // Maps with a blank source key are left alone.
                if (!string.IsNullOrWhiteSpace(item.SourceFieldKey))
                {
                    item.SourceFieldName = this.GetFieldNamePath(item.SourceFieldKey);
                    // An empty path means the key could not be resolved. The name then holds a
                    // localized "field does not exist" message and the key is cleared, so the
                    // broken mapping no longer points at a field.
                    if (string.IsNullOrEmpty(item.SourceFieldName))
                    {
                        item.SourceFieldName = string.Format(ResManager.LoadKDString("字段“{0}”不存在！", "002057030012940", SubSystemType.BOS), item.SourceFieldKey);
                        item.SourceFieldKey = string.Empty;
                    }
                }

            }
        }

        /// <summary>
        /// Returns a localized label for an entity key, a localized sequence label for a row
        /// sequence key, or a dotted name path. It returns an empty string when the first segment
        /// is not a field of the source form.
        /// </summary>
        private string GetFieldNamePath(string fieldKeyPath)
        {
            Entity headEntity = _sourceInfo.Entrys.FirstOrDefault(t => t.Key.Equals(fieldKeyPath, System.StringComparison.OrdinalIgnoreCase));
            if (headEntity != null)
            {
                return string.Format(ResManager.LoadKDString("{0}.内码", "002057030008545", SubSystemType.BOS), headEntity.Name);
            }
            Entity subEntity;
            // Sequence keys are only tried when "Seq" or the "%^%" separator appears after the
            // first character.
            if (fieldKeyPath.IndexOf("Seq", System.StringComparison.OrdinalIgnoreCase) > 0 || fieldKeyPath.IndexOf("%^%") > 0)
            {
                // With the "%^%" separator, the text before it is taken as the entity key.
                string[] keyExts = fieldKeyPath.Split(new string[] { "%^%" }, StringSplitOptions.None);
                subEntity = _sourceInfo.Entrys.FirstOrDefault(t => t.Key.Equals(keyExts[0], System.StringComparison.OrdinalIgnoreCase));
                if (subEntity != null)
                {
                    return string.Format(ResManager.LoadKDString("{0}.序号", "002057030008548", SubSystemType.BOS), subEntity.Name);
                }
                // Tries each underscore prefix as an entity key. For "FEntity_FSeq", the prefix
                // "FEntity" matches when that entity's SeqFieldKey equals "FSeq". The last prefix
                // is the whole path, which the length check skips.
                string[] keys = fieldKeyPath.Split('_');
                for (int i = 1; i <= keys.Count(); i++)
                {
                    string entityKeyPrefix = string.Join("_", keys.Take(i).ToArray());
                    headEntity = _sourceInfo.Entrys.FirstOrDefault(t => t.Key.Equals(entityKeyPrefix, System.StringComparison.OrdinalIgnoreCase));
                    if (headEntity != null && fieldKeyPath.Length > entityKeyPrefix.Length && headEntity.SeqFieldKey.Equals(fieldKeyPath.Substring(entityKeyPrefix.Length + 1), System.StringComparison.OrdinalIgnoreCase))
                    {
                        return string.Format(ResManager.LoadKDString("{0}.序号", "002057030008548", SubSystemType.BOS), headEntity.Name);
                    }
                }
            }

            string fieldNamePath = string.Empty;
            var keyTemps = fieldKeyPath.Split('.');
            if (keyTemps.Length == 0)
            {
                return string.Empty;
            }
            var filed = _sourceInfo.GetField(keyTemps[0]);
            if (filed == null)
            {
                return string.Empty;
            }
            // The path starts with the entity that holds the first field, then the recursion adds
            // ".FieldName" segments. "FMaterialId.FNumber" gives "Entity.Material.Number".
            fieldNamePath = filed.Entity.Name.ToString();
            fieldNamePath += GetfieldNamePath(_sourceInfo, keyTemps, 0);
            return fieldNamePath;
        }

        /// <summary>
        /// Resolves fieldkeys[i] in info. It recurses into the lookup form only while more keys
        /// follow and the field is a base data field.
        /// </summary>
        private string GetfieldNamePath(BusinessInfo info, string[] fieldkeys, int i)
        {
            var fieldKey = fieldkeys[i];
            // An "Id" segment adds nothing, so a path ending in ".Id" stops at the previous name.
            if (fieldKey == "Id")
            {
                return string.Empty;
            }
            var filed = info.GetField(fieldKey);
            if (filed == null)
            {
                return string.Empty;
            }
            string name = "." + filed.Name.ToString();
            var baseField = filed as BaseDataField;
            if (i < fieldkeys.Length - 1 && baseField != null)
            {
                var lookUpObject = baseField.LookUpObject;
                // With no lookup form, this segment and everything after it are dropped, not just
                // the rest.
                if (lookUpObject == null || string.IsNullOrEmpty(lookUpObject.FormId))
                {
                    return string.Empty;
                }
                info = ((FormMetadata)_reader.Load(lookUpObject.FormId)).BusinessInfo;
                name += GetfieldNamePath(info, fieldkeys, i + 1);
            }
            return name;
        }
    }
}
