namespace Peldenor.iServer2
{
    /// <summary>
    /// Reply form of a register read: a single value, or a block of bytes (names, 16 bytes).
    /// </summary>
    public enum CommandResponseType
    {
        SingleValue,
        MultipleBytes
    }
}
