/*
 * Looks up localized text in a ResourceManager tied to the executing assembly, using a static
 * culture that starts as the current thread's culture and can be replaced at any time. It is also
 * a WPF value converter: a binding passes a resource key as the converter parameter and gets the
 * localized text back. Missing or empty resource entries come back as empty strings rather than
 * null. A second lookup splits the resource text by a pattern and puts each piece on its own line.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Data;
using System.Reflection;
namespace Peldenor.Resources
{
    public class LocalizationStrings : IValueConverter
    {

        /// <summary>Gets or sets current user interface culture.</summary>
        public static CultureInfo UICulture
        {
            get { return uiCulture; }
            set { uiCulture = value; }
        }

        /// <summary>Gets <see cref="Peldenor.Resources.PeldenorString"/> implementation.</summary>
        public static PeldenorString StringResource { get { return stringResource; } }

        /// <summary>GetStrings resource item.</summary>
        public static string GetStrings(string resource)
        {
            // The lookup uses the static UICulture, not a per-call culture, so setting UICulture
            // changes the result of every later lookup.
            string res = resourceManager.GetString(resource, UICulture);
            if (!string.IsNullOrEmpty(res))
                return res;

            return string.Empty;
        }

        /// <summary>GetStrings resource item.</summary>
        /// <remarks>This version of the method returns text without required pattern.</remarks>
        public static string GetStrings(string value, string pattern)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string str = resourceManager.GetString(value, UICulture);
            if (string.IsNullOrEmpty(str))
                return string.Empty;


            // Example: with pattern "||", the text "A|| B||||C" splits into "A", " B" and "C". The
            // empty piece between the two separators is dropped, so the result is three trimmed
            // lines joined by newlines.
            string[] lines = str.Split(new string[] { pattern }, StringSplitOptions.RemoveEmptyEntries);

            var sb = new StringBuilder();

            foreach (var line in lines)
            {

                // A newline goes in only once the builder already holds text. A leading piece that
                // trims to nothing therefore adds no blank first line.
                if (!string.IsNullOrEmpty(sb.ToString()))
                    sb.Append(Environment.NewLine);

                sb.Append(line.Trim());
            }
            return sb.ToString();
        }

        /// <summary>Convert method.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // When there is no parameter, the bound value passes through unchanged. Otherwise the
            // bound value is ignored and the parameter, cast to string, is the resource key. A
            // non-string parameter throws InvalidCastException.
            if (parameter == null)
                return value;

            return GetStrings((string)parameter);
        }

        /// <summary>ConvertBack method.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>Gets <see cref="Peldenor.Resources.PeldenorString"/> instance.</summary>
        static readonly PeldenorString stringResource = new PeldenorString();

        /// <summary>Current user interface culture.</summary>
        static CultureInfo uiCulture = Thread.CurrentThread.CurrentCulture;

        /// <summary>Implementation of resource lookup.</summary>
        static readonly ResourceManager resourceManager = new ResourceManager(@"Peldenor.Resources.PeldenorString", Assembly.GetExecutingAssembly());
    }
}
