namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// The envelope of a backup file: {data: [documents]}; import reads it back as "data".
    /// </summary>
    public class DataWrapper<T>
    {
        public DataWrapper(T data)
        {
            this.data = data;
        }

        public T data { get; set; }
    }
}
