/*
 * Holds one user parameter for the property grid: a renamable display name and a float value, both
 * raising change notification. The register numbers and object index are stored alongside them.
 */
using Peldenor.UISupport;
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;


namespace Peldenor.SmartSensor
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UserParameter : ViewModel
    {
        [Browsable(false)]
        public string Name { get; set; }

        [PropertyOrder(1)]
        [DisplayName("Display Name")]
        [Description("Rename the parameter.")]
        public string DisplayName        
        {
            get
            {
                return _displayName;
            }
            set
            {
                SetProperty(ref _displayName, value);
            }
        }
        string _displayName;

        [PropertyOrder(2)]
        [Description("Set value for the parameter.")]
        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }
        float _value;

        public ushort ValueRegister { get; set; }
        public ushort NameRegister { get; set; }
        public int ObjectIndex { get; set; }
        /// <summary>
        /// Despite the name, finds the prefix anywhere in the display name, ignoring case; a null
        /// display name never matches.
        /// </summary>
        public bool FoundDisplayNamePrefixMatched(string prefix)
        {
            return DisplayName != null && DisplayName.ToLower().Contains(prefix.ToLower());
        }

        /// <summary>
        /// Hashes from Name and the current Value, so the hash changes whenever Value is set.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name.GetHashCode() ^ Value.GetHashCode());
        }

        /// <summary>
        /// Falls back to Name when no display name is set, for example "P1: 1.5".
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(DisplayName))
                return string.Format("{0}: {1}", Name, Value);
            return DisplayName + ": " + Value;
        }
    }
}
