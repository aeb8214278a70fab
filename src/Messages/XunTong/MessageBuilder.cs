/*
 * Builds the key/value payload for one XunTong push and records which message type that payload
 * implies. The public constructor fills the dictionary through CreateMessage and keeps the HTML
 * body and temp directory only when both are non-blank. GetMessage must then be called to add the
 * "zip" entry, turning stored HTML into a zip file when present. The type starts as High, becomes
 * Url when a URL is given and ZipFile when a picture or zip is added; later steps overwrite
 * earlier ones.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Msg;
using Kingdee.Xuntong;
using Kingdee.Xuntong.Util;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    public class MessageBuilder
    {
        /// <summary>
        /// 业务数据
        /// </summary>
        private Dictionary<string, object> _message;

        /// <summary>
        /// 消息类型
        /// </summary>
        private MessageTypeEnum _messageTypeEnum = MessageTypeEnum.High;

        /// <summary>
        /// Set together with _tempZipPath or not at all, so GetMessage can test both to decide
        /// whether to build a zip.
        /// </summary>
        private string _html;

        private string _tempZipPath;

        public MessageBuilder(XunTongMessage message, string tempZipPath)
        {
            CreateMessage(message.Date, message.Title, message.Text, message.Url, message.Pic, message.Name, message.AppId, message.Todo,message.ToEid,message.TodoMsgIds, message.extendFields);
            // With either value blank, _html stays null and GetMessage later adds an empty "zip"
            // entry instead of building a file.
            if (string.IsNullOrWhiteSpace(tempZipPath) || string.IsNullOrWhiteSpace(message.Html))
            {
                return;
            }
            this._html = message.Html;
            this._tempZipPath = tempZipPath;
        }

        private MessageBuilder(string date = "", string title = "", string text = "", string url = "", string appId = "")
        {
            CreateMessage(date, title, text, url, "", "",appId);
        }

        /// <summary>
        /// Unlike the public constructor, this one rejects a blank HTML body or temp path by
        /// throwing instead of silently skipping the zip.
        /// </summary>
        private MessageBuilder(string html, string tempZipPath,string date = "", string title = "", string text = "", string url = "", string appId = "")
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                throw new ArgumentNullException("html is null");
            }
            if (string.IsNullOrWhiteSpace(tempZipPath))
            {
                throw new ArgumentNullException("tempZipPath is null");
            }
            
            CreateMessage(date, title, text, url, "", "", appId);
            this._html = html;
            this._tempZipPath = tempZipPath;
        }

        private void CreateMessage(string date = "", string title = "", string text = "", string url = "", string pic = "", string name = "", string appId = "", int todo = 0, string toEid = "", string toSourceId = "", ExtendFields extendFields = null)
        {
            this._message = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(date))
            {
                this._message.Add("date", date);
            }
            else
            {
                // Local server time, not UTC, formatted to the second.
                this._message.Add("date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }

            if (!string.IsNullOrWhiteSpace(title))
            {
                this._message.Add("title", title);
            }
            else
            {
                this._message.Add("title", "");
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                this._message.Add("text", text);
            }
            else
            {
                this._message.Add("text", "");
            }

            if (!string.IsNullOrWhiteSpace(url))
            {
                this._message.Add("url", url);
                this._messageTypeEnum = MessageTypeEnum.Url;
            }
            else
            {
                this._message.Add("url", "");
            }

            if (!string.IsNullOrWhiteSpace(pic))
            {
                this._message.Add("pic", pic);
                // Name is added whenever a picture exists, even if name itself is blank.
                this._message.Add("name", name);
                this._messageTypeEnum = MessageTypeEnum.ZipFile;
            }
            if(!string.IsNullOrWhiteSpace(appId))
            {
                this._message.Add("appid", appId);
            }
            if (!string.IsNullOrWhiteSpace(toEid))
            {
                this._message.Add("toEid", toEid);
            }
            if (!string.IsNullOrWhiteSpace(toSourceId))
            {
                this._message.Add("sourceid",  toSourceId);
            }
            if (extendFields != null)
            {
                this._message.Add("extendFields",extendFields);
            }
            this._message.Add("todo", todo);
        }

        /// <summary>
        /// Uses Dictionary.Add for "zip", so a second call on the same builder throws on the
        /// duplicate key; call it once and keep the returned dictionary, which is the builder's own
        /// instance rather than a copy.
        /// </summary>
        public Dictionary<string, object> GetMessage()
        {
            if (!string.IsNullOrWhiteSpace(_html) && !string.IsNullOrWhiteSpace(_tempZipPath))
            {
                // The archive is built from the HTML under the temp directory; any failure there
                // propagates to the caller.
                var zipFile = FileUtil.GetZipFileFromHtmlContent(_html,_tempZipPath);
                this._message.Add("zip", zipFile);
                this._messageTypeEnum = MessageTypeEnum.ZipFile;
            }
            else
            {
                this._message.Add("zip", "");
            }
            return this._message;
        }

        /// <summary>
        /// Variant that zips an existing file instead of HTML; both paths are required and it also
        /// switches the type to ZipFile.
        /// </summary>
        private Dictionary<string, object> GetMessage(string filePath,string tempZipPath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException("filePath is null");
            }
            if (string.IsNullOrWhiteSpace(tempZipPath))
            {
                throw new ArgumentNullException("tempZipPath is null");
            }
            var zipFile = FileUtil.GetZipFileFromFile(filePath,tempZipPath);
            this._message.Add("zip", zipFile);
            this._messageTypeEnum = MessageTypeEnum.ZipFile;
            return this._message;
        }

        public MessageTypeEnum MessageTypeEnum
        {
            get { return _messageTypeEnum; }
        }
    }
}
