using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Peldenor.Sensor
{
    /// <summary>
    /// generic NET class for binary read/write
    /// </summary>
    [ServiceContract]
    public interface IReadWrite
    {
        /// <summary>
        /// S types the address and T the value; length and offset default to 0.
        /// </summary>
        [OperationContract]
        int Read<S, T>(S addr, out T value, int length = 0, int offset = 0);
        [OperationContract]
        int Write<S, T>(S addr, T value, int offset = 0);
    }
}
