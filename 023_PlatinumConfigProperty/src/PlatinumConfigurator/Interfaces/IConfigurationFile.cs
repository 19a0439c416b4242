/*
 * Contract for a configuration file that exposes a type string and a header.
 */
namespace Peldenor.Configuration.Platinum
{
    public interface IConfigurationFile
    {
        string ConfigurationType { get; set; }
        IFileHeader HEADER { get; set; }
    }
}
