/*
 * View model for one exported property: its name, a display label, the raw data and a numeric
 * value, each with a setter that raises change notifications through SetProperty.
 */
using System;

namespace Peldenor.UISupport
{
    public class ImportExportItemFields : ViewModel
    {
        private string _propertyName;
        public string PropertyName
        {
            get { return _propertyName; }
            // Setting the name also resets DisplayName to it, so a custom label must be assigned
            // after PropertyName.
            set
            {
                SetProperty(ref _propertyName, value);
                DisplayName = value;
            }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                SetProperty(ref _displayName, value);
            }
        }

        public Type DataType { get; set; }

        private object _data;
        public object Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        private float _value;
        public float Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public override int GetHashCode()
        {
            return PropertyName.GetHashCode() ^ Data.GetHashCode();
        }

        /// <summary>
        /// Single.Equals treats NaN as equal to NaN, so a NaN Value selects the shorter layout
        /// without a numeric column. Otherwise Value prints with two decimals, e.g. 2.5 as "2.50".
        /// Both branches call Data.ToString(), so Data must not be null.
        /// </summary>
        public override string ToString()
        {
            if (!Value.Equals(Single.NaN))
            {
                return "Index" + "\t\t" + "Property Name" + "\t\t" + "Data" + "\t\t" + "Value" + "\r\n" + PropertyName + "\t\t" + Data.ToString() + "\t\t" + Value.ToString("f2");
            }
            else
            {
                return "Index" + "\t\t" + "Property Name" + "\t\t" + "Value" + "\r\n" + PropertyName + "\t\t" + Data.ToString();
            }
        }
    }
}
