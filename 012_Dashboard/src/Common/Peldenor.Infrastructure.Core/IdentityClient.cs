namespace Peldenor.Infrastructure.Core
{
    #region IdentityClient Class
    /// <summary>
    /// Holds the identity data used to license the OPC server toolkit.
    /// </summary>
    internal static class IdentityClient
    {
        /// <summary>
        /// Readonly fixes only the reference; callers can still overwrite these bytes.
        /// </summary>
        internal  static readonly byte[] IdentityData = { 0x00 /* identity data placeholder */ };
    }
    #endregion
}
