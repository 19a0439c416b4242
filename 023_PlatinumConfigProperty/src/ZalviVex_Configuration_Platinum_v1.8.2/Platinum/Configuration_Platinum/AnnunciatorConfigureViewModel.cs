/*
 * Drives a view for choosing one of six annunciators and setting its mode. On construction it
 * reads the configuration-set register to decide which annunciators are enabled, builds the six
 * entries with their register bases, and selects the first. It then loads the first entry's mode
 * list and current mode. Choosing another annunciator rebuilds the mode list and reads that
 * annunciator's mode register into the selected index. Choosing a mode index writes the parsed
 * mode to the selected annunciator's register.
 */
using Peldenor.UISupport;
using System;
using System.Linq;
using Peldenor.Logger;

namespace Peldenor.Configuration.Platinum
{
    public class AnnunciatorConfigureViewModel : ConfigurableViewModel
    {
        #region properties

        private SortableObservableCollection<AnnunciatorObject> _annunciators;

        public SortableObservableCollection<AnnunciatorObject> Annunciators
        {
            get { return _annunciators; }
            set { SetProperty(ref _annunciators, value); }
        }

        private AnnunciatorObject _selectedAnnunciator;

        public AnnunciatorObject SelectedAnnunciator
        {
            get { return _selectedAnnunciator; }
            // UpdateAnnunciatorModes runs with the incoming annunciator before the field changes.
            // It sets the mode index field directly, so switching annunciators writes no mode to
            // the device.
            set
            {
                UpdateAnnunciatorModes(value, true);
                SetProperty(ref _selectedAnnunciator, value);
            }
        }


        private ObservableObjectCollection<ObjectCodeName> _annunciatorModes;

        public ObservableObjectCollection<ObjectCodeName> AnnunciatorModes
        {
            get { return _annunciatorModes; }
            set { SetProperty(ref _annunciatorModes, value); }
        }


        private int _selectedAnnunciatorModeIndex;

        public int SelectedAnnunciatorModeIndex
        {
            get { return _selectedAnnunciatorModeIndex; }
            set
            {
                // Negative indexes, such as -1 for no selection, skip the device write but are
                // still stored.
                if (value >= 0)
                {
                    var sm = AnnunciatorModes[value];

                    MB_Annunciator_Mode mode = MB_Annunciator_Mode.None;
                    // The entry's Code text is matched against MB_Annunciator_Mode names. If no
                    // name matches, nothing is written.
                    if (Enum.TryParse(sm.Code, out mode))
                    {
                        // The mode register is RegisterBase + 1 of the currently selected
                        // annunciator.
                        DeviceVM.Proxy.Write((MB_Annunciator_Registers)(SelectedAnnunciator.RegisterBase + 1), (ushort)mode);
                    }
                }

                SetProperty(ref _selectedAnnunciatorModeIndex, value);
            }
        }

        private string _annunciatorTypeLable;

        public string AnnunciatorTypeLable
        {
            get { return _annunciatorTypeLable; }
            set { SetProperty(ref _annunciatorTypeLable, value, null); }
        }

        #endregion

        public AnnunciatorConfigureViewModel(DeviceViewModel dvm) : base(dvm)
        {
            IniAnnciators();
        }

        private void IniAnnciators()
        {
            uint lo;
            DeviceVM.Proxy.Read(PlatinumRegisters.CONFIG_SET, out lo);

            // Enabled when the Annunciator bit of the configuration set is clear; a set bit
            // disables annunciators 4 to 6.
            bool isAnnnciatorEnabled = ((lo & (uint)ConfigurationSet.Annunciator) == 0);

            _annunciators = new SortableObservableCollection<AnnunciatorObject>();

            for (int i = 0; i < 6; i++)
            {
                // Annunciators 1 to 3 are always enabled. Each one spans four registers from
                // AN_ON_OFF, so index 2 starts at AN_ON_OFF + 8 and its mode sits at AN_ON_OFF +
                // 9.
                var annunciator = new AnnunciatorObject()
                {
                    Name = "Annunciator " + (i + 1).ToString(),
                    AnnunciatorIndex = i,
                    AnnunciatorModes = PlatinumUIHelper.CreateAnnunciatorModes(DeviceVM.Proxy, null),
                    IsEnabled = i > 2 ? isAnnnciatorEnabled : true,
                    IsSelected = (i == 0),
                    RegisterBase = (int)MB_Annunciator_Registers.AN_ON_OFF + i * 4
                };
                _annunciators.Add(annunciator);
            }

            var sannunciator = _annunciators[0];
            // Set on the field so the SelectedAnnunciator setter does not run during construction.
            _selectedAnnunciator = sannunciator;

            _annunciatorModes = new ObservableObjectCollection<ObjectCodeName>((from ss in sannunciator.AnnunciatorModes select ss as ObjectCodeName).ToList());

            // Sets the label, replaces the mode list through the property and reads the first
            // annunciator's current mode.
            UpdateAnnunciatorModes(sannunciator, false);
        }

        internal void UpdateAnnunciatorModes(AnnunciatorObject annunciator, bool update = false)
        {
            AnnunciatorTypeLable = annunciator.Name + " Selected Mode:  ";
            AnnunciatorModes = new ObservableObjectCollection<ObjectCodeName>((from ss in annunciator.AnnunciatorModes select ss as ObjectCodeName).ToList());
            ReadSelectedAnnunciatorMode(annunciator);
        }

        private void ReadSelectedAnnunciatorMode(AnnunciatorObject annunciator)
        {
            ushort r;
            DeviceVM.Proxy.Read((MB_Annunciator_Registers)(annunciator.RegisterBase + 1), out r, 2);

            // A register value of 0xFFFF is treated as 0. For a number with no MB_Annunciator_Mode
            // member, GetName returns null, no entry matches, and the index keeps its previous
            // value.
            string smode = System.Enum.GetName(typeof(MB_Annunciator_Mode), (int)((r & 0xFFFF) == 0xFFFF ? 0 : r));

            int cnt = 0;
            foreach (ObjectCodeName objectCodeName in AnnunciatorModes)
            {
                if (objectCodeName.Code.Equals(smode))
                {
                    // Sets the backing field, not the property, so the index setter's device write
                    // is skipped. If the name matches the third entry, the index becomes 2.
                    SetProperty(ref _selectedAnnunciatorModeIndex, cnt);
                    return;
                }
                cnt++;
            }

            return;
        }

    }

    /// <summary>
    /// Holds one annunciator's name, index, register base and mode list. Only IsEnabled and
    /// IsSelected go through SetProperty; the rest are plain properties set when the list is built.
    /// </summary>
    public class AnnunciatorObject : ViewModel
    {
        private bool _isEnabled;

        public int AnnunciatorIndex { get; set; }

        public string Name { get; set; }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set { SetProperty<bool>(ref this._isEnabled, value, null); }
        }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value, null); }


        public int RegisterBase { get; set; }

        public ObservableObjects AnnunciatorModes { get; set; }

        private bool _isSelected;

    }
}
