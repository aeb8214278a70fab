// Stand-in for the platform's Kingdee.BOS.Orm.DataEntity.DataEntityBase: the base of data entities, with their parent and state.
namespace Kingdee.BOS.Orm.DataEntity
{
    public abstract class DataEntityBase
    {
        private DataEntityState _state;

        public object Parent { get; set; }

        public DataEntityState DataEntityState
        {
            get
            {
                if (_state == null)
                {
                    _state = new DataEntityState(this);
                }
                return _state;
            }
        }
    }
}
