/*
 * Service settings whose Type defaults to DeviceService until it is set; ServiceName starts null.
 */
namespace Peldenor.Infrastructure.Core
{
    public class ServiceSettings : IServiceSettings
    {
        public ServiceSettings()
        {
            Type = ServiceTypes.DeviceService;
        }

        public ServiceTypes Type { get; set; }

        public string ServiceName { get; set; }
    }
}
