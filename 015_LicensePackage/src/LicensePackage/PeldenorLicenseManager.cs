/*
 * Registers, validates and reports on licenses, using an IPeldenorLicenseStoreManager for storage
 * and static helpers for encryption. Registration reads the input license, checks it with
 * IsInputLicenseValid, fills in unset dates and saves it, and it reports the outcome in a
 * LicenseResult instead of throwing. Validation loads the stored license through
 * IsStoredLicenseValid, checks software and version, then lowers the day counter kept in Random
 * with UpdateLicense and saves the license back, so each successful call rewrites the stored file.
 * Trial (Basic) licenses are limited by expiration date, by that counter and by a last-used date
 * that must not lie in the future; other editions are bound to the first Ethernet MAC address
 * unless the license holds the all-F wildcard. Licenses are stored as Base64 Triple DES ciphertext
 * of PeldenorLicense.ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.Cryptography;


namespace Peldenor.LicensePack
{
    public enum ENUM_MessageType
    {
        Success = 0,
        Error = 1
    }

    /// <summary>
    /// Outcome of RegisterLicense; Message holds either a success text or the message of the caught
    /// exception.
    /// </summary>
    public class LicenseResult
    {
        public ENUM_MessageType MessageType { get; set; }
        public string Message { get; set; }
    }

    public class PeldenorLicenseManager
    {
        IPeldenorLicenseStoreManager _storeManager;
        /// <summary>
        /// Optional hook that IsInputLicenseValid runs after the built-in checks; it rejects a
        /// license by throwing, and RegisterLicense then reports the exception's message as an
        /// error.
        /// </summary>
        Action<PeldenorLicense> _applicationInputLicenseValidator;

        public const string InvalidLicenseErrorMessage = "Invalid license. Please contact support@vendor.example to get your license.";
        public PeldenorLicenseManager(IPeldenorLicenseStoreManager storeManager, Action<PeldenorLicense> applicationInputLicenseValidator = null)
        {
            _storeManager = storeManager;
            _applicationInputLicenseValidator = applicationInputLicenseValidator;
        }

        /// <summary>
        /// Throws on any failure from IsStoredLicenseValid or on a software or version mismatch,
        /// both compared case-insensitively; on success it saves the updated day counter and
        /// last-used date.
        /// </summary>
        public void ValidateLicense(string software, string version)
        {
            PeldenorLicense license = IsStoredLicenseValid();
            if (license.Software.ToLower() != software.ToLower() || license.Version.ToLower() != version.ToLower())
            {
                throw new Exception("The license file is invalid for this product. Please contact support@vendor.example to request a valid license.");
            }

            UpdateLicense(license);
            SaveLicense(license);
        }

        /// <summary>
        /// Performs the same checks and update as ValidateLicense and also returns the updated
        /// license to the caller.
        /// </summary>
        public PeldenorLicense ValidateAndReturnLicenseInfo(string software, string version)
        {
            PeldenorLicense license = IsStoredLicenseValid();
            if (license.Software.ToLower() != software.ToLower() || license.Version.ToLower() != version.ToLower())
            {
                throw new Exception("The license file is invalid for this product. Please contact support@vendor.example to request a valid license.");
            }

            UpdateLicense(license);
            SaveLicense(license);

            return license;
        }

        /// <summary>
        /// Catches every exception, so callers always get a result; IsInputLicenseValid and
        /// ReadLicense each read and decrypt the input file on their own.
        /// </summary>
        public LicenseResult RegisterLicense()
        {
            LicenseResult result = new LicenseResult();
            try
            {
                IsInputLicenseValid();
                
                PeldenorLicense license = ReadLicense();
                // An input license without an expiration gets one Random days from now, or 30 days
                // when Random is 0; for example, Random 14 gives now plus 14 days.
                if (license.ExpirationDate == PeldenorLicense.EPOCTime)
                {
                    if (license.Random == 0)
                    {
                        license.Random = 30;
                    }
                    license.ExpirationDate = DateTime.Now.AddDays(license.Random);
                }

                // Starts the usage clock: Random becomes the whole days until expiry plus one; for
                // example, an expiry 10.5 days away gives (int)10.5 + 1 = 11.
                if (license.LastUsedDate == PeldenorLicense.EPOCTime)
                {
                    license.LastUsedDate = DateTime.Now;
                    license.Random = (int)(license.ExpirationDate - license.LastUsedDate).TotalDays + 1;
                }

                // When a trial is already stored, the new trial is not saved, and the message
                // reports on the stored one instead, so a second trial cannot replace the first.
                if (license.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic)
                {
                    //This is trial license
                    PeldenorLicense storedLicense = GetExistingLicense();

                    if (storedLicense != null && storedLicense.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic)
                    {
                        //User has registered trial license.
                        if (storedLicense.ExpirationDate < DateTime.Now)
                        {
                            result.MessageType = ENUM_MessageType.Error;
                            result.Message = string.Format("Your trial license expired. If you like this product, please contact support@vendor.example to obtain a full license.");
                        }
                        else {
                            result.MessageType = ENUM_MessageType.Success;
                            result.Message = string.Format("Your trial license will be expired on {0}. If you like this product, please contact support@vendor.example to obtain a full license.", storedLicense.ExpirationDate);
                        }
                    }
                    else
                    {
                        //New trial license
                        result.MessageType = ENUM_MessageType.Success;
                        result.Message = string.Format("Thank you for trying out {1}. Your trial license is set to expire on {0}\r\n\r\nFor technical support, please contact support@vendor.example", license.ExpirationDate, license.Software);
                        SaveLicense(license);
                    }
                }
                else
                {
                    // Both branches save the license; only the message differs for the wildcard
                    // MAC.
                    if (license.MacAddress.ToUpper() == "FFFFFFFFFFFF")
                    {
                        result.MessageType = ENUM_MessageType.Success;
                        result.Message = string.Format("Thank you for choosing {0} perpetual license. Please let us know if you have any questions.", license.Software);
                    }
                    else
                    {
                        result.MessageType = ENUM_MessageType.Success;
                        result.Message = string.Format("Thank you for choosing {0}. Please let us know if you have any questions.", license.Software);
                    }

                    SaveLicense(license);
                }
            }
            catch (Exception exception)
            {
                result.MessageType = ENUM_MessageType.Error;
                result.Message = exception.Message;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string when no readable license is stored; unlike validation, it checks
        /// neither the MAC nor the day counter.
        /// </summary>
        public string GetLicenseStateMessage()
        {
            string message = "";
            PeldenorLicense storedLicense = GetExistingLicense();
            if (storedLicense != null)
            { 
                //User has registered license.
                if (storedLicense.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic)
                {
                    if (storedLicense.ExpirationDate < DateTime.Now)
                    {
                        message = string.Format("Your registered trial license expired on {0}.", storedLicense.ExpirationDate);
                    }
                    else if (storedLicense.ExpirationDate > DateTime.Now)
                    {
                        message = string.Format("This application has been registered. The trial license will expire on {0}.", storedLicense.ExpirationDate);
                    }
                    else {
                        // Reached only when neither comparison holds, that is, when the expiration
                        // equals the current time.
                        message = string.Format("This application has been registered. The trial license has been expired on {0}.", storedLicense.ExpirationDate);
                    }
                }
                else {
                    message = string.Format("This application has been registered with perpetual license.", storedLicense.ExpirationDate);
                }
            }

            return message;
        }

        #region Static method

        /// <summary>
        /// Subtracts the whole days since the last use, truncated; for example, a last use 2.9 days
        /// ago lowers Random by 2, and LastUsedDate then moves to now, so the next count starts
        /// from this call.
        /// </summary>
        private void UpdateLicense(PeldenorLicense lic)
        {
            ///update random
            lic.Random -= (int)(DateTime.Now - lic.LastUsedDate).TotalDays;
            lic.LastUsedDate = DateTime.Now;
        }

        /// <summary>
        /// Throws, with a message meant for the user, on a missing file, an undecryptable file, an
        /// expired or used-up trial, a clock set earlier than the last use, or a non-trial license
        /// whose MAC does not match.
        /// </summary>
        private PeldenorLicense  IsStoredLicenseValid()
        {
            if (!_storeManager.LicenseExist()) {
                throw new Exception(_storeManager.GetLicenseNotFoundErrorMessage());
            }

            PeldenorLicense license = DecryptLicense(_storeManager.GetStoredLicenseText());
            if (license == null)
            {
                throw new Exception("Invalid or corrupted license file. Please contact support@vendor.example to renew your license.");
            }

            if (license.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic)
            {
                // Random below zero means more days have been counted than the trial allowed, even
                // while the expiration date is still in the future.
                if (DateTime.Now > license.ExpirationDate || license.Random < 0)
                {
                    throw new Exception("Trial license expired. Please contact support@vendor.example to renew your license.");
                }
                else if (license.LastUsedDate > DateTime.Now)
                {
                    throw new Exception("System time is set back. Application will not be funtional with backward time. Please contact support@vendor.example for support.");
                }
                else {
                    return license;
                }
            }
            else
            {
                // A MAC of twelve F characters is accepted on any machine without reading the
                // network adapters.
                if (license.MacAddress.ToUpper() == "FFFFFFFFFFFF")
                {
                    return license;
                }

                // Only the first Ethernet adapter's address is compared, case-insensitively; when
                // no address could be read, the license is rejected.
                string macAddress = GetMacAddress();
                if (macAddress != null && macAddress.ToUpper() == license.MacAddress.ToUpper())
                {
                    return license;
                }
                else
                {
                    throw new Exception("Invalid license. Please make sure that you are using assigned license for this computer. For technical support, please contact support@vendor.example.");
                }
            }
        }

        public void SaveLicense(PeldenorLicense lic)
        {
            _storeManager.SaveLicense(lic);
        }

        /// <summary>
        /// Returns null if nothing is stored or the text cannot be decrypted or parsed, because
        /// DecryptLicense returns null instead of throwing.
        /// </summary>
        PeldenorLicense GetExistingLicense()
        {
            return DecryptLicense(_storeManager.GetStoredLicenseText());
        }


        /// <summary>
        /// Returns true or throws with InvalidLicenseErrorMessage; exceptions thrown by the
        /// application validator pass through unchanged.
        /// </summary>
        public bool IsInputLicenseValid()
        {
            PeldenorLicense license = null;
            try
            {
                license = DecryptLicense(_storeManager.GetInputLicenseText());
            }
            catch 
            {
                throw new Exception(InvalidLicenseErrorMessage);
            }

            if (license == null)
            {
                throw new Exception(InvalidLicenseErrorMessage);
            }

            if (license.LicType == PeldenorLicense.ENUM_LicenseEdition.Basic)
            {
                // A trial without an expiration passes here, since RegisterLicense assigns it one
                // later.
                if (license.ExpirationDate != PeldenorLicense.EPOCTime)
                {
                    if (DateTime.Now > license.ExpirationDate)
                    {
                        throw new Exception(InvalidLicenseErrorMessage);
                    }
                }
            }
            else
            {
                string macAddress = GetMacAddress();
                // The wildcard is accepted whatever the adapters are; otherwise a missing or
                // different MAC rejects the license.
                if (license.MacAddress.ToUpper() != "FFFFFFFFFFFF" && (macAddress == null || macAddress.ToUpper() != license.MacAddress.ToUpper()))
                {
                    throw new Exception(InvalidLicenseErrorMessage);
                }
            }

            if (_applicationInputLicenseValidator != null)
            {
                _applicationInputLicenseValidator(license);
            }

            return true;
        }

        /// <summary>
        /// The catch handles failures from reading the store; text that is read but cannot be
        /// decrypted or parsed comes back as null, because DecryptLicense does not throw.
        /// </summary>
        public PeldenorLicense  ReadLicense()
        {
            try
            {
                return DecryptLicense(_storeManager.GetInputLicenseText());
            }
            catch
            {
                throw new Exception(InvalidLicenseErrorMessage);
            }
        }


        /// <summary>
        /// Takes the first interface whose type name is "Ethernet" and returns its address as hex
        /// digits without separators; when there is none, ToString on the null result throws and
        /// null is returned.
        /// </summary>
        static string GetMacAddress()
        {
            try
            {
                return (NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType.ToString() == "Ethernet")
                                                                .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault()).ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the addresses of every interface, whatever its type, or returns null if the
        /// enumeration throws.
        /// </summary>
        public static List<string> GetAllMacAddress()
        {
            try
            {
                return (NetworkInterface.GetAllNetworkInterfaces()
                                        .Select(nic => nic.GetPhysicalAddress().ToString()).ToList());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Encrypt a license object to a string
        /// </summary>
        /// <param name="lic"></param>
        /// <returns></returns>
        public static string EncryptLicense(PeldenorLicense lic)
        {
            try
            {
                // Uses the same fixed passphrase as DecryptLicense; any failure, such as a null
                // license, returns null.
                return PeldenorLicenseManager.EncryptString(lic.ToString(), "LICENSE_PASSPHRASE_PLACEHOLDER");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decrypt a string to license
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static PeldenorLicense DecryptLicense(string s)
        {
            try
            {
                // A null or empty input gives an empty string from DecryptString, which FromString
                // cannot parse, so the result is null.
                return PeldenorLicense.FromString(PeldenorLicenseManager.DecryptString(s, "LICENSE_PASSPHRASE_PLACEHOLDER"));
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Encrypt a string
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="Passphrase"></param>
        /// <returns></returns>
        public static string EncryptString(string Message, string Passphrase)
        {
            // An empty message or passphrase returns an empty string without encrypting anything.
            if (string.IsNullOrEmpty(Message) || string.IsNullOrEmpty(Passphrase))
            {
                return string.Empty;
            }
            byte[] Results;
            System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

            SHA256CryptoServiceProvider HashProvider = new SHA256CryptoServiceProvider();
            byte[] TDESKey = new byte[16];
            // The first 16 bytes of the passphrase's SHA-256 hash form a two-key Triple DES key,
            // and DecryptString derives the same key the same way.
            Array.Copy(HashProvider.ComputeHash(UTF8.GetBytes(Passphrase)), TDESKey, 16);

            // Step 3. Setup the encoder
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            // ECB needs no IV, so the ciphertext depends only on the key and the message, and
            // DecryptString can reverse it using the same key, mode and padding.
            TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
            TDESAlgorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] DataToEncrypt = UTF8.GetBytes(Message);

            // Step 5. Attempt to encrypt the string
            try
            {
                ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
                Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }

            // Step 6. Return the encrypted string as a base64 encoded string
            return Convert.ToBase64String(Results);
        }

        /// <summary>
        /// Decrypt a string
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="Passphrase"></param>
        /// <returns></returns>
        public static string DecryptString(string Message, string Passphrase)
        {
            // The input is expected as Base64 from EncryptString; invalid Base64 or a wrong key
            // makes this method throw, and DecryptLicense turns that into null.
            if (string.IsNullOrEmpty(Message) || string.IsNullOrEmpty(Passphrase))
            {
                return string.Empty;
            }
            byte[] Results;
            System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

            SHA256CryptoServiceProvider HashProvider = new SHA256CryptoServiceProvider();
            byte[] TDESKey = new byte[16];
            Array.Copy(HashProvider.ComputeHash(UTF8.GetBytes(Passphrase)), TDESKey, 16);

            // Step 3. Setup the decoder
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] DataToDecrypt = Convert.FromBase64String(Message);

            // Step 5. Attempt to decrypt the string
            try
            {
                ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
                // A wrong key or altered ciphertext usually fails the PKCS7 padding check here and
                // throws a CryptographicException.
                Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }

            // Step 6. Return the decrypted string in UTF8 format
            return UTF8.GetString(Results);
        }

        #endregion
    }
}
