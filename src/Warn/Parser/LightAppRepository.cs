/*
 * Groups six light-app repositories behind one object for a single scheme and light-app setting.
 * Each repository is created lazily on first property access and then reused, taking the context
 * and, where it needs them, the setting ID or scheme ID stored at construction. Callers pre-size
 * key caches with the Create methods and add rows through the Add methods, which return the new
 * DataRow. They then call Save once to persist all six. Dispose drops the cached repository
 * references.
 */
using System;
using System.Data;
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.Core.Warn.LlightApp;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    public class LightAppRepository : IDisposable
    {
        /// <summary>
        /// These public fields back the lazy properties below, so code that reads a field directly
        /// may get null before the matching property has been accessed.
        /// </summary>
        public LightAppMessageRepository _lightAppMessageRepository;
        public LightAppMsgGroupRepository _lightAppMsgGroupRepository;
        public LightAppSummaryRepository _lightAppSummaryRepository;
        public LightAppUserSummaryRepository _lightAppUserSummaryRepository;
        public LightAppMessageSummaryRepository _lightAppMessageSummaryRepository;
        public WarnUserMessagerRepository _warnUserMessagerRepository;

        public Context Context { get; private set; }
        public string WarnSoluctionId { get; private set; }
        public int LightAppSettingId { get; private set; }
        public WarnLightAppSetting WarnLightAppSetting { get; private set; }
        public WarnLightAppDetialSetting WarnLightAppDetialSetting { get; private set; }

        /// <summary>
        /// warnLightAppSetting must not be null, because its Id and detail setting are read here.
        /// The setting ID is copied once, so later changes to the setting's Id are not seen.
        /// </summary>
        public LightAppRepository(Context ctx,  string warnSoluctionId, WarnLightAppSetting warnLightAppSetting)
        {
            this.Context = ctx;
            this.WarnSoluctionId = warnSoluctionId;
            this.LightAppSettingId = warnLightAppSetting.Id;
            this.WarnLightAppDetialSetting = warnLightAppSetting.WarnLightAppDetialSetting;
            this.WarnLightAppSetting = warnLightAppSetting;
        }

        public LightAppMessageRepository LightAppMessageRepository
        {
            get
            {
                // Created on first use with the setting ID, so message rows are tied to this
                // light-app setting.
                if (_lightAppMessageRepository == null)
                {
                    _lightAppMessageRepository = new LightAppMessageRepository(this.Context, this.LightAppSettingId);
                }
                return _lightAppMessageRepository;
            }
        }

        public LightAppMsgGroupRepository LightAppMsgGroupRepository
        {
            get
            {
                if (_lightAppMsgGroupRepository == null)
                {
                    // Unlike most of the others, this repository takes only the context.
                    _lightAppMsgGroupRepository = new LightAppMsgGroupRepository(this.Context);
                }
                return _lightAppMsgGroupRepository;
            }
        }

        public LightAppSummaryRepository LightAppSummaryRepository
        {
            get
            {
                if (_lightAppSummaryRepository == null)
                {
                    // The summary repository is the only one that also receives the scheme ID.
                    _lightAppSummaryRepository = new LightAppSummaryRepository(
                        this.Context, 
                        this.WarnSoluctionId, 
                        this.LightAppSettingId);
                }
                return _lightAppSummaryRepository;
            }
        }

        public LightAppUserSummaryRepository LightAppUserSummaryRepository
        {
            get
            {
                if (_lightAppUserSummaryRepository == null)
                {
                    _lightAppUserSummaryRepository = new LightAppUserSummaryRepository(this.Context,this.LightAppSettingId);
                }
                return _lightAppUserSummaryRepository;
            }
        }

        public LightAppMessageSummaryRepository LightAppMessageSummaryRepository
        {
            get
            {
                if (_lightAppMessageSummaryRepository == null)
                {
                    _lightAppMessageSummaryRepository = new LightAppMessageSummaryRepository(this.Context, this.LightAppSettingId);
                }
                return _lightAppMessageSummaryRepository;
            }
        }

        public WarnUserMessagerRepository WarnUserMessagerRepository
        {
            get
            {
                if (_warnUserMessagerRepository == null)
                {
                    _warnUserMessagerRepository = new WarnUserMessagerRepository(this.Context);
                }
                return this._warnUserMessagerRepository;
            }
        }

        /// <summary>
        /// The Create methods ask a repository to prepare primary keys for count new rows ahead of
        /// the matching Add calls, and each call also creates that repository if needed.
        /// </summary>
        public void CreateAppMessageDataCache(int count)
        {
            LightAppMessageRepository.CreateCachePKIds(count);
        }

        public void CreateAppMsgGroupDataCache(int count)
        {
            LightAppMsgGroupRepository.CreateCachePKIds(count);
        }

        public void CreateSummaryDataCache(int count)
        {
            LightAppSummaryRepository.CreateCachePKIds(count);
        }

        public void CreateSummaryUserDataCache(int count)
        {
            LightAppUserSummaryRepository.CreateCachePKIds(count);
        }

        public void CreateMessageSummaryDataCache(int count)
        {
            LightAppMessageSummaryRepository.CreateCachePKIds(count);
        }

        public void CreateMessageRecevierData(int count)
        {
            WarnUserMessagerRepository.CreateCachePKIds(count);
        }

        /// <summary>
        /// Callers read key columns such as FID or FMSGID from the returned DataRows to link child
        /// rows.
        /// </summary>
        public DataRow AddSummaryResult(string resultJson,long createId, string content = "")
        {
            return LightAppSummaryRepository.AddSummaryResult(resultJson, createId, content);
        }

        public DataRow AddSummaryResultUser(long userId, long summaryId)
        {
            return LightAppUserSummaryRepository.AddSummaryResultUser(userId, summaryId);
        }

        /// <summary>
        /// The display text, field names and form ID default to empty strings, which is what the
        /// handler passes when no grouping applies.
        /// </summary>
        public DataRow AddMsgSummary(long summaryId, string groupValue, string sumvalue,
            string groupDislplay = "", string groupFieldName = "", string sumFieldName = "",
            string groupFormId = "")
        {
            return LightAppMessageSummaryRepository.AddMsgSummary(
                summaryId,
                groupValue,
                sumvalue,
                groupDislplay,
                groupFieldName,
                sumFieldName,
                groupFormId);
        }

        public DataRow AddUserMessageSummary(long userId, long summaryId, long msgSummaryId, long msgId)
        {
            return LightAppMsgGroupRepository.AddSummaryUserMessage(userId, summaryId, msgSummaryId, msgId);
        }

        public DataRow AddLightAppMessage(long summaryId, string resultKeyvalue)
        {
            return LightAppMessageRepository.AddMessage(summaryId, resultKeyvalue);
        }

        public DataRow AddMessageRecevier(long userId,long msgId,string warnMsgId)
        {
            return WarnUserMessagerRepository.AddMessageRecevier(userId, msgId, warnMsgId);
        }

        /// <summary>
        /// Save persists in a fixed order: messages, message receivers, user-message groups,
        /// summaries, user summaries and message summaries. A repository never accessed before is
        /// created here just to be saved.
        /// </summary>
        public void Save()
        {
            LightAppMessageRepository.Save();
            WarnUserMessagerRepository.Save();
            LightAppMsgGroupRepository.Save();
            LightAppSummaryRepository.Save();
            LightAppUserSummaryRepository.Save();
            LightAppMessageSummaryRepository.Save();
        }


        /// <summary>
        /// After these five references are cleared, a later access to one of their properties
        /// builds a new, empty repository.
        /// </summary>
        public void Dispose()
        {
            _lightAppMessageRepository = null;
            _lightAppMsgGroupRepository = null;
            _lightAppSummaryRepository = null;
            _lightAppUserSummaryRepository = null;
            _lightAppMessageSummaryRepository = null;
        }
    }

}
