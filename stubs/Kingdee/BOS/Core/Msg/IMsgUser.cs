// Stand-in for the platform's Kingdee.BOS.Core.Msg.IMsgUser: a receiver of a message.
namespace Kingdee.BOS.Core.Msg
{
    public interface IMsgUser
    {
        string Id { get; }

        string Name { get; }
    }
}
