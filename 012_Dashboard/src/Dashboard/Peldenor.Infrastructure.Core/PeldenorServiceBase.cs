/*
 * Common base for services. It keeps the unique name and settings and starts in READY. Subclasses
 * change the state only through SetState and must implement Start, Stop and Reset. The
 * subscription and disposal hooks do nothing unless overridden.
 */
using System;

namespace Peldenor.Infrastructure.Core
{
    public abstract class PeldenorServiceBase : IService, IDisposable
    {
        private ServiceStates _state = ServiceStates.READY;

        protected PeldenorServiceBase(string serviceName)
        {
            UniqueName = serviceName;
        }

        public ServiceStates State
        {
            get { return _state; }
        }

        public string UniqueName { get; set; }

        public IServiceSettings Setting { get; set; }

        public abstract bool Start();

        public abstract bool Stop();

        public abstract bool Reset();

        public virtual void SubscribeTo(string serviceName)
        {
        }

        public virtual void UnSubscribeTo(string serviceName)
        {
        }

        public virtual void Dispose()
        {
        }

        protected void SetState(ServiceStates state)
        {
            _state = state;
        }
    }
}
