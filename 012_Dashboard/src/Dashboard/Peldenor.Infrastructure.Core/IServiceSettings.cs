/*
 * Minimal settings every service carries: its kind and its name.
 */
using System;
using System.ServiceModel;

namespace Peldenor.Infrastructure.Core
{
    [DataContractFormat]
    public interface IServiceSettings
    {
        ServiceTypes Type { get; set; }

        string ServiceName { get; set; }
    }
}
