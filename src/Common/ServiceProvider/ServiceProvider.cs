using System;
using System.Collections.Generic;
using torneTec.Common.ServiceProviderInterfaces;

namespace torneTec.Common.ServiceProvider
{
    /// <summary>
    /// Gives access to the services of the host program. All instances share one registry, which the
    /// host program fills through <see cref="RegisterService"/>.
    /// </summary>
    public class ServiceProvider : ISpServiceProvider
    {
        private static readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();

        /// <summary>
        /// Registers a service under a GUID, replacing the service registered before. After a null
        /// service, none is registered under the GUID.
        /// </summary>
        /// <param name="serviceGuid">The GUID to register the service under, usually its interface's GUID</param>
        /// <param name="service">The service</param>
        public static void RegisterService(Guid serviceGuid, object service)
        {
            services[serviceGuid] = service;
        }

        /// <inheritdoc/>
        public object GetService(Guid serviceGuid)
        {
            object service;
            services.TryGetValue(serviceGuid, out service);
            return service;
        }
    }
}
