/*
 * Keeps the encrypted license in a file named license.lic under the machine-wide common
 * application data folder, inside a subfolder named after the entry assembly's company and product
 * attributes. It also reads a separately supplied input license file for registration. SaveLicense
 * encrypts through PeldenorLicenseManager.EncryptLicense before writing, while
 * GetStoredLicenseText and GetInputLicenseText return the raw encrypted text for the manager to
 * decrypt. A non-empty output path given to the constructor changes where SaveLicense writes;
 * reads and existence checks always use the application data location.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Peldenor.LicensePack
{
    public class PeldenorDesktopLicenseStoreManager : IPeldenorLicenseStoreManager
    {
        /// <summary>
        /// Path of the license file to register, set by the constructor or SetInputLicenseFilePath;
        /// GetInputLicenseText opens it as given.
        /// </summary>
        string _inputFilePath = "";
        /// <summary>
        /// Used only by SaveLicense; when empty it writes to the default application data file,
        /// while GetStoredLicenseText and LicenseExist look only at that default location.
        /// </summary>
        string _outputFilePath = "";
        public PeldenorDesktopLicenseStoreManager(string inputFilePath = "", string outputFilePath = "")
        {
            _inputFilePath = inputFilePath;
            _outputFilePath = outputFilePath;
        }

        public void SetInputLicenseFilePath(string filePath)
        {
            _inputFilePath = filePath;
        }

        public void SaveLicense(PeldenorLicense lic)
        {
            string outputFilePath = "";
            if (_outputFilePath == "")
            {
                outputFilePath = Path.Combine(GetApplicationDataPath(), "license.lic");
            }
            else {
                outputFilePath = _outputFilePath;
            }
            // Creates or overwrites the target file; the default folder is created by
            // GetApplicationDataPath, but a custom path's folder must already exist or
            // StreamWriter throws.
            using (StreamWriter sw = new StreamWriter(outputFilePath))
            {
                string str = PeldenorLicenseManager.EncryptLicense(lic);
                sw.Write(str);
            }
        }

        string GetApplicationDataPath()
        {
            string Company = String.Empty;
            string Product = String.Empty;

            // A null entry assembly or a missing attribute (indexing an empty array) throws here;
            // the exception is swallowed so the fallback names below apply.
            try
            {
                Company = (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0] as AssemblyCompanyAttribute).Company;
                Product = (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0] as AssemblyProductAttribute).Product;
            }
            catch
            {
                //Do nothing
            }

            Company = (string.IsNullOrEmpty(Company) ? "Peldenor Engineering" : Company);
            Product = (string.IsNullOrEmpty(Product) ? "Peldenor Software" : Product);


            // Builds CommonApplicationData\Company\Product and creates it if absent on every call,
            // so even LicenseExist and GetStoredLicenseText can create the folder.
            string storeApplicationDataPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Company, Product);
            if (!Directory.Exists(storeApplicationDataPath))
            {
                Directory.CreateDirectory(storeApplicationDataPath);
            }

            return storeApplicationDataPath;
        }

        public string GetStoredLicenseText()
        {
            string filePath = Path.Combine(GetApplicationDataPath(), "license.lic");
            if (!File.Exists(filePath))
            {
                // Null means nothing is stored; DecryptLicense turns it into an empty string that
                // FromString cannot parse, so the manager sees a null license.
                return null;
            }
            else
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public bool LicenseExist()
        {
            string filePath = Path.Combine(GetApplicationDataPath(), "license.lic");
            // Path.Combine with a single argument returns that path unchanged.
            return File.Exists(Path.Combine(filePath));
        }

        public string GetInputLicenseText()
        {
            // Throws if the path is empty or the file is missing; IsInputLicenseValid and
            // ReadLicense turn that into their invalid-license message.
            using (StreamReader sr = new StreamReader(_inputFilePath))
            {
                return sr.ReadToEnd();
            }
        }


        public string GetLicenseNotFoundErrorMessage()
        {
            return "Missing license file. Please register your license before using this product. If you don't have one, you may request a trial license from support@vendor.example";
        }
    }
}
