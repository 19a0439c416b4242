namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// Endpoints of the cloud services the gateway calls.
    /// </summary>
    public class SecureZone
    {
        private static SecureZone _instance;

        public static SecureZone Instance
        {
            get { return _instance ?? (_instance = new SecureZone()); }
        }

        /// <summary>
        /// The cloud e-mail endpoint, a setting (globalparameters.json "EmailURL").
        /// </summary>
        public string EmailURL
        {
            get { return GlobalParameters.Instance.EmailURL; }
        }
    }
}
