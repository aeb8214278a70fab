// Stand-in for the platform's Kingdee.BOS.App.Data.ISessionScope: a span that uses session tables (SessionScope is one).
using System;

namespace Kingdee.BOS.App.Data
{
    public interface ISessionScope : IDisposable
    {
    }
}
