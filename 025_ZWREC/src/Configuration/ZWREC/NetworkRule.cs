using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;

namespace Peldenor.Configuration.ZWREC
{
    /// <summary>
    /// Accepts a dotted IPv4 address (a.b.c.d, each part 0-255): the ZW-REC IP, mask and gateway fields.
    /// </summary>
    public class NetworkRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            IPAddress address;
            if (!string.IsNullOrEmpty(text) && text.Split('.').Length == 4 && IPAddress.TryParse(text, out address)
                && address.AddressFamily == AddressFamily.InterNetwork)
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, "Enter an IPv4 address such as 192.168.1.200.");
        }
    }
}
