// Stand-in for the platform's Kingdee.BOS.Orm.DataEntityWalkerCallback: called by OrmUtils.DataEntityWalker once for each entity type with its entities.
namespace Kingdee.BOS.Orm
{
    public delegate void DataEntityWalkerCallback(DataEntityWalkerEventArgs e);
}
