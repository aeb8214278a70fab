// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.AbstractInsertDataService: base of the services that gather a form's pre-insert records and write them.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public abstract class AbstractInsertDataService : IPreInsertDataService
    {
        // What writing the records gave; the services add to it and return it.
        protected List<ExecuteResult> _results = new List<ExecuteResult>();

        // A locale id (rather than 0, the untranslated pass) asks for the localized records.
        protected bool IsGenerateMultiLanguageObject(int iLocaleId)
        {
            return iLocaleId > 0;
        }

        protected bool IsMultiLanguageObject(IPreInsertData data)
        {
            return data is AbstractPreInsertData_L;
        }

        protected List<IPreInsertData> CreateListPreDataStruct(IPreInsertData data)
        {
            return new List<IPreInsertData> { data };
        }

        // The records gathered so far for the context's database, in the store given.
        protected List<IPreInsertData> GetGatherPreData(Context ctx, Dictionary<string, List<IPreInsertData>> store)
        {
            string key = ctx == null ? string.Empty : ctx.DBId ?? string.Empty;
            List<IPreInsertData> list;
            if (!store.TryGetValue(key, out list))
            {
                list = new List<IPreInsertData>();
                store[key] = list;
            }
            return list;
        }

        // Adds the record unless one with its id is gathered already; addNew tells which.
        protected void Gather(List<IPreInsertData> gathered, IPreInsertData data, ref bool addNew)
        {
            addNew = !gathered.Exists(p => p.GetType() == data.GetType() && string.Equals(p.Id, data.Id, System.StringComparison.OrdinalIgnoreCase));
            if (addNew)
            {
                gathered.Add(data);
            }
        }

        public abstract IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId);

        public abstract List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData);

        // A service with nothing of its own to clear clears nothing.
        public virtual List<ExecuteResult> Clear(Context ctx)
        {
            return new List<ExecuteResult>();
        }

        protected virtual void BeforeExecuteUpdate(Context ctx, bool bAddNotExistsData)
        {
        }

        protected virtual void AfterGatherPreData(Context ctx, IPreInsertData needInsertPredata)
        {
        }
    }
}
