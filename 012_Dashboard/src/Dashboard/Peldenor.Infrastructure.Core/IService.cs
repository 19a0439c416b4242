/*
 * Contract for a manageable service; only Start, Stop and Reset are operations, while state, name,
 * settings and subscriptions are plain interface members.
 */
using System.ServiceModel;

namespace Peldenor.Infrastructure.Core
{
    [ServiceContract]
    public interface IService
    {
        [OperationContract]
        bool Start();

        [OperationContract]
        bool Stop();

        [OperationContract]
        bool Reset();

        ServiceStates State { get; }

        string UniqueName { get; set; }

        IServiceSettings Setting { get; set; }

        void SubscribeTo(string serviceName);

        void UnSubscribeTo(string serviceName);
    }
}
