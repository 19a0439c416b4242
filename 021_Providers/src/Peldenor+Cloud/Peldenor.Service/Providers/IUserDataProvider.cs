/*
 * Declares the account contract: registration, passwords, subscriptions, user state, organisation
 * users managed through an admin email, and the links between users, gateways, devices and IoT
 * hubs. The enums beside it fix numeric values for user state, notification channel, event log
 * action and connection state. Every interface member returns a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldenor.Service.Providers
{
    /// <summary>
    /// InActive is 0, so an unset UserState reads as InActive.
    /// </summary>
    public enum UserState
    {
        InActive = 0,
        Active = 1,
        Suspended = 2,
    }
    public enum NtfType
    {
        /// <summary>
        /// Disabled is 0, so an unset NtfType reads as Disabled.
        /// </summary>
        Disabled = 0,
        SMS = 1,
        Email = 2
    }

    public enum LogType
    {
        /// <summary>
        /// Reviewed is 0, so an unset LogType reads as Reviewed.
        /// </summary>
        Reviewed = 0,
        Actioned = 1,
        Cleared = 2
    }

    public enum State
    {
        /// <summary>
        /// Connected is 0, so an unset State reads as Connected rather than Offline.
        /// </summary>
        Connected = 0,
        Offline = 1,
        Running = 2,
        RequireAttention = 3,
    }

    public interface IUserDataProvider
    {
        Task<bool> RegisterUser(string firstName, string lastName, string email, string company,
            string password, string street, string city, string zipcode, string phone);
        Task<bool> ChangeOrgUserPassword(string email, string password);
        Task<bool> ChangeOrgAdminPassword(string email, string password);
        Task<bool> UpdateSubscription(string email, int minInterval, int allowedDevices);
        Task<bool> UpdateUserState(string email, UserState state);

        Task<Subscription> GetGatewaySubscription(string gatewayID);

        /// <summary>
        /// This returns a plain int rather than UserState, so comparing it with the enum needs a
        /// cast.
        /// </summary>
        Task<int> GetUserState(string email);
        Task<bool> CreateOrgUser(string adminEmail, string userEmail, string password, int role);
        Task<bool> DeleteOrgUser(string adminEmail, string userEmail);
        /// <summary>
        /// This and GetUserGateways return untyped object lists.
        /// </summary>
        Task<List<object>> GetOrgUsers(string adminEmail);

        Task<UserSettings> GetUserSettings(string email);
        Task<List<UserSettings>> GetGatewayUserSettings(string gatewayID);
        Task<bool> UpdateUserSettings(string email, bool alarm, bool evt, string other);

        /// <summary>
        /// The admin email comes before the user email. Both are strings, so swapping them still
        /// compiles.
        /// </summary>
        Task<bool> AssociateGateway(string adminemail, string useremail, string gatewayid);
        Task<bool> UnAssociateGateway(string adminemail, string useremail, string gatewayid);
        Task<bool> RegisterDevice(string deviceid, string gatewayid);
        /// <summary>
        /// This returns an int where most members return bool. iotHub defaults to null when
        /// omitted.
        /// </summary>
        Task<int> RegisterGateway(string email, string gatewayid, string countrycode, string securecode, string iotHub = null);
        Task<bool> UpdateGatewayIoTHub(string gatewayid, string iotHub);
        Task<bool> UnRegisterDevice(string deviceid, string gatewayid);
        Task<bool> UnRegisterGateway(string email, string gatewayid);
        /// <summary>
        /// VerifyUser also returns an int rather than a bool.
        /// </summary>
        Task<int> VerifyUser(string email, string password);
        Task<List<object>> GetUserGateways(string email);
        Task<string> GetDeviceGateway(string deviceID);
        Task<string> GetIoTHubByGateway(string gatewayID);
        Task<List<string>> GetGatewayDevices(string gatewayID);
        Task<List<DeviceGatewayPair>> GetUserDevices(string email);
        Task<bool> UpdateDeviceName(string deviceID, string gatewayID, string deviceName);
    }
}
