/*
 * Holds the state of the device password dialog: four SecureString slots filled from the view,
 * plus error flags and a message bound to the UI. A password becomes a 16-byte block by hashing
 * its bytes with SHA-256, keeping the first 16 bytes and reversing them. Both login and saving the
 * configuration password write that block to the USER_PASSWORD register. Login then checks whether
 * the device is still locked and, if it is not, closes the dialog and refreshes the device on the
 * UI dispatcher. Dispose releases every stored SecureString.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Security;

using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;

namespace Peldenor.Configuration.SmartSensor
{
    public class DevicePasswordWindowViewModel : ViewModel
    {
        /// <summary>
        /// Callback supplied by the owner that closes the window; Login, ResetLogin and Close end
        /// the dialog through it.
        /// </summary>
        private Action CloseIt;
        DeviceViewModel _dvm;
        string _title;

        public string Title {
            get { return this._title; }
            set { SetProperty(ref this._title, value); }
        }

        /// <summary>
        /// The four password slots are set only by SetPassword or the second constructor, and
        /// Dispose disposes them together.
        /// </summary>
        SecureString ConfigSecureStringOld { get; set; }

        SecureString ConfigSecureString { get; set; }
        
        SecureString ConfigConfirmSecureString { get; set; }

        SecureString LoginSecureString { get; set; }

        bool _isLogin;
        public bool IsLogin { 
            get { return this._isLogin; }
            set { SetProperty(ref this._isLogin, value); }
        }
        string _errorMessage;

        public string ErrorMessage {
            get { return this._errorMessage; }
            set { SetProperty(ref this._errorMessage, value); }
        }

        bool _isUpdateConfigPwdOld;

        public bool IsUpdateConfigPwdOld {
            get { return _isUpdateConfigPwdOld; }
            set { SetProperty(ref this._isUpdateConfigPwdOld, value); }
        }

        bool _showConfigPwdError;

        public bool ShowConfigPwdError {
            get { return _showConfigPwdError; }
            set { SetProperty(ref this._showConfigPwdError, value); }
        }

        bool _showLoginError;

        public bool ShowLoginError {
            get { return _showLoginError; }
            set { SetProperty(ref this._showLoginError, value); }
        }
        bool _validConfigPwdToSave;

        public bool ValidConfigPwdToSave {
            get { return _validConfigPwdToSave; }
            set { SetProperty(ref this._validConfigPwdToSave, value); }
        }

        /// <summary>
        /// Sets IsLogin and the window title from isLogin and starts with no error shown.
        /// </summary>
        public DevicePasswordWindowViewModel(DeviceViewModel vm, Action closeCallback, bool isLogin = false)
        {
            _dvm = vm;
            CloseIt = closeCallback;
            IsLogin = isLogin;
            if (isLogin) {
                Title = "Device Login";
            } else {
                Title = "Device Security Settings";
            }
            ClearError();
        }

        /// <summary>
        /// The form SmartSensorDeviceViewModel calls: a password already typed (or null) and whether the old
        /// password is asked for when changing it.
        /// </summary>
        public DevicePasswordWindowViewModel(DeviceViewModel vm, Action closeCallback, SecureString loginPassword, bool isLogin, bool isUpdateConfigPwdOld)
            : this(vm, closeCallback, isLogin)
        {
            // The caller's SecureString is stored as the same reference, so Dispose here also
            // disposes the caller's instance.
            LoginSecureString = loginPassword;
            IsUpdateConfigPwdOld = isUpdateConfigPwdOld;
        }

        public void SetPassword(SecureString password, string tag)
        {
            // Any keystroke hides the previous error before the new value is stored.
            ClearError();
            // Tag "0" is the login password, "1" the old configuration password, "2" the new one
            // and "3" its confirmation; any other tag is ignored. Only "2" and "3" re-run the
            // match check, so editing either side refreshes ValidConfigPwdToSave.
            switch (tag) {
            case "0":
                LoginSecureString = password;
                break;
            case "1":
                ConfigSecureStringOld = password;
                break;
            case "2":
                ConfigSecureString = password;
                CheckConfigPasswordMatch();
                break;
            case "3":
                ConfigConfirmSecureString = password;
                CheckConfigPasswordMatch();
                break;
            default:
                break;
            }
        }

        public async Task Login()
        {
            ClearError();
            using (var SecurePassword = new SecureStringWrapper(LoginSecureString)) {
                var pw = GetHashPassword(SecurePassword);
                // The login attempt is just this register write; the device's answer is observed
                // afterwards through CheckDeviceLocked.
                _dvm.Proxy.Write(SS_Modbus_Register.USER_PASSWORD, pw);
            }

            var ssdvm = _dvm as SmartSensorDeviceViewModel;
            // A device that is still locked after the write is reported as an invalid password,
            // and the dialog stays open with the login error shown.
            if (ssdvm.CheckDeviceLocked()) {
                ErrorMessage = "Invalid password";
                ShowLoginError = true;
                return;
            }

            ushort configType = 0;
            // IFType is only updated when the read returns 0; any other result keeps the previous
            // type.
            if (_dvm.Proxy.Read(SS_Interface_Registers.DEVICE_TYPE, out configType) == 0) {
                ssdvm.IFType = configType;
            }

            // The dialog closes before the refresh starts, and IsLoadOnLogin is raised on the
            // dispatcher before RefreshDevice runs.
            CloseIt();
            await Application.Current?.Dispatcher.Invoke(async () => {
                _dvm.IsLoadOnLogin = true;
                if (_dvm.RefreshDevice()) {
                    // Extra data is loaded only after a successful refresh and a one-second pause.
                    await Task.Delay(1000);
                    _dvm.LoadDeviceExtraData();
                }
            });
        }
        public void ResetLogin()
        {
            // Nothing is reset unless the user answers Yes.
            var result = MessageBox.Show("Device password and logged data will be cleared.  The connectivity will be unlocked. \r\nDo you wish to continue?",
                                        "Stop", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result != MessageBoxResult.Yes) {
                return;
            }
            _dvm.IsLoadOnLogin = true;
            (_dvm as SmartSensorDeviceViewModel).ResetAndRefresh(SmartSensor_Triggers.FACTORY_RESET);
            CloseIt();
        }

        public void SaveConfigurationPassword()
        {
            WriteConfigPassword();
        }
        public void Close()
        {
            CloseIt();
        }

        public override void Dispose()
        {
            LoginSecureString?.Dispose();
            ConfigSecureStringOld?.Dispose();
            ConfigSecureString?.Dispose();
            ConfigConfirmSecureString?.Dispose();
        }
        
        /// <summary>
        /// Only the new configuration password is hashed and written; the old and confirmation
        /// slots are not sent. A Write result of 0 or more counts as success, and the message is
        /// set either way, with ShowConfigPwdError telling failure from success.
        /// </summary>
        private void WriteConfigPassword() {
            using (var SecurePassword = new SecureStringWrapper(ConfigSecureString)) {
                var pw = GetHashPassword(SecurePassword);
                if (_dvm.Proxy.Write(SS_Modbus_Register.USER_PASSWORD, pw) >= 0) {
                    ErrorMessage = "Successfully save password.";
                    ShowConfigPwdError = false;
                } else {
                    ErrorMessage = "Failed to save password.";
                    ShowConfigPwdError = true;
                }
            }
        }

        /// <summary>
        /// Builds the 16-byte register value. When hashed, SHA-256 of the raw bytes gives 32 bytes,
        /// the first 16 are copied and the array is reversed, so hash byte 0 ends up at index 15.
        /// When not hashed, the raw bytes, at most 16 of them, go to the start of the zero-filled
        /// buffer before the reversal, so a 3-byte value lands in indexes 13 to 15.
        /// </summary>
        byte[] GetHashPassword(SecureStringWrapper configPwd, bool hashed=true)
        {
            var pw = Enumerable.Repeat<byte>(0, 16).ToArray();
            var rawPw = configPwd.ToByteArray();
            if (hashed) {
                Array.Copy(WordGenerator.HashWord(rawPw, 0, rawPw.Length), pw, pw.Length);
            } else {
                Array.Copy(rawPw, pw, rawPw.Length);
            }
            Array.Reverse(pw);
            return pw;
        }

        /// <summary>
        /// Same encoding as the SecureStringWrapper overload, applied to a plain byte array.
        /// </summary>
        byte[] GetHashPassword(byte[] password, bool hashed = true)
        {
            var pw = Enumerable.Repeat<byte>(0, 16).ToArray();
            if (hashed) {
                Array.Copy(WordGenerator.HashWord(password, 0, password.Length), pw, pw.Length);
            } else {
                Array.Copy(password, pw, password.Length);
            }
            Array.Reverse(pw);
            return pw;
        }

        void CheckConfigPasswordMatch() {
            // Either slot still empty counts as a mismatch, so typing the new password first shows
            // the mismatch message until the confirmation matches it.
            if (ConfigConfirmSecureString == null ||
                ConfigSecureString == null) {
                ConfigPwdMismatched();
                return;
            }
            using (var confirmPw = new SecureStringWrapper(ConfigConfirmSecureString)) {
                var confirmPwByte = confirmPw.ToByteArray();
                using (var configPw = new SecureStringWrapper(ConfigSecureString)) {
                    var configPwByte = configPw.ToByteArray();
                    // The two passwords are compared byte for byte; only an exact match clears the
                    // error and enables saving.
                    if (confirmPwByte.SequenceEqual(configPwByte) == false) {
                        ConfigPwdMismatched();
                    } else {
                        ClearError();
                        ValidConfigPwdToSave = true;
                    }
                }
            }
        }

        void ConfigPwdMismatched() {
            ErrorMessage = "Password is mismatched!";
            ShowConfigPwdError = true;
            ValidConfigPwdToSave = false;
        }

        /// <summary>
        /// Resets both error flags and the message but leaves ValidConfigPwdToSave as it is.
        /// </summary>
        internal void ClearError()
        {
            ShowLoginError = false;
            ShowConfigPwdError = false;
            ErrorMessage = string.Empty;
        }
    }
    internal class WordGenerator {
        /// <summary>
        /// Returns the 32-byte SHA-256 digest of the length bytes of data that start at offset.
        /// </summary>
        internal static byte[] HashWord(byte[] data, int offset, int length) {
            using (System.Security.Cryptography.HashAlgorithm hashAlgo = new System.Security.Cryptography.SHA256CryptoServiceProvider()) {
                byte[] hash = hashAlgo.ComputeHash(data, offset, length);
                return hash;
            }
        }
        protected static bool Verify(byte[] fromWord, byte[] toWord) {
            return false;
        }
    }
}
