using System;

namespace torneTec.Common.ServiceProviderInterfaces
{
    /// <summary>
    /// Gives access to the services of the host program.
    /// </summary>
    public interface ISpServiceProvider
    {
        /// <summary>
        /// Gets the service registered under a GUID, usually the GUID of the service's interface.
        /// </summary>
        /// <param name="serviceGuid">The GUID the service is registered under</param>
        /// <returns>The service, or null if none is registered.</returns>
        object GetService(Guid serviceGuid);
    }
}
