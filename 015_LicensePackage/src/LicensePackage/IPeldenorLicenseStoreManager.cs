/*
 * Contract the license manager uses to save and read encrypted licenses, read newly supplied
 * license text and report a missing license.
 */
namespace Peldenor.LicensePack
{
    public interface IPeldenorLicenseStoreManager
    {
        void SaveLicense(PeldenorLicense lic);
        string GetStoredLicenseText();
        bool LicenseExist();
        string GetInputLicenseText();
        string GetLicenseNotFoundErrorMessage();
    }
}
