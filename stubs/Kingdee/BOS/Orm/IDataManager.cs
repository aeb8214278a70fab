// Stand-in for the platform's Kingdee.BOS.Orm.IDataManager: reads and writes the entities of one type in the database.
using System.Collections;
using System.Collections.Generic;
using Kingdee.BOS.Orm.Drivers;

namespace Kingdee.BOS.Orm
{
    public interface IDataManager
    {
        object Read(object oid, OperateOption option = null);

        object[] Read(object[] oids, OperateOption option = null);

        object[] Read(ReadWhere where, OperateOption option = null);

        object[] Read(IEnumerable<long> oids, OperateOption option = null);

        object[] Read(IEnumerable<string> oids, OperateOption option = null);

        IList Select(IEnumerable oids, OperateOption option = null);

        IList Select(string where, OperateOption option = null);

        void Save(object dataEntities, IOrmTransaction transaction = null, OperateOption option = null);

        void Delete(object oids, IOrmTransaction transaction = null, OperateOption option = null);
    }
}
