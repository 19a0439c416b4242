using System;

namespace Peldenor.UISupport
{
    /// <summary>
    /// The message event arguments. 
    /// Can put main body of message here. 
    /// This object is passed to the handler
    /// </summary>
    public class MessageEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set only by the constructor, so the message cannot be replaced while handlers run.
        /// </summary>
        public T Message { get; private set; }

        public MessageEventArgs(T message)
        {
            Message = message;
        }
    }
}
