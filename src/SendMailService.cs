using System;
using System.Collections.Generic;
using System.Net.Mail;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.DynamicForm;
using System.Linq;
using System.IO;
using Kingdee.BOS.Msg;
using System.Data;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.App.Core.Report;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm;
using System.Reflection;
using Kingdee.BOS.App.Core.Printing;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 邮件发送服务实现类
    /// </summary>
    public class SendMailService : ISendMailService
    {
        #region 邮件发送

        /// <summary>
        /// 发送当前单据表单数据到指定邮箱
        /// </summary>
        /// <param name="view">动态表单视图对象</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文内容</param>
        /// <param name="address">邮件接收人</param>
        /// <param name="ids">邮件附件（当前单据PDF文件）</param>
        /// <param name="sendPdfFlag">是否发送单据PDF文件</param>
        /// <param name="sendExcelFlag">是否发送单据Excel文件</param>
        /// <returns>发送结果</returns>
        public ResultInfo Send(IDynamicFormView view, string title, string message, string[] address, string[] ids, bool sendPdfFlag, bool sendExcelFlag)
        {
            // The sender defaults to the user of the view's context. The view is read here before
            // any null check, so callers must pass a non-null view.
            return Send(view, view.Context.UserId, title, message, address, ids, sendPdfFlag, sendExcelFlag);
        }

        /// <summary>
        /// 发送当前单据表单数据到指定邮箱
        /// </summary>
        /// <param name="view">动态表单视图对象</param>
        /// <param name="senderUserId">发送人</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文内容</param>
        /// <param name="address">邮件接收人</param>
        /// <param name="ids">邮件附件（当前单据PDF文件）</param>
        /// <param name="sendPdfFlag">是否发送单据PDF文件</param>
        /// <param name="sendExcelFlag">是否发送单据Excel文件</param>
        /// <returns>发送结果</returns>
        public ResultInfo Send(IDynamicFormView view, long senderUserId, string title, string message, string[] address, string[] ids, bool sendPdfFlag, bool sendExcelFlag)
        {
            // Starts as a failure. Each guard below sets Message and returns it, and only the
            // delegated send can turn the result into a success.
            ResultInfo result = new ResultInfo
            {
                Successful = false
            };
            // Subject and body must both hold non-whitespace text. A null view is reported with
            // the same subject-and-body message.
            if (view == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(title) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(message))
            {
                result.Message = ResManager.LoadKDString("请填写邮件标题和内容!", "002002030031767", SubSystemType.BOS, new object[0]);
                return result;
            }
            var mailValidateResult = CheckEmail(address);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mailValidateResult.Item1))
            {
                result.Message = mailValidateResult.Item1;
                return result;
            }
            // Blank entries are dropped by CheckEmail, and a null or empty array yields an empty
            // list, so both of those cases end at this missing-recipient message.
            var mailAddressList = mailValidateResult.Item2;
            if (ListUtils.IsEmpty(mailAddressList))
            {
                result.Message = ResManager.LoadKDString("请添加收件人邮箱地址!", "002002030028261", SubSystemType.BOS, new object[0]);
                return result;
            }
            // Sender settings come from the user's mail account setting record. A null result
            // means the user has no record. A record without a linked server yields only From and
            // FromName, so SmtpHost is blank and the same message is shown.
            var ctx = view.Context;
            var emailInfo = GetEmailMessageInfoByUserId(ctx, senderUserId);
            if (emailInfo == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.SmtpHost))
            {
                result.Message = ResManager.LoadKDString("请设置当前用户的邮件发送服务器地址！", "002014030028321", SubSystemType.BOS, new object[0]);
                return result;
            }
            // A sender address is required even when a server is configured, because the message
            // needs a From value.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.From))
            {
                result.Message = ResManager.LoadKDString("请设置当前用户邮箱地址!", "002002030028260", SubSystemType.BOS, new object[0]);
                return result;
            }
            // The original address array is passed on, not the validated list, and the final
            // overload checks the recipients again. Only host, port, SSL flag and credentials
            // travel on. Send type, protocol and extra parameters are looked up again by host name
            // in the widest overload.
            return Send(view, senderUserId, emailInfo.SmtpHost, emailInfo.SmtpPort, emailInfo.EnableSSL, emailInfo.From, emailInfo.UserName, emailInfo.Password, title, message, address, ids, sendPdfFlag, sendExcelFlag);
        }

        /// <summary>
        /// 发送当前单据表单数据到指定邮箱
        /// </summary>
        /// <param name="view">动态表单视图对象</param>
        /// <param name="fromUserId">指定用户</param>
        /// <param name="smtpHost">指定邮件发送服务器</param>
        /// <param name="port">指定邮件发送端口</param>
        /// <param name="isSSL">是否SSL安全连接</param>
        /// <param name="fromMail">指定发送人邮件</param>
        /// <param name="fromMailUser">指定发送人邮件登录账户</param>
        /// <param name="pwd">指定发送人邮件登陆密码</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文</param>
        /// <param name="address">邮件接收人</param>
        /// <param name="ids">邮件附件（当前单据PDF文件）</param>
        /// <param name="sendPdf">是否发送单据PDF文件</param>        
        /// <param name="sendExcel">是否发送单据Excel文件</param>
        /// <returns>发送结果</returns>
        public ResultInfo Send(IDynamicFormView view, long fromUserId, string smtpHost, int port, bool isSSL, string fromMail, string fromMailUser, string pwd, string title, string message, string[] address, string[] ids, bool sendPdf, bool sendExcel)
        {
            // The isSSL argument is handed on as the next overload's STARTTLS flag. The file paths
            // are null, so a requested PDF or Excel attachment is exported from the view rather
            // than taken from an existing file.
            return Send(view, fromUserId, smtpHost, port, isSSL, fromMail, fromMailUser, pwd, title, message, address, ids, sendPdf, null, sendExcel, null);
        }

        /// <summary>
        /// 发送当前单据表单数据到指定邮箱
        /// </summary>
        /// <param name="view">动态表单视图对象</param>
        /// <param name="fromUserId">指定用户</param>
        /// <param name="smtpHost">指定邮件发送服务器</param>
        /// <param name="port">指定邮件发送端口</param>
        /// <param name="isSTARTTLS">是否STARTTLS安全连接</param>
        /// <param name="fromMail">指定发送人邮件</param>
        /// <param name="fromMailUser">指定发送人邮件登录账户</param>
        /// <param name="pwd">指定发送人邮件登陆密码</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文</param>
        /// <param name="address">邮件接收人</param>
        /// <param name="ids">邮件附件（当前单据PDF文件）</param>
        /// <param name="sendPdf">是否发送单据PDF文件</param>        
        /// <param name="pdfFilePath">单据PDF文件路径（存储识别发送PDF单据用）</param>
        /// <param name="sendExcel">是否发送单据Excel文件</param>
        /// <param name="excelFilePath">单据Excel文件路径（存储识别发送Excel单据用）</param>
        /// <returns>发送结果</returns>
        public ResultInfo Send(IDynamicFormView view, long fromUserId, string smtpHost, int port, bool isSTARTTLS, string fromMail, string fromMailUser, string pwd, string title, string message, string[] address, string[] ids, bool sendPdf, string pdfFilePath, bool sendExcel, string excelFilePath)
        {
            // The SSL flag is fixed to false and cc to null. Both flags are later OR-ed into
            // EnableSSL, so isSTARTTLS alone decides encryption on this path.
            return Send(view, fromUserId, smtpHost, port, false, isSTARTTLS, fromMail, fromMailUser, pwd, title, message, address, null, ids, sendPdf, pdfFilePath, sendExcel, excelFilePath);
        }

        /// <summary>
        /// 发送当前单据表单数据到指定邮箱
        /// </summary>
        /// <param name="view">动态表单视图对象</param>
        /// <param name="fromUserId">指定用户</param>
        /// <param name="smtpHost">指定邮件发送服务器</param>
        /// <param name="port">指定邮件发送端口</param>
        /// <param name="isSSL">是否SSL安全连接</param>
        /// <param name="isSTARTTLS">是否STARTTLS安全连接</param>
        /// <param name="fromMail">指定发送人邮件</param>
        /// <param name="fromMailUser">指定发送人邮件登录账户</param>
        /// <param name="pwd">指定发送人邮件登陆密码</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文</param>
        /// <param name="address">邮件接收人</param>
        /// <param name="cc">抄送人</param>
        /// <param name="ids">邮件附件（当前单据PDF文件）</param>
        /// <param name="sendPdf">是否发送单据PDF文件</param>        
        /// <param name="pdfFilePath">单据PDF文件路径（存储识别发送PDF单据用）</param>
        /// <param name="sendExcel">是否发送单据Excel文件</param>
        /// <param name="excelFilePath">单据Excel文件路径（存储识别发送Excel单据用）</param> 
        /// <returns>发送结果</returns>
        public ResultInfo Send(
            IDynamicFormView view,
            long fromUserId,
            string smtpHost,
            int port,
            bool isSSL,
            bool isSTARTTLS,
            string fromMail,
            string fromMailUser,
            string pwd,
            string title,
            string message,
            string[] address,
            string[] cc,
            string[] ids,
            bool sendPdf,
            string pdfFilePath,
            bool sendExcel,
            string excelFilePath)
        {
            // Adds an empty export file name, which is passed through unchanged to the attachment
            // request and from there to the export service.
            return Send(view, fromUserId, smtpHost, port, isSSL, isSTARTTLS, fromMail, fromMailUser, pwd, title, message, address, cc, ids, sendPdf, pdfFilePath, sendExcel, excelFilePath, string.Empty);
        }

        /// <summary>
        /// Widest view-based overload. It reads per-server send options, assembles the message and
        /// the attachment request, and delegates to Send(Context, EmailMessageInfo,
        /// PrintExportForEmailInfo). Errors raised while doing so, including the database lookup
        /// and a null view, become a failed ResultInfo instead of an exception.
        /// </summary>
        public ResultInfo Send(
            IDynamicFormView view,
            long fromUserId,
            string smtpHost,
            int port,
            bool isSSL,
            bool isSTARTTLS,
            string fromMail,
            string fromMailUser,
            string pwd,
            string title,
            string message,
            string[] address,
            string[] cc,
            string[] ids,
            bool sendPdf,
            string pdfFilePath,
            bool sendExcel,
            string excelFilePath,
            string exportFileName)
        {
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            try
            {
                // Looks up extra server options by host name. TOP 1 takes a single row when
                // several server records share the same host.
                string sql = "SELECT TOP 1 FEMAILSENDTYPE,FMESSAGETYPE,FPARAMETERS FROM T_BAS_MAILSERVER WHERE FMAILSERVER=@FMAILSERVER";
                DynamicObjectCollection configs = DBUtils.ExecuteDynamicObject(view.Context, sql, null, null, CommandType.Text, new SqlParam("FMAILSERVER", KDDbType.AnsiString, smtpHost));
                // These defaults apply when no server row matches the host: normal send type, SMTP
                // protocol and an empty parameter string.
                EmailSendType sendType = EmailSendType.Normal;
                EmailProtocol protocol = EmailProtocol.SMTP;
                string parameters = string.Empty;
                if (!ListUtils.IsEmpty(configs))
                {
                    // The stored integers are cast directly to EmailSendType and EmailProtocol,
                    // with 0 given as the fallback argument.
                    sendType = (EmailSendType)ObjectUtils.Object2Int(configs[0]["FEMAILSENDTYPE"], 0);
                    protocol = (EmailProtocol)ObjectUtils.Object2Int(configs[0]["FMESSAGETYPE"], 0);
                    parameters = ObjectUtils.Object2String(configs[0]["FPARAMETERS"]);
                }
                // The SSL and STARTTLS flags are merged into one EnableSSL value. Null address or
                // cc arrays become empty lists. FromName is left blank on this path.
                var emailInfo = new EmailMessageInfo()
                {
                    SmtpHost = smtpHost,
                    SmtpPort = port,
                    EnableSSL = isSSL || isSTARTTLS,
                    SendType = sendType,
                    Protocol = protocol,
                    UserName = fromMailUser,
                    Password = pwd,
                    From = fromMail,
                    FromName = "",
                    To = (address ?? new string[0]).ToList(),
                    Cc = (cc ?? new string[0]).ToList(),
                    Subject = title,
                    Body = message,
                    Parameters = parameters
                };
                // The attachment request keeps a null View unless a PDF or Excel export is needed.
                // GetAttachments treats a null View as nothing to export and reports success.
                PrintExportForEmailInfo attachInfo = new PrintExportForEmailInfo();
                if (sendPdf)
                {
                    // A blank pdfFilePath means the bills are exported now. Otherwise the named
                    // existing file is attached directly and no PDF export runs.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pdfFilePath))
                    {
                        attachInfo.View = view;
                        attachInfo.BillIds = ids;
                        attachInfo.IsExportPdf = true;
                        attachInfo.ExportFileName = exportFileName;
                    }
                    else
                    {
                        // GetPhysicalPath keeps only the last '/'-separated segment and maps it
                        // into the temp file folder, so any directory part of pdfFilePath is
                        // dropped.
                        emailInfo.Attachments.Add(this.GetPhysicalPath(pdfFilePath));
                    }
                }
                // Both flags may be set. The same request object then carries IsExportPdf and
                // IsExportExcel together, and GetAttachments can return up to two files.
                if (sendExcel)
                {
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(excelFilePath))
                    {
                        attachInfo.View = view;
                        attachInfo.BillIds = ids;
                        attachInfo.IsExportExcel = true;
                        attachInfo.ExportFileName = exportFileName;
                    }
                    else
                    {
                        emailInfo.Attachments.Add(this.GetPhysicalPath(excelFilePath));
                    }
                }
                // Attachment export and recipient checks happen inside the callee, which catches
                // its own send errors. The handlers below mainly see failures from the server
                // lookup or from building the message.
                return Send(view.Context, emailInfo, attachInfo);
            }
            catch (SmtpFailedRecipientsException ex)
            {
                // SmtpFailedRecipientsException derives from SmtpFailedRecipientException, so it
                // has to be caught first to get its own message.
                result.Message = string.Format(ResManager.LoadKDString("该消息可能不会被发送到一个或多个收件人。错误消息：{0}", "002014030024533", SubSystemType.BOS, new object[0]), ex.Message);
                return result;
            }
            catch (SmtpFailedRecipientException ex2)
            {
                result.Message = string.Format(ResManager.LoadKDString("发送到收件人错误。错误消息：{0}", "002014030024534", SubSystemType.BOS, new object[0]), ex2.Message);
                return result;
            }
            catch (Exception ex3)
            {
                // Any other error returns only its message text, with no localized prefix.
                result.Message = ex3.Message;
                return result;
            }
        }

        /// <summary>
        /// 发送多附件邮件
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="emailInfo">邮件发送信息</param>
        /// <param name="attachInfo">发送附件的信息</param>
        /// <returns>发送结果</returns>
        public ResultInfo Send(Context ctx, EmailMessageInfo emailInfo, PrintExportForEmailInfo attachInfo)
        {
            // Checks run in this order: subject and body, then server, sender and account, then To
            // addresses, then Cc addresses, then attachments. The first check that fails decides
            // the message returned.
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.Subject) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.Body))
            {
                result.Message = ResManager.LoadKDString("请填写邮件标题和内容!", "002002030031767", SubSystemType.BOS, new object[0]);
                return result;
            }
            // UserName is required alongside SmtpHost and From, so a sender without a login
            // account cannot send through this path.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.SmtpHost) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.From) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.UserName))
            {
                result.Message = ResManager.LoadKDString("请填写发送服务器地址、发送人邮箱和账号!", "002002030031793", SubSystemType.BOS, new object[0]);
                return result;
            }
            // A null To becomes an empty array. CheckEmail accepts it, and the empty-list check
            // that follows then reports the missing recipients.
            Tuple<string, List<string>> mailValidateResult = CheckEmail((emailInfo.To ?? new List<string>()).ToArray());
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mailValidateResult.Item1))
            {
                result.Message = mailValidateResult.Item1;
                return result;
            }
            var mailAddressList = mailValidateResult.Item2;
            if (ListUtils.IsEmpty(mailAddressList))
            {
                result.Message = ResManager.LoadKDString("请添加收件人邮箱地址!", "002002030028261", SubSystemType.BOS, new object[0]);
                return result;
            }
            // Cc is optional, so an empty result is accepted. A single malformed Cc address still
            // stops the send.
            mailValidateResult = CheckEmail((emailInfo.Cc ?? new List<string>()).ToArray());
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mailValidateResult.Item1))
            {
                result.Message = mailValidateResult.Item1;
                return result;
            }
            var ccList = mailValidateResult.Item2;
            // Export starts only after all address checks pass, so bad recipients never trigger an
            // export.
            var attachmentResult = GetAttachments(ctx, attachInfo);
            if (!attachmentResult.Successful)
            {
                result.Message = attachmentResult.Message;
                return result;
            }
            // Attachments may be null on a message the caller built. A list is created because
            // exported paths are appended to it below.
            if (emailInfo.Attachments == null)
            {
                emailInfo.Attachments = new List<string>();
            }
            // Keys are the exported file names or URLs. The file-type values in the dictionary are
            // not needed to attach the files.
            foreach (var filePath in attachmentResult.Result.Keys)
            {
                // 逐一针对每一个附件进行处理：
                // 1、根据文件类型、导出类型，生成正确的文件路径
                var fullPath = GetPhysicalPath(filePath);
                // 2、判断附件文件是否存在，有可能不存在，就跳过该附件
                if (!File.Exists(fullPath))
                {
                    continue;
                }
                // 3、将附件加入邮件对象
                emailInfo.Attachments.Add(fullPath);
            }

            try
            {
                // To and Cc are replaced by the checked lists, which no longer contain blank
                // entries.
                emailInfo.To = mailAddressList;
                emailInfo.Cc = ccList;
                // The send runs synchronously. Success is set only when Sendmail returns without
                // throwing.
                MailUtils.Sendmail(emailInfo);
                result.Successful = true;
                result.Message = ResManager.LoadKDString("发送成功！", "002014030024532", SubSystemType.BOS, new object[0]);
                return result;
            }
            catch (SmtpFailedRecipientsException ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("该消息可能不会被发送到一个或多个收件人。错误消息：{0}", "002014030024533", SubSystemType.BOS, new object[0]), ex.Message);
                return result;
            }
            catch (SmtpFailedRecipientException ex2)
            {
                result.Message = string.Format(ResManager.LoadKDString("发送到收件人错误。错误消息：{0}", "002014030024534", SubSystemType.BOS, new object[0]), ex2.Message);
                return result;
            }
            catch (Exception ex3)
            {
                // Unlike the private Send, this method has no separate SmtpException handler, so
                // server or port errors land here and return their raw message.
                result.Message = ex3.Message;
                return result;
            }
        }

        /// <summary>
        /// 按条件得到附件，值为key为文件路径，value为文件类型的字典
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="attachInfo">发送附件的信息</param>
        /// <returns>返回附件</returns>
        public ResultInfo<Dictionary<string, ExportFileType>> GetAttachments(Context ctx, PrintExportForEmailInfo attachInfo)
        {
            // Keys compare ignoring case. The result starts as failed with an empty message and an
            // empty dictionary.
            var result = new ResultInfo<Dictionary<string, ExportFileType>>(string.Empty, new Dictionary<string, ExportFileType>(StringComparer.OrdinalIgnoreCase), false);
            // With no view or no export flag there is nothing to export. That counts as success
            // with no attachments.
            if (attachInfo.View == null || (!attachInfo.IsExportPdf && !attachInfo.IsExportExcel))
            {
                result.Successful = true;
                return result;
            }
            // 取得导出的pdf附件
            var pdfResult = GetPdfAttachments(ctx, attachInfo);
            // A failure is passed on only when it carries a message. Both helpers set one whenever
            // they fail, while their KDException path returns success with no file.
            if (!pdfResult.Successful && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(pdfResult.Message))
            {
                result.Message = pdfResult.Message;
                return result;
            }
            // 取得导出的excel附件
            var excelResult = GetExcelAttachments(ctx, attachInfo);
            // The Excel export runs even when the PDF export produced nothing. A PDF error,
            // however, returns before the Excel export is tried.
            if (!excelResult.Successful && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(excelResult.Message))
            {
                result.Message = excelResult.Message;
                return result;
            }
            // Empty results are left out rather than failing the mail, for example when a bill has
            // no print template.
            if (pdfResult.Successful && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(pdfResult.Result))
            {
                result.Result.Add(pdfResult.Result, ExportFileType.PDF);
            }
            if (excelResult.Successful && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(excelResult.Result))
            {
                // A PDF setting is recorded as XLS, matching the type GetExcelAttachments used
                // when it exported the file.
                var exactExcceFileType = attachInfo.ExcelFileType == ExportFileType.PDF ?
                    ExportFileType.XLS : attachInfo.ExcelFileType;
                result.Result.Add(excelResult.Result, exactExcceFileType);
            }
            result.Successful = true;
            return result;
        }

        /// <summary>
        /// 按条件导出附件，然后返回路径
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="attachInfo">发送附件的信息</param>
        /// <returns>返回附件</returns>
        private ResultInfo<string> GetPdfAttachments(Context ctx, PrintExportForEmailInfo attachInfo)
        {
            // Returns success with a null Result when no PDF was requested. GetAttachments skips
            // null or blank results.
            var result = new ResultInfo<string> { Successful = true };
            if (!attachInfo.IsExportPdf)
            {
                return result;
            }

            try
            {
                var attachPath = string.Empty;

                #region 获取pdf附件
                // Uses the view's own logged-in user, not a separate sender id. An explicit
                // ExportPdfTemplateId is used for every bill. Otherwise GetPrintBill resolves
                // templates from the user's print settings.
                var templateIDs = GetExportFileNoteTemplateIds(attachInfo.View, attachInfo.View.Context.UserId, attachInfo.BillIds,
                    attachInfo.ExportPdfTemplateId);
                // 因为可能是对于套打方案中不同的ID的单据，它们使用的套打模板不同。所以要分别进行导出。
                var pdfAttachments = GetExportFileName(attachInfo.View, attachInfo.BillIds,
                    templateIDs, ExportFileType.PDF, attachInfo.ExportType, attachInfo.ExportFileName);
                // Zero files gives an empty path, and one file is attached as it is. Two or more
                // are packed into one zip named after the first file: [a.pdf, b.pdf] gives
                // a.pdf.zip.
                if (ListUtils.IsEmpty(pdfAttachments))
                {
                    attachPath = string.Empty;
                }
                else if (pdfAttachments.Length == 1)
                {
                    attachPath = pdfAttachments[0];
                }
                else
                {
                    attachPath = CreateZipFile(pdfAttachments);
                }
                #endregion
                result.Result = attachPath;
                return result;
            }
            catch (KDException)
            {
                // 这种情况下，证明是某些单据没有配置单据套打模板，跳过该附件的添加
                return result;
            }
            catch (Exception ex)
            {
                // Any other exception fails the result with both the outer and inner messages, so
                // GetAttachments stops and Send reports this text.
                result.Successful = false;
                result.Message = string.Format("ErrMsg:{0}\r\nInnerMsg:{1}\r\n", ex.Message, ex.InnerException != null ? ex.InnerException.Message : null);
                return result;
            }
        }

        /// <summary>
        /// 按条件导出附件，然后返回路径
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="attachInfo">发送附件的信息</param>
        /// <returns>返回附件</returns>
        private ResultInfo<string> GetExcelAttachments(Context ctx, PrintExportForEmailInfo attachInfo)
        {
            // Same flow as GetPdfAttachments, but using the Excel template id and the Excel file
            // type.
            var result = new ResultInfo<string> { Successful = true };
            if (!attachInfo.IsExportExcel)
            {
                return result;
            }
            try
            {
                var attachPath = string.Empty;

                #region 获取excel附件

                // Replaces a PDF file type with XLS so the Excel attachment is never exported as
                // PDF.
                var exactExcceFileType = attachInfo.ExcelFileType == ExportFileType.PDF ?
                    ExportFileType.XLS : attachInfo.ExcelFileType;

                // An explicit ExportExcelTemplateId is used for every bill. A blank id, or the
                // literal DefaultNoteSetting, falls back to the settings lookup in GetPrintBill.
                var templateIDs = GetExportFileNoteTemplateIds(attachInfo.View, attachInfo.View.Context.UserId, attachInfo.BillIds,
                    attachInfo.ExportExcelTemplateId);
                // 因为可能是对于套打方案中不同的ID的单据，它们使用的套打模板不同。所以要分别进行导出。
                var pdfAttachments = GetExportFileName(attachInfo.View, attachInfo.BillIds,
                    templateIDs, exactExcceFileType, attachInfo.ExportType, attachInfo.ExportFileName);
                // pdfAttachments holds the exported Excel files here. Several files are zipped
                // just as in the PDF case.
                if (ListUtils.IsEmpty(pdfAttachments))
                {
                    attachPath = string.Empty;
                }
                else if (pdfAttachments.Length == 1)
                {
                    attachPath = pdfAttachments[0];
                }
                else
                {
                    attachPath = CreateZipFile(pdfAttachments);
                }
                #endregion
                result.Result = attachPath;
                return result;
            }
            catch (KDException)
            {
                // 这种情况下，证明是某些单据没有配置单据套打模板，跳过该附件的添加
                return result;
            }
            catch (Exception ex)
            {
                result.Successful = false;
                result.Message = string.Format("ErrMsg:{0}\r\nInnerMsg:{1}\r\n", ex.Message, ex.InnerException != null ? ex.InnerException.Message : null);
                return result;
            }
        }

        #region GetPrintBill

        /// <summary>
        /// 得到用于导出的单据ids和导出的模板ids
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="ids">单据ids</param>
        /// <returns>返回用于导出的单据ids和导出的模板ids</returns>
        public Tuple<string[], string[]> GetPrintBill(IDynamicFormView view, string[] ids)
        {
            // Resolves templates for the view's own logged-in user.
            return GetPrintBill(view, view.Context.UserId, ids);
        }

        /// <summary>
        /// 得到用于导出的单据ids和导出的模板ids
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户ID</param>
        /// <param name="ids">单据ids</param>
        /// <returns>返回用于导出的单据ids和导出的模板ids</returns>
        public Tuple<string[], string[]> GetPrintBill(IDynamicFormView view, long userId, string[] ids)
        {
            // For bill and list views the two lists grow in step, so entry i of one pairs with
            // entry i of the other. The report branch adds a single template id, and adds all ids
            // only for forms of element type 500.
            var validBillIds = new List<string>();
            var validNoteIds = new List<string>();

            // Bill and list views with no ids return two empty arrays. Other views continue even
            // when ids is empty.
            if (view == null || ((view is IBillViewService || view is IListView)
                && ListUtils.IsEmpty(ids)))
            {
                return new Tuple<string[], string[]>(validBillIds.ToArray(), validNoteIds.ToArray());
            }
            // Element type 500 is read from the form metadata. Such forms take the report branch
            // below and also export every given id.
            bool isChangeView = view.BillBusinessInfo.GetForm().ElementType
                == 500;
            // 单据界面导出，取当前单据的模板；列表导出，如果选中了行就取选中行的模板，否则取列表界面的模板。
            if (view is IBillViewService)
            {
                // 走高级设置的逻辑，根据单据字段的值或单据体字段（过滤条件）的值确定导出物理打印机和套打模板
                if (IsAdvancedSetting(view, userId))
                {
                    // With advanced settings only ids[0] is checked. Each enabled advanced entry
                    // whose filter matches that bill adds one pair, so the bill may appear several
                    // times with different templates, or not at all.
                    var advanceInfo = GetAdvantageSetting(view, userId);
                    foreach (var advantInfo in advanceInfo)
                    {
                        // The single-id ValidateByFilter runs the filter as a query restricted to
                        // this bill's key. A blank filter counts as a match.
                        var check = ValidateByFilter(view.Context, view.BusinessInfo.GetForm(), ids[0], advantInfo.FilterString);
                        if (check)
                        {
                            validBillIds.Add(ids[0]);
                            validNoteIds.Add(advantInfo.TemplateId);
                        }
                    }
                }
                else
                {
                    // 不走SQL条件查询的逻辑，根据单据上面的单据类型、套打模板字段确定导出的套打模板
                    // 取个性设置里面的套打方案
                    string defaultReportId = this.GetSingleTemplateId(view, userId);
                    // These KDExceptions are caught by GetPdfAttachments and GetExcelAttachments
                    // and treated as no attachment. A missing template therefore drops the file
                    // but does not fail the mail.
                    if (string.IsNullOrWhiteSpace(defaultReportId))
                    {
                        throw new KDException("SendMail_GetPrintBill_1", ResManager.LoadKDString("请先选择一个套打模板, 然后再导出.", "002012030025324", SubSystemType.BOS, new object[0]), false);
                    }
                    // 验证模板是否存在，不存在抛出异常
                    if (!IsNoteTemplateExist(view.Context, defaultReportId))
                    {
                        throw new KDException("SendMail_GetPrintBill_2", ResManager.LoadKDString("当前模板不存在, 请重新选择模板, 然后再导出.", "002012030025325", SubSystemType.BOS, new object[0]), false);
                    }
                    // Only the first id is used in a bill view, and any further ids are ignored.
                    validBillIds.Add(ids[0]);
                    validNoteIds.Add(defaultReportId);
                }
            }
            else if (view is IListView)
            {
                // Each advanced entry filters the whole id list. Matching ids are appended in
                // their original order, so an id that matches two entries is exported twice.
                if (IsAdvancedSetting(view, userId))
                {
                    var advanceInfo = GetAdvantageSetting(view, userId);
                    foreach (var advantInfo in advanceInfo)
                    {
                        // A null return means no bill matched this entry, and the entry then adds
                        // nothing.
                        var validRet = ValidateByFilter(view.Context, view.BillBusinessInfo.GetForm(), new List<string>(ids), advantInfo.FilterString);

                        if (!ListUtils.IsEmpty(validRet))
                        {
                            foreach (var validBillId in validRet)
                            {
                                validBillIds.Add(validBillId);
                                validNoteIds.Add(advantInfo.TemplateId);
                            }
                        }
                    }
                }
                else
                {
                    List<ValidationResult> failResults;
                    // GetBatchTemplateIDs returns one template id per bill, in the same order as
                    // ids. It holds an empty string where the resolved template does not exist.
                    var templateIDs = GetBatchTemplateIDs(view, userId, ids, out failResults).ToList();
                    if (failResults != null && failResults.Count == 1 && templateIDs.Count == 1)
                    {
                        // 只有一张单据，而且该单据对应的物理打印机和套打模板有问题的，直接抛出相应的提示
                        throw new Exception(failResults.First().Message);
                    }
                    if (templateIDs.Count == 0)
                    {
                        throw new KDException("SendMail_GetPrintBill_3", ResManager.LoadKDString("请选择一个套打模板,请设置后再导出.", "002012030026868", SubSystemType.BOS, new object[0]), false);
                    }
                    // If at least one bill has a template, every id is kept, including those whose
                    // template id is empty, and both arrays go to the export service as they are.
                    if (templateIDs.All(string.IsNullOrWhiteSpace))
                    {
                        throw new KDException("SendMail_GetPrintBill_4", ResManager.LoadKDString("您选择的数据都没有设置套打模板,请设置后再导出.", "002012030026869", SubSystemType.BOS, new object[0]), false);
                    }
                    validBillIds.AddRange(ids);
                    validNoteIds.AddRange(templateIDs);
                }
            }
            else if (view is ISysReportView
                || view is ISQLReportView
                || isChangeView)
            {
                // Reports and element-type 500 forms use one template: the personal setting entry
                // keyed reportNote, a keyless entry, or the form's default Note.
                string defaultReportId = this.GetSingleNoteId(view, userId);
                if (string.IsNullOrWhiteSpace(defaultReportId))
                {
                    throw new KDException("SendMail_GetPrintBill_5", ResManager.LoadKDString("请先选择一个套打模板, 然后再导出.", "002012030025324", SubSystemType.BOS, new object[0]), false);
                }
                if (!IsNoteTemplateExist(view.Context, defaultReportId))
                {
                    throw new KDException("SendMail_GetPrintBill_6", ResManager.LoadKDString("当前模板不存在, 请重新选择模板, 然后再导出.", "002012030025325", SubSystemType.BOS, new object[0]), false);
                }
                // Plain report views return no bill ids, only the template id.
                if (isChangeView)
                {
                    validBillIds.AddRange(ids);
                }
                // Exactly one template id is added on this branch, however many ids were given.
                validNoteIds.Add(defaultReportId);
            }
            return new Tuple<string[], string[]>(validBillIds.ToArray(), validNoteIds.ToArray());
        }

        #endregion

        #region GetExportFileName
        /// <summary>
        /// 得到可以导出的文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="ids">单据ids</param>
        /// <param name="templateIds">导出的模板id</param>
        /// <param name="fileType">导出文件类型</param>
        /// <param name="exportType">导出文件方式</param>
        /// <param name="exportFileName">指定导出文件名称</param>
        /// <returns>得到的文件名</returns>
        public string[] GetExportFileName(IDynamicFormView view, string[] ids, string[] templateIds, ExportFileType fileType, ExportType exportType, string exportFileName)
        {
            // Same empty-id guard as GetPrintBill. Bill and list views with no ids produce no
            // files.
            if (view == null || ((view is IBillViewService || view is IListView)
                && ListUtils.IsEmpty(ids)))
            {
                return new string[0];
            }
            // The export service is resolved by type name at run time and created with its
            // parameterless constructor. GetExportFilesWithFileName is then invoked by reflection,
            // with both enums passed as ints.
            Type exportFileServer = TypesContainer.GetOrRegister("Kingdee.BOS.Web.Printing.NoteExportService,Kingdee.BOS.Web");
            object exportService = Activator.CreateInstance(exportFileServer);
            MethodInfo method = exportService.GetType().GetMethod("GetExportFilesWithFileName");
            object[] param = new object[] { view, ids, templateIds, (int)fileType, (int)exportType, exportFileName };
            // Entries are later reduced by GetFileName to their last '/' segment, so they may be
            // URLs or plain file names.
            return method.Invoke(exportService, param) as string[];
        }

        #endregion

        #endregion

        #region GetNoteTemplateId

        /// <summary>
        /// 得到可以用于导出PDF时使用的套打模板ids
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <param name="ids">单据ids</param>
        /// <param name="templateId">指定的套打模板</param>
        /// <returns>返回可用的套打模板ids</returns>
        public string[] GetExportFileNoteTemplateIds(IDynamicFormView view, long userId, string[] ids, string templateId)
        {
            // Same empty-id guard as GetPrintBill, returning no template ids.
            if (view == null || ((view is IBillViewService || view is IListView)
                && ListUtils.IsEmpty(ids)))
            {
                return new string[0];
            }
            // 如果该套打方案的单据界面都使用默认的套打设置，从系统中取得，如果指定了套打模板直接返回。
            string defaultNoteSetting = "DefaultNoteSetting";
            // A blank template id, or the literal DefaultNoteSetting in any case, means templates
            // are looked up through GetPrintBill. Only its template list is returned, and its bill
            // list is dropped.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(templateId) || StringUtils.EqualsIgnoreCase(templateId, defaultNoteSetting))
            {
                var validIds = GetPrintBill(view, userId, ids);
                return validIds.Item2;
            }
            else
            {
                // 该套打方案所有单据界面都指定了一个模板，遍历返回就行了
                if (view is ISysReportView || view is ISQLReportView)
                {
                    // Reports get one template id regardless of the ids given.
                    return new string[] { templateId };
                }
                // The given template is repeated once per id, so 3 ids give [t, t, t]. This keeps
                // the one-template-per-bill shape the export service receives.
                string[] noteIds = new string[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    noteIds[i] = templateId;
                }
                return noteIds;
            }
        }

        /// <summary>
        /// Exports as PDF by model and returns only the first path. Any further returned paths are
        /// ignored, and an empty result gives an empty string.
        /// </summary>
        public string GetPdfExportFileName(IDynamicFormView view, long userId, string[] ids, string noteTempId, string exportFileName)
        {
            string[] templateIds = this.GetExportFileNoteTemplateIds(view, userId, ids, noteTempId);
            string[] filePaths = GetExportFileName(view, ids,
                templateIds, ExportFileType.PDF, ExportType.ByModel, exportFileName);
            if (!ListUtils.IsEmpty(filePaths))
            {
                return filePaths[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// 得到可以导出的pdf文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <param name="ids">单据ids</param>
        /// <param name="noteTempId">指定的套打模板</param>
        /// <returns>返回可用的pdf文件名</returns>
        public string GetPdfExportFileName(IDynamicFormView view, long userId, string[] ids, string noteTempId)
        {
            return GetPdfExportFileName(view, userId, ids, noteTempId, string.Empty);
        }

        /// <summary>
        /// 得到可以导出的pdf文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <param name="ids">单据ids</param>
        /// <returns>返回可用的pdf文件名</returns>
        public string GetPdfExportFileName(IDynamicFormView view, long userId, string[] ids)
        {
            // A null template id sends GetExportFileNoteTemplateIds into the settings lookup.
            return GetPdfExportFileName(view, userId, ids, null);
        }

        /// <summary>
        /// 得到可以导出的pdf文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="ids">单据ids</param>
        /// <returns>返回可用的pdf文件名</returns>
        public string GetPdfExportFileName(IDynamicFormView view, string[] ids)
        {
            return GetPdfExportFileName(view, view.Context.UserId, ids);
        }

        /// <summary>
        /// 得到可以用于导出Excel时使用的套打模板ids
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <param name="ids">单据ids</param>
        /// <param name="noteTempId">指定的套打模板</param>
        /// <param name="exportFileName">导出的文件名</param>
        /// <returns>返回可用的套打模板ids</returns>
        public string GetExcelExportFileName(IDynamicFormView view, long userId, string[] ids, string noteTempId, string exportFileName)
        {
            // Same as the PDF variant, but exporting XLS by model.
            string[] templateIds = this.GetExportFileNoteTemplateIds(view, userId, ids, noteTempId);
            string[] filePaths = GetExportFileName(view, ids,
                templateIds, ExportFileType.XLS, ExportType.ByModel, exportFileName);
            if (!ListUtils.IsEmpty(filePaths))
            {
                return filePaths[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// 得到可以导出的Excel文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <param name="ids">单据ids</param>
        /// <param name="noteTempId">指定的套打模板</param>
        /// <returns>返回可用的Excel文件名</returns>
        public string GetExcelExportFileName(IDynamicFormView view, long userId, string[] ids, string noteTempId)
        {
            return GetExcelExportFileName(view, userId, ids, noteTempId, string.Empty);
        }

        /// <summary>
        /// 得到可以导出的Excel文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <param name="ids">单据ids</param>
        /// <returns>返回可用的Excel文件名</returns>
        public string GetExcelExportFileName(IDynamicFormView view, long userId, string[] ids)
        {
            // An empty template id, like null, triggers the settings lookup.
            return GetExcelExportFileName(view, userId, ids, string.Empty);
        }

        /// <summary>
        /// 得到可以导出的Excel文件名，文件名是从后台导出后得到的
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="ids">单据ids</param>
        /// <returns>返回可用的Excel文件名</returns>
        public string GetExcelExportFileName(IDynamicFormView view, string[] ids)
        {
            return GetExcelExportFileName(view, view.Context.UserId, ids);
        }

        #endregion

        #region private method
        /// <summary>
        /// 验证邮箱格式是否合法
        /// </summary>
        /// <param name="lst">邮件地址数组</param>
        /// <returns>验证结果</returns>
        private Tuple<string, List<string>> CheckEmail(string[] lst)
        {
            // Walks the list in order and stops at the first malformed address. Blank entries are
            // skipped and duplicates are kept, so the list holds the well-formed, non-blank
            // entries in input order.
            var address = new List<string>();
            if (ListUtils.IsEmpty(lst))
            {
                return new Tuple<string, List<string>>(string.Empty, address);
            }
            foreach (var mail in lst)
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(mail))
                {
                    continue;
                }
                if (!RegexUtil.IsEmail(mail))
                {
                    // The error text is the localized message with the bad address appended
                    // directly. Item2 then holds only the addresses accepted before it.
                    return new Tuple<string, List<string>>(ResManager.LoadKDString("电子邮件地址不合法！", "002014030024531", SubSystemType.BOS, new object[0]) + mail, address);
                }
                address.Add(mail);
            }
            return new Tuple<string, List<string>>(string.Empty, address);
        }

        /// <summary>
        /// 邮件发送（根据设置好的用户邮箱登录账户发送邮件）
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="senderUserId">发送人用户ID</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文</param>
        /// <param name="address">邮件接收人</param>
        /// <returns>发送结果</returns>
        public ResultInfo Send(Context ctx, long senderUserId, string title, string message, string[] address)
        {
            // Sends from the given user's configured account with no attachments. A missing From
            // address is not checked here; the private Send rejects it together with the server
            // and account checks.
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            var emailInfo = GetEmailMessageInfoByUserId(ctx, senderUserId);
            if (emailInfo == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.SmtpHost))
            {
                result.Message = ResManager.LoadKDString("请联系管理员设置Administrator用户的邮件发送服务器地址，用于发送邮件验证码", "002002030032355", SubSystemType.BOS, new object[0]);
                return result;
            }
            // Subject, body and recipients overwrite the loaded settings. A null address array
            // becomes an empty list, which the private Send reports as missing recipients.
            emailInfo.Subject = title;
            emailInfo.Body = message;
            emailInfo.To = (address ?? new string[0]).ToList();
            return Send(ctx, emailInfo);
        }

        /// <summary>
        /// Sends one warning mail to a single receiver from the sender's own account. Each
        /// configuration problem is written to the log at info level before returning.
        /// </summary>
        public ResultInfo SendMailMessage(Context ctx, MailWarnMessageInfo mailMsgInfo)
        {
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            var emailInfo = GetEmailMessageInfoByUserId(ctx, mailMsgInfo.SenderId);
            if (emailInfo == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.SmtpHost))
            {
                result.Message = string.Format(ResManager.LoadKDString("请设置用户{0}的邮件发送服务器地址", "002002030033732", SubSystemType.BOS, new object[0]), mailMsgInfo.SenderName);
                Logger.Info("BAS", result.Message);
                return result;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailInfo.From))
            {
                result.Message = string.Format(ResManager.LoadKDString("请设置用户{0}的邮箱地址", "002002030033733", SubSystemType.BOS, new object[0]), mailMsgInfo.SenderName);
                Logger.Info("BAS", result.Message);
                return result;
            }
            // 设置显示的发送人姓名
            emailInfo.FromName = mailMsgInfo.SenderName;
            // The display name comes from the warning's sender name, replacing the account name
            // loaded from the setting. The warning's receiver is the only recipient.
            emailInfo.Subject = mailMsgInfo.MailWarnSubject;
            emailInfo.Body = mailMsgInfo.MailWarnContent;
            emailInfo.To = new List<string> { mailMsgInfo.ReceiverMail };
            return Send(ctx, emailInfo);
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="info">邮件信息</param>
        private ResultInfo Send(Context ctx, EmailMessageInfo info)
        {
            // Shared by the context-only senders. It validates, sends, and turns recipient and
            // SMTP errors into logged failures, while any other exception propagates to the
            // caller.
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            if (ctx == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.Subject) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.Body))
            {
                result.Message = ResManager.LoadKDString("请填写邮件标题和内容!", "002002030031767", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.SmtpHost) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.From) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(info.UserName))
            {
                result.Message = ResManager.LoadKDString("请填写发送服务器地址、发送人邮箱和账号!", "002002030031793", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            // This check on the raw list catches a null or empty To before CheckEmail. The later
            // check catches lists made only of blank entries.
            if (ListUtils.IsEmpty(info.To))
            {
                result.Message = ResManager.LoadKDString("请添加收件人邮箱地址!", "002002030028261", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            var emailCheckResult = CheckEmail(info.To.ToArray());
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailCheckResult.Item1))
            {
                result.Message = emailCheckResult.Item1;
                return result;
            }
            var mailAddressList = emailCheckResult.Item2;
            if (ListUtils.IsEmpty(mailAddressList))
            {
                result.Message = ResManager.LoadKDString("请添加收件人邮箱地址!", "002002030028261", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            try
            {
                // Blank entries are removed from To before sending, while Cc is sent as loaded.
                info.To = mailAddressList;
                MailUtils.Sendmail(info);
                result.Successful = true;
                result.Message = ResManager.LoadKDString("发送成功！", "002014030024532", SubSystemType.BOS, new object[0]);
                return result;
            }
            catch (SmtpFailedRecipientsException ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("该消息可能不会被发送到一个或多个收件人。错误消息：{0}", "002014030024533", SubSystemType.BOS, new object[0]), ex.Message);
                Logger.Error("BAS", result.Message, ex);
                return result;
            }
            catch (SmtpFailedRecipientException ex2)
            {
                result.Message = string.Format(ResManager.LoadKDString("发送到收件人错误。错误消息：{0}", "002014030024534", SubSystemType.BOS, new object[0]), ex2.Message);
                Logger.Error("BAS", result.Message, ex2);
                return result;
            }
            catch (SmtpException ex3)
            {
                // Must follow the two recipient handlers, which derive from SmtpException. The
                // user sees a fixed message about server or port settings, while the detailed
                // message goes to the error log.
                result.Message = ResManager.LoadKDString("发送服务器或端口号设置不正确，请联系管理员进行修改配置。", "002002030032391", SubSystemType.BOS, new object[0]);
                Logger.Error("BAS", string.Format(ResManager.LoadKDString("发送服务器或端口号设置不正确。错误消息：{0}", "002014030024535", SubSystemType.BOS, new object[0]), ex3.Message), ex3);
                return result;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are rethrown rather than returned as a failed result.
                throw ex;
            }
        }

        /// <summary>
        /// 邮件发送
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="smtpHost">发送邮件服务器</param>
        /// <param name="port">发送端口</param>
        /// <param name="isSSL">安全性加密验证</param>
        /// <param name="fromMail">发送人邮箱</param>
        /// <param name="fromMailUser">发送人邮箱登录账号</param>
        /// <param name="pwd">密码</param>
        /// <param name="title">邮件标题</param>
        /// <param name="message">邮件正文</param>
        /// <param name="address">邮件接收人</param>
        /// <returns>发送结果</returns>
        [Obsolete("因加密发送缺陷，需要指定两个加密参数，请使用其他重载方法")]
        public ResultInfo Send(Context ctx, string smtpHost, int port, bool isSSL, string fromMail, string fromMailUser, string pwd, string title, string message, string[] address)
        {
            // Sends without attachments, using a single SSL flag and the explicit-parameter
            // overload of MailUtils.Sendmail. It does not read send type, protocol or parameters
            // from the server table.
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            if (ctx == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(title) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(message))
            {
                result.Message = ResManager.LoadKDString("请填写邮件标题和内容!", "002002030031767", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(smtpHost) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(fromMail) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(fromMailUser))
            {
                result.Message = ResManager.LoadKDString("请填写发送服务器地址、发送人邮箱和账号!", "002002030031793", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            var mailValidateResult = CheckEmail(address);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mailValidateResult.Item1))
            {
                result.Message = mailValidateResult.Item1;
                return result;
            }
            var mailAddressList = mailValidateResult.Item2;
            if (ListUtils.IsEmpty(mailAddressList))
            {
                result.Message = ResManager.LoadKDString("请添加收件人邮箱地址!", "002002030028261", SubSystemType.BOS, new object[0]);
                Logger.Info("BAS", result.Message);
                return result;
            }
            // An empty attachment map, so only the text body is sent.
            Dictionary<string, Stream> attachmentDict = new Dictionary<string, Stream>();
            try
            {
                MailUtils.Sendmail(fromMail, null, mailAddressList, title, message, smtpHost,
                    port, isSSL, attachmentDict, fromMailUser, pwd);
                result.Successful = true;
                result.Message = ResManager.LoadKDString("发送成功！", "002014030024532", SubSystemType.BOS, new object[0]);
                return result;
            }
            catch (SmtpFailedRecipientsException ex)
            {
                result.Message = string.Format(ResManager.LoadKDString("该消息可能不会被发送到一个或多个收件人。错误消息：{0}", "002014030024533", SubSystemType.BOS, new object[0]), ex.Message);
                Logger.Error("BAS", result.Message, ex);
                return result;
            }
            catch (SmtpFailedRecipientException ex2)
            {
                result.Message = string.Format(ResManager.LoadKDString("发送到收件人错误。错误消息：{0}", "002014030024534", SubSystemType.BOS, new object[0]), ex2.Message);
                Logger.Error("BAS", result.Message, ex2);
                return result;
            }
            catch (SmtpException ex3)
            {
                result.Message = ResManager.LoadKDString("发送服务器或端口号设置不正确，请联系管理员进行修改配置。", "002002030032391", SubSystemType.BOS, new object[0]);
                Logger.Error("BAS", string.Format(ResManager.LoadKDString("发送服务器或端口号设置不正确。错误消息：{0}", "002014030024535", SubSystemType.BOS, new object[0]), ex3.Message), ex3);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 检查当前用户是否在邮箱设置里进行设置
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <returns>true：设置了邮件账户；false:未设置</returns>
        public bool CheckMailServerSet(Context ctx, long senderUserId)
        {
            // True whenever the user has any mail account setting record, even one with no linked
            // server or no address.
            var mailDyOjb = GetEmailSettingByUserId(ctx, senderUserId);

            return mailDyOjb != null;
        }

        /// <summary>
        /// 从系统邮件服务器虚拟账户发送邮件
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="toList">收件人邮箱</param>
        /// <param name="subject">邮件主题</param>
        /// <param name="body">邮件内容</param>
        /// <returns>发送结果</returns>
        public ResultInfo SendMailFromVirtualAcount(Context ctx, List<string> toList, string subject,
            string body)
        {
            // Sends from the first virtual mailbox account row found, without checking subject,
            // body or recipients. Every exception is logged and returned as a failed result.
            ResultInfo result = new ResultInfo()
            {
                Successful = false
            };
            try
            {
                EmailMessageInfo emailInfo = null;
                // The query has no WHERE or ORDER BY, so the row used is the first one the
                // database returns. The left join leaves the server columns null for an account
                // without a server.
                string sql = @"select a.FAccount, a.FEmailAddress, a.FUserName, a.FPassword, b.FMAILSERVER, b.FSMTPPort, b.FSSL, b.FSTDSSL,b.FEmailSendType,b.FMessageType,b.FPARAMETERS
from T_BAS_MAILVIRTUALACCOUNT a
left join T_BAS_MAILSERVER b
on a.FMAILSERVER=b.FID;";
                using (IDataReader tmpReader = DBUtils.ExecuteReader(ctx, sql))
                {
                    // Only one row is read. When there is no row, a failure message is returned
                    // without sending.
                    if (tmpReader.Read())
                    {
                        // FSSL or FSTDSSL equal to 1 turns on encryption; any other value, such as
                        // 0, leaves it off.
                        emailInfo = new EmailMessageInfo()
                        {
                            FromName = DBReaderUtils.GetString(tmpReader, "FAccount"),
                            From = DBReaderUtils.GetString(tmpReader, "FEmailAddress"),
                            To = toList,
                            SmtpHost = DBReaderUtils.GetString(tmpReader, "FMAILSERVER"),
                            SmtpPort = DBReaderUtils.GetInt(tmpReader, "FSMTPPort"),
                            EnableSSL = DBReaderUtils.GetInt(tmpReader, "FSSL") == 1
                                || DBReaderUtils.GetInt(tmpReader, "FSTDSSL") == 1,
                            UserName = DBReaderUtils.GetString(tmpReader, "FUserName"),
                            Password = DBReaderUtils.GetString(tmpReader, "FPassword"),
                            SendType = (EmailSendType)DBReaderUtils.GetInt(tmpReader, "FEmailSendType"),
                            Protocol = (EmailProtocol)DBReaderUtils.GetInt(tmpReader, "FMessageType"),
                            Subject = subject,
                            Body = body,
                            Parameters = DBReaderUtils.GetString(tmpReader, "FPARAMETERS")
                        };
                    }
                    else
                    {
                        result.Message = ResManager.LoadKDString("获取邮箱虚拟账户失败。", "002037000004505", SubSystemType.BOS, new object[0]);
                        return result;
                    }
                }
                // The send here uses the account's own server row, including its send type,
                // protocol and parameters.
                MailUtils.Sendmail(emailInfo);
                result.Successful = true;
                result.Message = ResManager.LoadKDString("发送成功！", "002014030024532", SubSystemType.BOS, new object[0]);
                return result;
            }
            catch (SmtpFailedRecipientsException ex)
            {
                Logger.Error("BAS", "SendMailFromVirtualAcount SmtpFailedRecipientsException", ex);
                result.Message = string.Format(ResManager.LoadKDString("该消息可能不会被发送到一个或多个收件人。错误消息：{0}", "002014030024533", SubSystemType.BOS, new object[0]), ex.Message);
                return result;
            }
            catch (SmtpFailedRecipientException ex2)
            {
                Logger.Error("BAS", "SendMailFromVirtualAcount SmtpFailedRecipientException", ex2);
                result.Message = string.Format(ResManager.LoadKDString("发送到收件人错误。错误消息：{0}", "002014030024534", SubSystemType.BOS, new object[0]), ex2.Message);
                return result;
            }
            catch (SmtpException ex3)
            {
                Logger.Error("BAS", "SendMailFromVirtualAcount SmtpException", ex3);
                result.Message = string.Format(ResManager.LoadKDString("发送服务器或端口号设置不正确。错误消息：{0}", "002014030024535", SubSystemType.BOS, new object[0]), ex3.Message);
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", "SendMailFromVirtualAcount Exception", ex);
                result.Message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// 获取要发送使用的邮件服务器信息
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="userId">当前用户操作</param>
        /// <returns>要发送邮箱服务器相关信息</returns>
        public EmailMessageInfo GetEmailMessageInfoByUserId(Context ctx, long userId)
        {
            // Three outcomes: null when the user has no setting record, only From and FromName
            // when the record has no server, and a fully filled info otherwise.
            var mailDyOjb = GetEmailSettingByUserId(ctx, userId);

            if (mailDyOjb == null)
            {
                return null;
            }
            // The send-server field is a reference loaded as a nested object holding the server
            // row's values.
            var mailServerObj = (DynamicObject)mailDyOjb["FSendMailServer"];
            if (mailServerObj == null)
            {
                return new EmailMessageInfo()
                {
                    From = ObjectUtils.Object2String(mailDyOjb["FEmailAddress"]),
                    FromName = ObjectUtils.Object2String(mailDyOjb["FAccount"])
                };
            }
            // The port falls back to 25 here, whereas the virtual-account readers fall back to 0.
            // Either SSL flag turns on encryption, and the password is trimmed only on this path.
            var emailInfo =
                new EmailMessageInfo()
                {
                    SmtpHost = ObjectUtils.Object2String(mailServerObj["FMailServer"]),
                    SmtpPort = ObjectUtils.Object2Int(mailServerObj["FSMTPPort"], 25),
                    EnableSSL = ObjectUtils.Object2Bool(mailServerObj["FSSL"], false) || ObjectUtils.Object2Bool(mailServerObj["FSTDSSL"], false),
                    SendType = (EmailSendType)ObjectUtils.Object2Int(mailServerObj["FEmailSendType"], 0),
                    Protocol = (EmailProtocol)ObjectUtils.Object2Int(mailServerObj["FMessageType"], 0),
                    Parameters = ObjectUtils.Object2String(mailServerObj["FParameters"]),
                    UserName = ObjectUtils.Object2String(mailDyOjb["FUserName"]),
                    Password = ObjectUtils.Object2String(mailDyOjb["FPassword"]).Trim(),
                    From = ObjectUtils.Object2String(mailDyOjb["FEmailAddress"]),
                    FromName = ObjectUtils.Object2String(mailDyOjb["FAccount"])
                };
            return emailInfo;
        }

        /// <summary>
        /// 工作流 根据单据状态获取要发送邮箱账户信息
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="userId">当前操作用户ID</param>
        /// <returns>邮箱客户端对象</returns>
        public EmailMessageInfo GetEmailMessageInfoByWfVirtual(Context ctx, long userId = 0)
        {
            // Decision order from the workflow parameters. Virtual mail off, or the parameter
            // missing, uses the user's own account. On with a blank account set uses the user's
            // server and login but takes From from the virtual mailbox. A value of "1" uses the
            // single configured virtual account; any other value uses the per-user virtual account
            // mapping.
            var paraService = ServiceHelper.GetService<ISystemParameterService>();
            var dyObj = paraService.Load(ctx, 0, 0, "WF_SystemParameter", 0, true);
            // 判断是否启用虚拟邮件账户
            if (dyObj != null && dyObj.DynamicObjectType.Properties.ContainsKey("FUseVirtualMail"))
            {
                // Convert.ToBoolean turns a null value into false, so an unset flag means virtual
                // mail is off.
                var isUseVirtualMail = Convert.ToBoolean(dyObj["FUseVirtualMail"]);
                if (isUseVirtualMail)
                {
                    var emailSendType = Convert.ToString(dyObj["FVirtualAccountSet"]);
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(emailSendType))
                    {
                        var mailDyOjb = GetEmailSettingByUserId(ctx, userId);

                        if (mailDyOjb == null)
                        {
                            return null;
                        }
                        var mailBoxObj = (DynamicObject)mailDyOjb["FSendMailServer"];
                        if (mailBoxObj == null)
                        {
                            return new EmailMessageInfo()
                            {
                                From = ObjectUtils.Object2String(mailDyOjb["FEmailAddress"]),
                                FromName = ObjectUtils.Object2String(mailDyOjb["FAccount"])
                            };
                        }
                        // Same mapping as GetEmailMessageInfoByUserId, with four differences: the
                        // port falls back to 0, FSSL goes through WfVirtualConvertBool, the
                        // password is not trimmed, and From is the virtual mailbox address from
                        // the parameters.
                        var emailInfo = new EmailMessageInfo()
                        {
                            SmtpHost = ObjectUtils.Object2String(mailBoxObj["FMailServer"]),
                            SmtpPort = ObjectUtils.Object2Int(mailBoxObj["FSMTPPort"], 0),
                            EnableSSL =
                                WfVirtualConvertBool(mailBoxObj["FSSL"]) || ObjectUtils.Object2Bool(mailBoxObj["FSTDSSL"], false),
                            SendType = (EmailSendType)ObjectUtils.Object2Int(mailBoxObj["FEmailSendType"], 0),
                            Protocol = (EmailProtocol)ObjectUtils.Object2Int(mailBoxObj["FMessageType"], 0),
                            Parameters = ObjectUtils.Object2String(mailBoxObj["FParameters"]),
                            UserName = ObjectUtils.Object2String(mailDyOjb["FUserName"]),
                            Password = ObjectUtils.Object2String(mailDyOjb["FPassword"]),
                            From = ObjectUtils.Object2String(dyObj["FVirtualMailbox"]),
                            FromName = ObjectUtils.Object2String(mailDyOjb["FAccount"])
                        };
                        return emailInfo;
                    }
                    else
                    {
                        if ("1" == emailSendType)
                        {
                            var objAccount = dyObj["FVirtualAccount"] as DynamicObject;
                            // A missing account reference gives id 0, which
                            // GetEmailMessageInfoByVirtualAccountId turns into null.
                            var virtualAccountId = objAccount == null ? 0 : ObjectUtils.Object2Int(objAccount["Id"], 0);
                            return GetEmailMessageInfoByVirtualAccountId(ctx, virtualAccountId);
                        }
                        else
                        {
                            // userId defaults to 0, and GetEmailMessageInfoByMultVirtualUserId
                            // returns null for it.
                            return GetEmailMessageInfoByMultVirtualUserId(ctx, userId);
                        }
                    }
                }
            }
            // 走原先逻辑
            return GetEmailMessageInfoByUserId(ctx, userId);
        }

        /// <summary>
        /// 获取BOS 自动发送服务使用的虚拟邮箱相关信息
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="userId">当前操作用户ID</param>
        /// <returns>邮箱客户端对象</returns>
        public EmailMessageInfo GetEmailMessageInfoByBosVirtual(Context ctx, long userId = 0)
        {
            // Same as the workflow variant but reads BOS_PlatformConfig and has no blank-setting
            // branch. Any value other than "1", blank included, uses the per-user mapping.
            var paraService = ServiceHelper.GetService<ISystemParameterService>();
            var dyObj = paraService.Load(ctx, 0, 0, "BOS_PlatformConfig", 0, true);
            // 判断是否启用虚拟邮件账户
            if (dyObj != null && dyObj.DynamicObjectType.Properties.ContainsKey("FUseVirtualMail"))
            {
                var isUseVirtualMail = Convert.ToBoolean(dyObj["FUseVirtualMail"]);
                if (isUseVirtualMail)
                {
                    var emailSendType = Convert.ToString(dyObj["FVirtualAccountSet"]);
                    if ("1" == emailSendType)
                    {
                        var objAccount = dyObj["FVirtualAccount"] as DynamicObject;
                        var virtualAccountId = objAccount == null ? 0 : ObjectUtils.Object2Int(objAccount["Id"], 0);
                        return GetEmailMessageInfoByVirtualAccountId(ctx, virtualAccountId);
                    }
                    else
                    {
                        return GetEmailMessageInfoByMultVirtualUserId(ctx, userId);
                    }
                }
            }
            // 走原先逻辑
            return GetEmailMessageInfoByUserId(ctx, userId);
        }

        /// <summary>
        /// 获取发送邮件的账户列表信息
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="userIds">当前操作用户ID</param>
        /// <returns>邮箱客户端对象</returns>
        public DynamicObjectCollection GetUserSendMailVirtualAccount(Context ctx, List<long> userIds)
        {
            // A single id uses a plain parameter. Several ids, or an empty list, go through an
            // Int64 array parameter joined as a table, with duplicates removed first.
            if (userIds.Count == 1)
            {
                // The left joins keep the user row when no send account or virtual account is
                // mapped. FFromEmail then falls back to the user's own email, while the multi-id
                // query returns '' instead.
                string strSql = @" select a.FUserId, a.FName, isnull(a.FEmail, '') FToEmail, isnull(c.FEmailAddress, a.FEmail) FFromEmail, c.FACCOUNT, 
isnull(d.fmailserver, '') FSMTPHost, isnull(d.FSMTPPort, '') FSMTPPort,
d.FSSL,d.FSTDSSL,d.FEmailSendType,d.FMessageType,a.FPhone, isnull(c.FUSERNAME, '') FUSERNAME, isnull(c.FPASSWORD, '') FPASSWORD,d.FPARAMETERS
from t_sec_User a 
left join t_bas_mailsendaccount b on a.FUserId = b.FUserId  
left join T_BAS_MAILVIRTUALACCOUNT c on b.fwfsendaccount = c.fid 
left join t_bas_mailserver d on c.fmailserver = d.fid
where a.FUserId=@FUserId";
                SqlParam[] param = new SqlParam[]
                {
                     new SqlParam("@FUserId", KDDbType.Int64, userIds[0])
                };
                // The encrypted-field info for FPhone is built by UserService and handed to the
                // query executor along with the SQL.
                List<EncryptFieldInfo> infoList = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPhone" });
                return DBExtendUtils.ExecuteDynamicObject(ctx, strSql, infoList, null, null, CommandType.Text, param);
            }
            else
            {
                // Duplicates are removed before building the table, so each user appears once in
                // the join.
                List<long> distinctUserIds = userIds.Distinct().ToList();
                string tmpTable = StringUtils.GetSqlWithCardinality(distinctUserIds.Count,
                    "@FUserId", 1, true);
                string strSql = @" 
select a.FUserId, a.FName, isnull(a.FEmail, '') FToEmail, isnull(c.FEmailAddress, '') FFromEmail, c.FACCOUNT, 
isnull(d.fmailserver, '') FSMTPHost, isnull(d.FSMTPPort, '') FSMTPPort, 
d.FSSL,d.FSTDSSL,d.FEmailSendType,d.FMessageType,a.FPhone, isnull(c.FUSERNAME, '') FUSERNAME,  isnull(c.FPASSWORD, '') FPASSWORD,d.FPARAMETERS 
from t_sec_User a 
inner join " + tmpTable + @" t on a.FUserId = t.FID 
left join t_bas_mailsendaccount b on a.FUserId = b.FUserId  
left join T_BAS_MAILVIRTUALACCOUNT c on b.fwfsendaccount = c.fid 
left join t_bas_mailserver d on c.fmailserver = d.fid ";
                SqlParam[] param = new SqlParam[]
                {
                    new SqlParam("@FUserId", KDDbType.Int64Array, distinctUserIds.ToArray())
                };
                List<EncryptFieldInfo> infoList = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPhone" });
                return DBExtendUtils.ExecuteDynamicObject(ctx, strSql, infoList, null, null, CommandType.Text, param);
            }
        }

        /// <summary>
        /// 获取用户联系人信息
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="userIds">联系人信息</param>
        /// <returns>用户联系人信息</returns> 
        public List<UserContactInfo> GetUserContacts(Context ctx, List<long> userIds)
        {
            // Returns one contact per user id found, and an empty list for null or empty input.
            List<UserContactInfo> userContactInfo = new List<UserContactInfo>();
            if (ListUtils.IsEmpty(userIds))
            {
                return userContactInfo;
            }
            // Email prefers the user's own address and falls back to the default mail account
            // address. The long ids are formatted into the IN list, so [3, 7] gives "in (3,7)".
            string strSql = string.Format(@"select a.FUserId,a.FName,a.FPhone, isnull( a.FEmail,b.FEmailAddress) FEmail 
from t_sec_User a  left join t_bas_mailaccount b on a.FUserId = b.FUserId and b.FIsDefault = '1' 
where a.FUserId in ({0})", string.Join(",", userIds));
            List<EncryptFieldInfo> infoList = new UserService().SetIsNeedEncry(ctx, new List<string> { "FPhone" });
            using (IDataReader tmpReader = DBExtendUtils.ExecuteReader(ctx, strSql, null, infoList))
            {
                while (tmpReader.Read())
                {
                    long userId = ObjectUtils.Object2Int64(tmpReader.GetValue(0), 0);
                    // Keeps the first row per user, because the join can return several rows for
                    // one user when several of that user's accounts are flagged as default.
                    if (userContactInfo.FirstOrDefault(m => m.UserId == userId) == null)
                    {
                        userContactInfo.Add(new UserContactInfo()
                        {
                            UserId = userId,
                            UserName = ObjectUtils.Object2String(tmpReader.GetValue(1)),
                            Phone = ObjectUtils.Object2String(tmpReader.GetValue(2)),
                            Email = ObjectUtils.Object2String(tmpReader.GetValue(3))
                        });
                    }
                }
            }
            return userContactInfo;
        }

        #endregion

        #region private method

        /// <summary>
        /// 根据虚拟邮箱账户ID获取该邮箱账户对应的信息
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="virtualAccountId">虚拟邮箱账户ID</param>
        /// <returns>邮箱客户端对象</returns>
        private EmailMessageInfo GetEmailMessageInfoByVirtualAccountId(Context ctx, long virtualAccountId)
        {
            // 虚拟邮箱账户不存在或默认账户不存在
            if (virtualAccountId == 0)
            {
                // Id 0 stands for a missing or unset account, and null is returned.
                return null;
            }
            var bMetaService = ServiceHelper.GetService<IMetaDataService>();
            // Loads the virtual account form's metadata to get its object type, then loads the
            // account by primary key. No row returns null.
            var virtualMetaData = (FormMetadata)bMetaService.Load(ctx, "BOS_MAILVIRTUALACCOUNT", true);
            var virtualDyobj = ServiceHelper.GetService<IViewService>()
                .Load(ctx, new object[] { virtualAccountId },
                    virtualMetaData.BusinessInfo.GetDynamicObjectType());

            if (ListUtils.IsEmpty(virtualDyobj))
            {
                return null;
            }

            var originEmailSetDyObj = virtualDyobj[0];

            // Login and addresses come from the account itself.
            var emailInfo = new EmailMessageInfo
            {
                UserName = ObjectUtils.Object2String(originEmailSetDyObj["FUserName"]),
                Password = ObjectUtils.Object2String(originEmailSetDyObj["FPassword"]),
                FromName = ObjectUtils.Object2String(originEmailSetDyObj["FAccount"]),
                From = ObjectUtils.Object2String(originEmailSetDyObj["FEmailAddress"])
            };
            // Without a linked server the server fields keep their defaults, so SmtpHost stays
            // unset and later sends reject it.
            var mailBoxObj = (DynamicObject)originEmailSetDyObj["FMailServer"];
            if (mailBoxObj != null)
            {
                emailInfo.SmtpHost = ObjectUtils.Object2String(mailBoxObj["FMailServer"]);
                emailInfo.SmtpPort = ObjectUtils.Object2Int(mailBoxObj["FSMTPPort"], 0);
                emailInfo.EnableSSL = WfVirtualConvertBool(mailBoxObj["FSSL"]) || ObjectUtils.Object2Bool(mailBoxObj["FStdSSL"], false);
                emailInfo.SendType = (EmailSendType)ObjectUtils.Object2Int(mailBoxObj["FEmailSendType"], 0);
                emailInfo.Protocol = (EmailProtocol)ObjectUtils.Object2Int(mailBoxObj["FMessageType"], 0);
                emailInfo.Parameters = ObjectUtils.Object2String(mailBoxObj["FParameters"]);
            }
            return emailInfo;
        }

        /// <summary>
        /// 根据多个虚拟邮箱账户中的根据人员ID对应的来取邮箱结果
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="userId">当前用户ID</param>
        /// <returns>邮箱客户端对象</returns>
        private EmailMessageInfo GetEmailMessageInfoByMultVirtualUserId(Context ctx, long userId)
        {
            // A user id of 0 is treated as no user.
            if (userId == 0)
            {
                return null;
            }
            var emailSettings = this.GetUserSendMailVirtualAccount(ctx, new List<long>() { userId });
            if (ListUtils.IsEmpty(emailSettings))
            {
                return null;
            }
            DynamicObject dy = emailSettings[0];
            // Reads the first row of the single-id query. FSSL goes through WfVirtualConvertBool,
            // while FStdSSL must be the string "1".
            var emailInfo = new EmailMessageInfo()
            {
                SmtpHost = ObjectUtils.Object2String(dy["FSMTPHost"]),
                SmtpPort = ObjectUtils.Object2Int(dy["FSMTPPort"], 0),
                EnableSSL = WfVirtualConvertBool(dy["FSSL"]) || ObjectUtils.Object2String(dy["FStdSSL"]) == "1",
                SendType = (EmailSendType)ObjectUtils.Object2Int(dy["FEmailSendType"], 0),
                Protocol = (EmailProtocol)ObjectUtils.Object2Int(dy["FMessageType"], 0),
                UserName = ObjectUtils.Object2String(dy["FUSERNAME"]),
                Password = ObjectUtils.Object2String(dy["FPASSWORD"]),
                From = ObjectUtils.Object2String(dy["FFromEmail"]),
                FromName = ObjectUtils.Object2String(dy["FAccount"]),
                Parameters = ObjectUtils.Object2String(dy["FParameters"])
            };
            return emailInfo;
        }

        /// <summary>
        /// 工作流模块下的系统参数中，枚举值转布尔值
        /// </summary>
        /// <param name="input">转换输入</param>
        /// <returns>1为true，0为false</returns>
        private bool WfVirtualConvertBool(object input)
        {
            // Accepts integers, where nonzero is true ("2" gives true, "0" gives false), or "true"
            // and "false" in any case. Blank text or anything else gives false.
            var inputText = ObjectUtils.Object2String(input);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(inputText))
            {
                return false;
            }
            int intValue;
            if (int.TryParse(inputText, out intValue))
            {
                return Convert.ToBoolean(intValue);
            }
            bool boolValue;
            if (bool.TryParse(inputText, out boolValue))
            {
                return boolValue;
            }

            return false;
        }

        /// <summary>
        /// 获取要发送使用的邮件服务器信息
        /// </summary>
        /// <param name="ctx">当前操作上下文</param>
        /// <param name="userId">当前用户操作</param>
        /// <returns>要发送邮箱服务器相关信息</returns>
        private DynamicObject GetEmailSettingByUserId(Context ctx, long userId)
        {
            // Loads only the listed fields of the user's mail account setting form. With several
            // records, the first one returned is used.
            var selectItems = new List<SelectorItemInfo>()
            {
                new SelectorItemInfo("FACCOUNT"),
                new SelectorItemInfo("FEmailAddress"),
                new SelectorItemInfo("FSENDMAILSERVER"),
                new SelectorItemInfo("FUserName"),
                new SelectorItemInfo("FPassword"),
                new SelectorItemInfo("FEmailSendType")
            };
            var oFilter = new OQLFilter
            {
                new OQLFilterHeadEntityItem()
                {
                    // The user id is formatted into the filter text as a number.
                    FilterString = string.Format("FUSERID ={0} ", userId)
                }
            };
            var mailDyOjbs = ServiceHelper.GetService<IViewService>().Load(ctx, "BAS_MAILACCOUNTSETTING",
                selectItems, oFilter);
            if (!ListUtils.IsEmpty(mailDyOjbs))
            {
                return mailDyOjbs[0];
            }
            return null;
        }

        /// <summary>
        /// 根据界面构造出表单数据包Model
        /// </summary>
        /// <returns>表单数据包Model</returns>
        public BOSDynamicRow[] GetBOSDynamicRow(Context ctx, string formId, object[] ids)
        {
            // Loads the form's metadata and the objects by id. Each object is then wrapped in a
            // BOSDynamicRow backed by its own model proxy, keyed on the form's first entity.
            var mservice = new MetaDataService();
            // 加载元数据信息
            var form = ((FormMetadata)mservice.Load(ctx, formId, true));
            var businessInfo = form.BusinessInfo;
            // 加载动态对象
            var service = Contracts.ServiceFactory.GetViewService(ctx);
            DynamicObject[] objs = service.Load(ctx, ids, businessInfo.GetDynamicObjectType());
            // One model proxy is built per object, so the rows do not share model state.
            return objs.ToList().ConvertAll(obj =>
            {
                var model = new DynamicFormModelProxy();
                model.SetContext(ctx, businessInfo, new FormServiceProvider());
                model.DataObject = obj;
                return new BOSDynamicRow(obj, businessInfo.Entrys[0].Key, model);
            }).ToArray();
        }

        /// <summary>
        /// 判断开启了高级打印设置
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户</param>
        /// <returns>开启了高级打印设置</returns>
        private bool IsAdvancedSetting(IDynamicFormView view, long userId)
        {
            // True as soon as any settings entry has enableadvantage equal to "true", in any case.
            // No settings gives false.
            JSONArray setting = this.GetSettingInfo(view, userId);
            if (setting == null)
            {
                return false;
            }
            foreach (Dictionary<string, object> dic in setting)
            {
                if (dic.ContainsKey("enableadvantage") &&
                    StringUtils.EqualsIgnoreCase(Convert.ToString(dic["enableadvantage"]), "true"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 从个性设置获取套打模板
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <returns>套打模板</returns>
        private string GetSingleTemplateId(IDynamicFormView view, long userId)
        {
            // Resolution order for a bill view. It starts from the bill type's default print
            // template, which a personal setting entry can override. If the result is still blank,
            // the form's default Note is used.
            if (view == null)
            {
                return string.Empty;
            }
            string settingReportId = string.Empty;
            // 单据类型ID
            string billTypeId = string.Empty;
            var billType = view.BillBusinessInfo.GetBillTypeField();
            if (billType != null && billType.BillTypeInfo.Count > 0)
            {
                // The bill type comes from the current model value, or from the field's default
                // bill type when the value is unset.
                var dyInfo = view.Model.GetValue(billType.Key) as DynamicObject;
                // 界面无值时使用的是默认单据类型
                if (dyInfo == null)
                {
                    dyInfo = billType.GetDefaultBillTypeInfo();
                }
                if (dyInfo != null)
                {
                    billTypeId = dyInfo["Id"].ToString();
                }
                // 取出单据类型列表中的保存的套打方案
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
                {
                    var curBillType = billType.BillTypeInfo.Find(p => p["Id"].ToString().Equals(billTypeId));
                    if (curBillType != null)
                    {
                        settingReportId = curBillType["DefPrintTemplate"] != null ? curBillType["DefPrintTemplate"].ToString() : string.Empty;
                    }
                }
            }
            // 从个性设置里面取出保存的套打方案
            JSONArray setting = this.GetSettingInfo(view, userId);
            if (setting != null)
            {
                foreach (Dictionary<string, object> dic in setting)
                {
                    // An exact key match wins and stops the loop. A keyless entry is taken but the
                    // loop goes on, so a later exact match still replaces it. The value "empty"
                    // marks a cleared setting and is ignored. Example: [{key:"", value:"T1"},
                    // {key:billType, value:"T2"}] gives T2.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["key"]) && dic["key"].Equals(billTypeId)
                        && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["value"]) && !dic["value"].Equals("empty"))
                    {
                        // 如果个性设置里套打方案不为空且没有置为空，则取出该套打方案
                        settingReportId = dic["value"].ToString();
                        break;
                    }
                    else if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["key"]) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["value"]) && !dic["value"].Equals("empty"))
                    {
                        // 如果个性设置里套打方案不为空且没有置为空，则取出该套打方案
                        settingReportId = dic["value"].ToString();
                    }
                }
            }
            // 获取界面默认的套打方案
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(settingReportId))
            {
                // The form's default Note is the last fallback, and it may itself be blank.
                settingReportId = view.BusinessInfo.GetForm().Note;
            }
            return settingReportId;
        }

        /// <summary>
        /// 清单界面导出时，如果选中了行获取简单套打方案时先从个性设置中取
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">当前用户id</param>
        /// <returns>返回简单套打方案</returns>
        private string GetSingleNoteId(IDynamicFormView view, long userId)
        {
            // Same scan as GetSingleTemplateId, but the exact key is the literal "reportNote" and
            // there is no bill-type default.
            if (view == null)
            {
                return string.Empty;
            }
            string noteId = string.Empty;
            // 从个性设置里面取出保存的套打方案
            JSONArray setting = this.GetSettingInfo(view, userId);
            if (setting != null)
            {
                foreach (Dictionary<string, object> dic in setting)
                {
                    // Both branches skip the "empty" marker. Only the keyed match stops the loop.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["key"]) && dic["key"].Equals("reportNote")
                        && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["value"]) && !dic["value"].Equals("empty"))
                    {
                        // 如果个性设置里套打方案不为空且没有置为空，则取出该套打方案
                        noteId = dic["value"].ToString();
                        break;
                    }
                    else if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["key"]) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["value"]) && !dic["value"].Equals("empty"))
                    {
                        // 如果个性设置里套打方案不为空且没有置为空，则取出该套打方案
                        noteId = dic["value"].ToString();
                    }
                }
            }
            // 个性设置里面没有的话从界面上取
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(noteId))
            {
                noteId = view.BusinessInfo.GetForm().Note;
            }
            return noteId;
        }

        /// <summary>
        /// 从个性设置获取个性设置（高级打印和查找套打）
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">用户id</param>
        /// <returns>个性设置</returns>
        private JSONArray GetSettingInfo(IDynamicFormView view, long userId)
        {
            if (view == null)
            {
                return null;
            }
            // Loads the user's print parameters for the bill form id as a string. After
            // StringUtils.FixedOrcalXMLString processes the string, a blank value or "<Root />"
            // means there are no settings; anything else is parsed as a JSON array.
            Kingdee.BOS.Context ctx = view.Context;
            string formId = view.BillBusinessInfo.GetForm().Id;
            PrintService service = new PrintService();
            string setting = service.LoadNotePrintPara(ctx, formId, userId);
            setting = StringUtils.FixedOrcalXMLString(setting);
            if (!string.IsNullOrWhiteSpace(setting) && setting != "<Root />")
            {
                // 从个性设置中拿到摸套方案
                return new JSONArray(setting);
            }
            return null;
        }

        /// <summary>
        /// 验证套打模板是否存在
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="templateId">套打模板id</param>
        /// <returns>是否存在模板</returns>
        private bool IsNoteTemplateExist(Context ctx, string templateId)
        {
            // A template exists when T_META_OBJECTTYPE has a row with that FID. The id is bound as
            // a parameter.
            bool isExists = false;
            string sql = "select 1 from T_META_OBJECTTYPE WHERE FID=@FID";
            SqlParam par = new SqlParam("@FID", KDDbType.AnsiString, templateId);
            using (IDataReader reader = ServiceFactory.GetDBService(ctx)
                .ExecuteReader(ctx, sql, new List<SqlParam> { par }))
            {
                if (reader.Read())
                {
                    isExists = true;
                }
            }
            return isExists;
        }

        /// <summary>
        /// 获取批量导出时单据使用的套打模板
        /// </summary>
        /// <param name="view">界面对象</param>
        /// <param name="userId">登录用户id</param>
        /// <param name="arrbillIds">单据id数组</param>
        /// <param name="failResults">导出失败的套打模板错误结果</param>
        /// <returns>导出的套打模板id</returns>
        private string[] GetBatchTemplateIDs(IDynamicFormView view, long userId, string[] arrbillIds, out List<ValidationResult> failResults)
        {
            // Returns an array parallel to arrbillIds. Each bill's template is taken from its
            // personal setting by bill type, else its bill type's default print template, else the
            // form's Note. The result is kept only if IsNoteTemplateExist confirms it; otherwise
            // the entry is ''.
            failResults = new List<ValidationResult>();
            if (view == null || ListUtils.IsEmpty(arrbillIds))
            {
                return new string[0];
            }
            var arrRetNoteId = new string[arrbillIds.Length];
            var billTypeField = ((IListView)view).BillBusinessInfo.GetBillTypeField();
            var billStatusField = ((IListView)view).BillBusinessInfo.GetBillStatusField();
            var billNoField = view.BillBusinessInfo.GetBillNoField();
            var form = view.Model.BillBusinessInfo.GetForm();
            var pkFieldName = form.PkFieldName;
            Dictionary<string, bool> dictNoteValid = new Dictionary<string, bool>();
            // One query loads the key, bill type, status and number for all ids together, instead
            // of one query per bill.
            var billTypeAndStatusObjs = this.GetStatusBillTypeObjs(view, arrbillIds, billTypeField, billStatusField, billNoField);
            string settingReportId = string.Empty;
            for (int i = 0; i < arrbillIds.Length; i++)
            {
                var currentBillId = arrbillIds[i];
                DynamicObject dyCurrent = null;
                if (billTypeAndStatusObjs != null)
                {
                    // Rows are matched by the key's string form. A bill that is not returned
                    // leaves dyCurrent null and billTypeID blank.
                    dyCurrent = billTypeAndStatusObjs.FirstOrDefault(p => p[pkFieldName].ToString().Equals(currentBillId));
                }
                string billTypeID = string.Empty;
                if (billTypeField != null
                    && dyCurrent != null)
                {
                    billTypeID = dyCurrent[billTypeField.Key].ToString();
                }
                // 获取个性设置里面的套打方案
                settingReportId = this.GetTemplateIdFromSetting(view, billTypeID, userId);
                // With a blank billTypeID, GetTemplateIdFromSetting returns the first keyed
                // entry's value rather than a bill-type match.
                if (!ObjectUtils.IsNullOrEmpty(billTypeID) && ObjectUtils.IsNullOrEmpty(settingReportId))
                {
                    // 个性设置中没有套打方案时取单据类型默认的套打模板
                    var curBillType = billTypeField.BillTypeInfo.Find(p => p["Id"].ToString().Equals(billTypeID));
                    if (curBillType != null)
                    {
                        settingReportId = curBillType["DefPrintTemplate"] == null ? string.Empty : curBillType["DefPrintTemplate"].ToString();
                    }
                }
                // 一定要设置默认值
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(settingReportId))
                {
                    // Bills without a bill type or a default template still get the form's Note,
                    // which is then checked for existence below.
                    settingReportId = view.BillBusinessInfo.GetForm().Note;
                }
                bool isNoteIdValid = false;
                //不同的单据可能对应的是不同的套打方案，需要分别进行判断。
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(settingReportId))
                {
                    // Existence checks are cached per template id. Three bills sharing template T
                    // cause one query, and the next two read dictNoteValid.
                    if (!dictNoteValid.Keys.Contains(settingReportId))
                    {
                        isNoteIdValid = this.IsNoteTemplateExist(view.Context, settingReportId);
                        dictNoteValid.Add(settingReportId, isNoteIdValid);
                    }
                    else
                    {
                        dictNoteValid.TryGetValue(settingReportId, out isNoteIdValid);
                    }
                }
                if (isNoteIdValid)
                {
                    arrRetNoteId[i] = settingReportId;
                }
                else
                {
                    arrRetNoteId[i] = string.Empty;
                }
            }
            return arrRetNoteId;
        }

        /// <summary>
        /// 获取所有单据的单据类型
        /// </summary>
        /// <param name="view">界面对象</param>
        /// <param name="billIds">单据id数组</param>
        /// <param name="billTypeField">单据类型字段</param>
        /// <param name="billStatusField">单据状态字段</param>
        /// <param name="billNoField">编码字段</param>
        /// <returns>所有单据的单据类型</returns>
        private DynamicObjectCollection GetStatusBillTypeObjs(IDynamicFormView view, string[] billIds,
            BillTypeField billTypeField, BillStatusField billStatusField, Field billNoField)
        {
            // Builds a query on the bill form that selects the key plus whichever of the bill
            // type, status and number fields exist. Returns null for a null view or a form without
            // a key name.
            if (view == null)
            {
                return null;
            }
            var form = view.Model.BillBusinessInfo.GetForm();
            var pkFieldName = form.PkFieldName;
            if (string.IsNullOrEmpty(pkFieldName))
            {
                return null;
            }
            QueryBuilderParemeter builder = new QueryBuilderParemeter();
            builder.FormId = form.Id;
            builder.SelectItems.Add(new SelectorItemInfo(pkFieldName));
            if (billTypeField != null)
            {
                builder.SelectItems.Add(new SelectorItemInfo(billTypeField.Key));
            }
            if (billStatusField != null)
            {
                builder.SelectItems.Add(new SelectorItemInfo(billStatusField.Key));
            }
            if (billNoField != null)
            {
                builder.SelectItems.Add(new SelectorItemInfo(billNoField.Key));
            }
            SqlParam idPar;
            var splitType = string.Empty;
            //根据单据主键类型，指定拼表方式
            if (form.PkFieldType == EnumPkFieldType.String)
            {
                // String keys use a string array with split mode "2". Other keys use an Int64
                // array with mode "1".
                idPar = new SqlParam("@FID", KDDbType.StringArray, billIds);
                splitType = "2";
            }
            else
            {
                idPar = new SqlParam("@FID", KDDbType.Int64Array, billIds);
                splitType = "1";
            }
            
            // A right join on the table split from @FID ties the bill rows to the requested ids,
            // so bills outside the list are not returned.
            builder.ExtJoinTables.Add(new ExtJoinTableDescription
            {
                FieldName = "FID",
                JoinOption = QueryBuilderParemeter.JoinOption.RightJoin,
                ScourceKey = pkFieldName,
                TableName = string.Format("table(fn_StrSplit(@FID,',',{0}))", splitType),
                TableNameAs = "TmpBillPk"
            });
            builder.SqlParams.Add(idPar);
            var tblQuery = ServiceFactory.GetService<IQueryService>(view.Context);
            var result = tblQuery.GetDynamicObjectCollection(view.Context, builder);
            return result;
        }


        /// <summary>
        /// 获取个性设置中对应的套打模板ID
        /// </summary>
        /// <param name="view">界面对象</param>
        /// <param name="billTypeId">单据类型ID</param>
        /// <param name="userId">用户ID</param>
        /// <returns>个性设置中对应的套打模板ID</returns>
        private string GetTemplateIdFromSetting(IDynamicFormView view, string billTypeId, long userId)
        {
            // Returns an empty string when the user has no settings.
            string settingReportId = string.Empty;
            // 从个性设置里面取出保存的套打方案
            JSONArray setting = this.GetSettingInfo(view, userId);
            if (setting == null)
            {
                return settingReportId;
            }
            // Two modes. With a blank billTypeId, the first entry with a non-empty key and a
            // usable value (not blank, not "empty") is taken.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(billTypeId))
            {
                // 如果是取简单套打方案，先遍历获取有values有值且key值存在的作为简单套打方案
                for (int i = 0; i < setting.Count; i++)
                {
                    var settingEntry = setting[i] as Dictionary<string, object>;
                    if (settingEntry != null && settingEntry.ContainsKey("value")
                        && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(settingEntry["value"]) && !settingEntry["value"].Equals("empty")
                        && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(settingEntry["key"]))
                    {
                        settingReportId = Convert.ToString(settingEntry["value"]);
                        break;
                    }
                }
            }
            else
            {
                // 如果是取要导出的每张单据的套打方案时，判断单据类型是否匹配，如果匹配则作为当前单据的套打方案
                for (int i = 0; i < setting.Count; i++)
                {
                    // With a bill type, the first entry whose key equals billTypeId is taken, and
                    // its value is returned as it is, even when blank or "empty".
                    var settingEntry = setting[i] as Dictionary<string, object>;
                    if (settingEntry != null && Convert.ToString(settingEntry["key"]).Equals(billTypeId))
                    {
                        settingReportId = Convert.ToString(settingEntry["value"]);
                        break;
                    }
                }
            }
            return settingReportId;
        }

        /// <summary>
        /// 生成并得到zip文件路径
        /// </summary>
        /// <param name="fileNames">要打到zip包中的文件的文件名</param>
        /// <returns>zip文件名</returns>
        private string CreateZipFile(string[] fileNames)
        {
            // Returns an empty name for no files. The zip is written into the temp file folder
            // alongside the inputs.
            if (ListUtils.IsEmpty(fileNames))
            {
                return string.Empty;
            }
            // The zip name is the first entry plus ".zip", URL part included, so "/f/a.pdf" gives
            // "/f/a.pdf.zip". Callers later resolve it with GetPhysicalPath, which keeps only
            // "a.pdf.zip".
            string zipFile = fileNames[0] + ".zip";
            string zipPhysicalPath = PathUtils.GetPhysicalPath(KeyConst.TEMPFILEPATH, GetFileName(zipFile));
            List<string> filePhysicalPaths = new List<string>();
            foreach (string fileName in fileNames)
            {
                filePhysicalPaths.Add(PathUtils.GetPhysicalPath(KeyConst.TEMPFILEPATH, GetFileName(fileName)));
            }
            KDZipLib.ZipFiles(zipPhysicalPath, filePhysicalPaths.ToArray());
            return zipFile;
        }

        /// <summary>
        /// 得到文件在服务器的物理路径
        /// </summary>
        /// <param name="fileUrl">文件路径</param>
        /// <returns>文件的物理路径</returns>
        private string GetPhysicalPath(string fileUrl)
        {
            // Files are always looked up in the temp file folder, whatever directory the URL
            // named.
            string fileName = GetFileName(fileUrl);
            return PathUtils.GetPhysicalPath(KeyConst.TEMPFILEPATH, fileName);
        }

        /// <summary>
        /// 取连接中的文件名
        /// </summary>
        /// <param name="url">文件连接</param>
        /// <returns>文件名</returns>
        private string GetFileName(string url)
        {
            string fileName = string.Empty;
            // 只返回文件连接
            var fileDownloadUrl = url;
            // Takes the text after the last '/' and URL-decodes it, so "files/Bill%201.pdf" gives
            // "Bill 1.pdf". Text with no '/' is decoded whole, and backslashes are not split.
            string[] arrUrl = fileDownloadUrl.Split(new char[] { '/' });
            // 获取文件名
            if (arrUrl.Length > 0)
            {
                fileName = arrUrl[arrUrl.Length - 1];
            }
            return PathUtils.UrlDecode(fileName);
        }

        /// <summary>
        /// 获取个性设置下的高级打印设置
        /// </summary>
        /// <param name="view">当前界面</param>
        /// <param name="userId">用户id</param>
        /// <returns>高级打印设置</returns>
        private List<AdvantageSetting> GetAdvantageSetting(IDynamicFormView view, long userId)
        {
            // Collects enabled advanced entries that name a template, in settings order.
            // GetPrintBill uses only their TemplateId and FilterString.
            var advanceList = new List<AdvantageSetting>();
            JSONArray setting = this.GetSettingInfo(view, userId);
            if (setting == null)
            {
                return advanceList;
            }
            foreach (Dictionary<string, object> dic in setting)
            {
                // An entry qualifies when enableadvantage is "true" in any case and templateValue
                // is non-blank. The economizePaper and usePaperInfo keys are optional.
                if (dic.ContainsKey("enableadvantage") &&
                   StringUtils.EqualsIgnoreCase(dic["enableadvantage"].ToString(), "true") && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dic["templateValue"]))

                {
                    AdvantageSetting adSetting = new AdvantageSetting();
                    adSetting.EtySortSql = Convert.ToString(dic["sortsqlString"]);
                    adSetting.FilterString = Convert.ToString(dic["filter"]);
                    adSetting.Printer = Convert.ToString(dic["printerFID"]);
                    adSetting.TemplateId = Convert.ToString(dic["templateValue"]);
                    if (dic.ContainsKey("economizePaper"))
                    {
                        adSetting.IsEconomizePaper = Convert.ToBoolean(dic["economizePaper"]);
                    }
                    if (dic.ContainsKey("usePaperInfo"))
                    {
                        adSetting.UsePaperInfo = Convert.ToBoolean(dic["usePaperInfo"]);
                    }
                    advanceList.Add(adSetting);
                }
            }
            return advanceList;
        }

        /// <summary>
        /// 根据过滤条件过滤单据
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="form">表单信息</param>
        /// <param name="billId">单据id</param>
        /// <param name="filterString">过滤条件</param>
        /// <returns>单据是否满足过滤条件</returns>
        private bool ValidateByFilter(Context ctx, Form form, string billId, string filterString)
        {
            // 空过滤条件和高级筛选中的第一个过滤条件都为空表示满足匹配
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filterString))
            {
                return true;
            }
            if (form == null)
            {
                return true;
            }
            // Builds a query on the form with the filter ANDed to a key equality, as in "FID =
            // @FBillId and <filter>". The filter text is inserted as it is, and any returned row
            // means the bill matches.
            QueryBuilderParemeter builder = new QueryBuilderParemeter();
            builder.FormId = form.Id;
            builder.SelectItems.Add(new SelectorItemInfo(form.PkFieldName));
            builder.FilterClauseWihtKey = string.Format("{0} = @FBillId  and {1}", form.PkFieldName, filterString);
            // The key parameter's type follows the form's key type. Integer keys are converted
            // with 0 as the fallback argument.
            if (form.PkFieldType == EnumPkFieldType.String)
            {
                builder.SqlParams.Add(new SqlParam("@FBillId", KDDbType.AnsiString, billId));
            }
            else
            {
                builder.SqlParams.Add(new SqlParam("@FBillId", KDDbType.Int64, ObjectUtils.Object2Int64(billId, 0)));
            }
            var tblQuery = ServiceFactory.GetService<IQueryService>(ctx);
            var table = tblQuery.GetDataTable(ctx, builder);
            if (table.Rows.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据过滤条件过滤单据
        /// </summary>
        /// <param name="ctx">上下文信息</param>
        /// <param name="form">表单信息</param>
        /// <param name="billIDs">单据id</param>
        /// <param name="filterString">过滤条件</param>
        /// <returns>满足过滤条件的单据id</returns>
        private string[] ValidateByFilter(Context ctx, Form form, List<string> billIDs, string filterString)
        {
            // 空过滤条件和高级筛选中的第一个过滤条件都为空表示满足匹配
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(filterString))
            {
                return billIDs.ToArray();
            }

            // GetPrintDataByTemporaryTable receives the filter, the comma-joined ids, the key name
            // and the key type, and returns the rows whose keys satisfy the filter.
            var pkFieldName = form.PkFieldName;
            //按高级打印设置中选中的过滤条件判断选中的行中哪些行属于过滤条件中的值，需要联合单据主表进行过滤，满足条件的进行套打
            QueryBuilderParemeter builder = new QueryBuilderParemeter();
            builder.FormId = form.Id;
            builder.SelectItems.Add(new SelectorItemInfo(pkFieldName));
            builder.FilterClauseWihtKey = filterString;
            //根据过滤条件从临时表中获取符合高打条件的单据
            var dycollValid = ServiceFactory.GetPrintService(ctx).GetPrintDataByTemporaryTable(ctx, builder, string.Join(",", billIDs.ToArray()), pkFieldName, form.PkFieldType);

            // No match returns null rather than an empty array, and GetPrintBill checks the result
            // with ListUtils.IsEmpty.
            if (ListUtils.IsEmpty(dycollValid))
            {
                return null;
            }
            //将单据ID从数据库中获取得到的顺序调整和导出顺序一致（如果少了则剔除）
            var dictValidDatas = dycollValid.ToLookup(p => p[pkFieldName].ToString()).ToDictionary(p => p.Key, p => p.First());
            return billIDs.Where(m => dictValidDatas.ContainsKey(m)).ToArray();
        }
        #endregion
    }
}
