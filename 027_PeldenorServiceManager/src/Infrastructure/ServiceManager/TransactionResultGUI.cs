/*
 * Two families of generic holders where each level inherits the one before and adds one value. A
 * result with up to three data items, or up to three system values, can therefore travel as one
 * object. Each constructor passes the earlier values to its base before setting its own.
 */
namespace Peldenor.Infrastructure.ServiceManager
{
    /// <summary>
    /// The result of a PeldenorService route: Result, then the returned data.
    /// </summary>
    public class TransactionResultGUI<T1>
    {
        public TransactionResultGUI(T1 result)
        {
            Result = result;
        }

        public T1 Result { get; set; }
    }

    public class TransactionResultGUI<T1, T2> : TransactionResultGUI<T1>
    {
        /// <summary>
        /// Result is set by the base before Data is assigned, so a deeper instance can also be
        /// handled as any of its base types.
        /// </summary>
        public TransactionResultGUI(T1 result, T2 data) : base(result)
        {
            Data = data;
        }

        public T2 Data { get; set; }
    }

    public class TransactionResultGUI<T1, T2, T3> : TransactionResultGUI<T1, T2>
    {
        public TransactionResultGUI(T1 result, T2 data, T3 data2) : base(result, data)
        {
            Data2 = data2;
        }

        public T3 Data2 { get; set; }
    }

    public class TransactionResultGUI<T1, T2, T3, T4> : TransactionResultGUI<T1, T2, T3>
    {
        public TransactionResultGUI(T1 result, T2 data, T3 data2, T4 data3) : base(result, data, data2)
        {
            Data3 = data3;
        }

        /// <summary>
        /// Data3 holds T4, so each data name's number is one below its type parameter's.
        /// </summary>
        public T4 Data3 { get; set; }
    }

    /// <summary>
    /// System information values (SystemInfo/0: cpu and memory, 1: up time, 2: service, device and failed device counts).
    /// </summary>
    public class SystemInfoGUI<T1>
    {
        public SystemInfoGUI(T1 value1)
        {
            Value1 = value1;
        }

        public T1 Value1 { get; set; }
    }

    /// <summary>
    /// Same chaining as above, except that Value1 to Value3 match T1 to T3.
    /// </summary>
    public class SystemInfoGUI<T1, T2> : SystemInfoGUI<T1>
    {
        public SystemInfoGUI(T1 value1, T2 value2) : base(value1)
        {
            Value2 = value2;
        }

        public T2 Value2 { get; set; }
    }

    public class SystemInfoGUI<T1, T2, T3> : SystemInfoGUI<T1, T2>
    {
        public SystemInfoGUI(T1 value1, T2 value2, T3 value3) : base(value1, value2)
        {
            Value3 = value3;
        }

        public T3 Value3 { get; set; }
    }
}
