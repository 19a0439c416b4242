/*
 * Keeps a caller-supplied state object and returns it through IAsyncResult.AsyncState; that
 * property is the only member here that returns a value.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace Peldenor.Sensor
{
    [DataContract]
    public class AsynResult : IAsyncResult
    {
        private object _asyncState;

        /// <summary>
        /// The state is stored as given, null included, and nothing changes it afterwards.
        /// </summary>
        public AsynResult(object state)
        {
            this._asyncState = state;
        }

        public Object AsyncState
        {
            get { return this._asyncState; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool IsCompleted
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }
}
