/*
 * Maps an attachment field during conversion. The value is first written like any other field.
 * Then, unless the client is OpenSearch or the target is not an AttachmentField, the mapped value
 * is read as a file ID and looked up on the file server, and a row with its ID, name and size is
 * appended to the target row's file-info collection. Context must be set before MappingValue runs,
 * because both the client check and the file service read it.
 */
using Kingdee.BOS.App.Core.FileServer;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Convertible.MappingHelper
{
    internal class MappingAttachmentField : MappingField
    {
        public Context Context
        {
            protected get;
            set;
        }

        public override void MappingValue()
        {
            /* 附件特殊处理：
             * 处理附件列表
             */

            base.MappingValue();

            if (this.Context.ClientType == ClientType.OpenSearch)
            {
                return;
            }
            var attachField = this.TargetField as AttachmentField;
            if (attachField == null)
            {
                return;
            }
            MappingFileInfo(attachField, this.DataEntity);
        }

        private void MappingFileInfo(AttachmentField attachField, DynamicObject activeRow)
        {
            string fileId = ObjectUtils.GetString(this.MapValue);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(fileId))
            {
                return;
            }
            var fileService = new FileServerService(this.Context);
            var res = fileService.GetKdFiles(new List<string>() { fileId });
            // Only a file whose ID matches exactly is used; if the ID is unknown, the list is left
            // unchanged, though base.MappingValue has already stored the raw ID.
            var file = res.FirstOrDefault(a => a.ID == fileId);
            if (file == null)
            {
                return;
            }
            // If the row has no file-info collection, the file is found but nothing is appended.
            DynamicObjectCollection atts = attachField.FileInfosRefProperty.GetValue(activeRow) as DynamicObjectCollection;
            if (atts != null)
            {
                //处理附件列表
                DynamicObject fileInfo = new DynamicObject(attachField.FileInfoObjectType);
                fileInfo["FileID"] = fileId;
                fileInfo["FileName"] = file.Name;
                fileInfo["FileSize"] = file.FileSize;
                atts.Add(fileInfo);
            }
        }
    }
}
