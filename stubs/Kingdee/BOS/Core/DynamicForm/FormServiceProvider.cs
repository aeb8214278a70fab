// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.FormServiceProvider: a table of the services of a form, by type.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class FormServiceProvider : IResourceServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Add(Type serviceType, object service)
        {
            this._services[serviceType] = service;
        }

        // Null when no service of that type was added.
        public object GetService(Type serviceType)
        {
            object service;
            return this._services.TryGetValue(serviceType, out service) ? service : null;
        }
    }
}
