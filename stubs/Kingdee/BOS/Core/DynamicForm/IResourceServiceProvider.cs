// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IResourceServiceProvider: the services a form's model and view find by their type.
using System;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IResourceServiceProvider : IServiceProvider
    {
    }
}
