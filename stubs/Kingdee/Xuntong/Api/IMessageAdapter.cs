// Stand-in for the platform's Kingdee.Xuntong.Api.IMessageAdapter: a news message as the mobile chat platform's client takes it.
using System;
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api
{
    public interface IMessageAdapter
    {
        MessageTypeEnum GetType();

        MessageModelEnum GetModel();

        Dictionary<string, object> GetContent();

        List<string> GetUsers();

        DateTime GetUpdateTime();

        bool IsNeedSendXT();

        void ClearTemporary();
    }
}
