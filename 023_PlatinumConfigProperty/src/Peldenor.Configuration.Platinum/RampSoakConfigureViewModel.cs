/*
 * Backs the ramp and soak tab. The tab view model reads the ramp/soak mode and the running
 * profile, then builds an editable RampSoakProfile through ProfileNumber. The device shows a
 * single profile and segment at a time, chosen by the CURRENT_PROFILE and CURRENT_SEGMENT
 * registers. For that reason RampSoakProfile and RampSoakSegment select their own profile, and
 * segment if any, before each read or write. Changing ProfileNumber discards the current profile
 * object and reads a new one from the device, together with its eight segments.
 */
using Peldenor.UISupport;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Tab "Ramp & Soak": the ramp/soak control (608, 609) and one profile at a time. Profiles and segments are indexed:
    /// CURRENT_PROFILE (610) and CURRENT_SEGMENT (611) choose which one registers 612-623 show.
    /// </summary>
    public class RampSoakConfigureViewModel : ConfigurableViewModel
    {
        internal const int BaseRegister = (int)PlatinumRegisters.RAMP_SOAK_BASE;
        private Ramp_Soak_Modes _rampSoakMode;
        private int _profileSelect;
        private int _profileNumber;
        private RampSoakProfile _profile;

        public RampSoakConfigureViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            Precision = precision;
            ushort value;
            dvm.Proxy.Read(BaseRegister + (int)MB_Ramp_Soak_Registers.RAMP_SOAK_MODE, out value);
            _rampSoakMode = (Ramp_Soak_Modes)value;
            dvm.Proxy.Read(BaseRegister + (int)MB_Ramp_Soak_Registers.RAMP_SOAK_PROFILE_SELECT, out value);
            _profileSelect = value;
            // Goes through the setter rather than the field, so the first Profile is built here
            // and reads profile 1 from the device.
            ProfileNumber = 1;
        }

        [PropertyOrder(0)]
        [DisplayName("Ramp & Soak Mode")]
        public Ramp_Soak_Modes RampSoakMode
        {
            get { return _rampSoakMode; }
            set
            {
                DeviceVM.Proxy.Write(BaseRegister + (int)MB_Ramp_Soak_Registers.RAMP_SOAK_MODE, (ushort)value);
                SetProperty(ref _rampSoakMode, value);
            }
        }

        [PropertyOrder(1)]
        [DisplayName("Profile Select")]
        [Description("The profile the controller runs")]
        public int ProfileSelect
        {
            get { return _profileSelect; }
            set
            {
                DeviceVM.Proxy.Write(BaseRegister + (int)MB_Ramp_Soak_Registers.RAMP_SOAK_PROFILE_SELECT, (ushort)value);
                SetProperty(ref _profileSelect, value);
            }
        }

        [PropertyOrder(2)]
        [DisplayName("Edit Profile")]
        [Description("The profile shown below (1-99)")]
        public int ProfileNumber
        {
            get { return _profileNumber; }
            set
            {
                // Numbers outside 1..99 are ignored. Any valid set, even to the same number,
                // builds a new profile and reads it from the device again.
                if (value < 1 || value > 99)
                    return;
                SetProperty(ref _profileNumber, value);
                Profile = new RampSoakProfile(DeviceVM, value, Precision);
            }
        }

        [PropertyOrder(3)]
        [DisplayName("Profile")]
        public RampSoakProfile Profile
        {
            get { return _profile; }
            set { SetProperty(ref _profile, value); }
        }
    }

    /// <summary>
    /// One ramp/soak profile and its 8 segments.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class RampSoakProfile : ViewModel
    {
        private const int SegmentCount = 8;
        private readonly DeviceViewModel _dvm;
        private int _segmentsPerProfile;
        private EndActions _soakAction;
        private int _soakLink;
        private TrackingModes _trackingType;

        public RampSoakProfile(DeviceViewModel dvm, int number, int precision)
        {
            _dvm = dvm;
            Number = number;
            // Selects only the profile (segment 0 leaves CURRENT_SEGMENT alone) before the
            // profile-level reads below, which depend on that selection.
            Select(0);
            _segmentsPerProfile = Read(MB_Ramp_Soak_Registers.SEGMENTS_PER_PROFILE);
            _soakAction = (EndActions)Read(MB_Ramp_Soak_Registers.RAMP_SOAK_ACTION);
            _soakLink = Read(MB_Ramp_Soak_Registers.RAMP_SOAK_LINK);
            _trackingType = (TrackingModes)Read(MB_Ramp_Soak_Registers.RAMP_TRACKING_TYPE);

            RampSoakSegmentCollection = new ObservableCollection<RampSoakSegment>();
            // Segments are 1-based. Each segment constructor changes CURRENT_SEGMENT as it reads,
            // so after this loop the device is left on segment 8.
            for (int segment = 1; segment <= SegmentCount; segment++)
                RampSoakSegmentCollection.Add(new RampSoakSegment(this, segment, precision));
        }

        [Browsable(false)]
        public int Number { get; }

        [PropertyOrder(0)]
        [DisplayName("Segments")]
        public int SegmentsPerProfile
        {
            get { return _segmentsPerProfile; }
            // Write selects this profile first, because another RampSoakProfile instance may have
            // changed CURRENT_PROFILE since this one was read. The device is written before the
            // change notification.
            set { Write(MB_Ramp_Soak_Registers.SEGMENTS_PER_PROFILE, (ushort)value); SetProperty(ref _segmentsPerProfile, value); }
        }

        [PropertyOrder(1)]
        [DisplayName("End Action")]
        public EndActions SoakAction
        {
            get { return _soakAction; }
            set { Write(MB_Ramp_Soak_Registers.RAMP_SOAK_ACTION, (ushort)value); SetProperty(ref _soakAction, value); }
        }

        [PropertyOrder(2)]
        [DisplayName("Link Profile")]
        public int SoakLink
        {
            get { return _soakLink; }
            set { Write(MB_Ramp_Soak_Registers.RAMP_SOAK_LINK, (ushort)value); SetProperty(ref _soakLink, value); }
        }

        [PropertyOrder(3)]
        [DisplayName("Tracking")]
        public TrackingModes TrackingType
        {
            get { return _trackingType; }
            set { Write(MB_Ramp_Soak_Registers.RAMP_TRACKING_TYPE, (ushort)value); SetProperty(ref _trackingType, value); }
        }

        [PropertyOrder(4)]
        [DisplayName("Segment Table")]
        [Editor(typeof(DataGridCollection), typeof(DataGridCollection))]
        public ObservableCollection<RampSoakSegment> RampSoakSegmentCollection { get; }

        internal DeviceViewModel DeviceVM => _dvm;

        /// <summary>
        /// Makes this profile (and a segment, when not 0) the one registers 612-623 show.
        /// </summary>
        internal void Select(int segment)
        {
            // Always re-writes the profile number. The segment register is written only for
            // segment > 0, so profile-level writes do not disturb the current segment.
            _dvm.Proxy.Write(RampSoakConfigureViewModel.BaseRegister + (int)MB_Ramp_Soak_Registers.CURRENT_PROFILE, (ushort)Number);
            if (segment > 0)
                _dvm.Proxy.Write(RampSoakConfigureViewModel.BaseRegister + (int)MB_Ramp_Soak_Registers.CURRENT_SEGMENT, (ushort)segment);
        }

        /// <summary>
        /// Does no selecting; the caller must already have selected this profile, as the
        /// constructor does.
        /// </summary>
        private ushort Read(MB_Ramp_Soak_Registers register)
        {
            ushort value;
            _dvm.Proxy.Read(RampSoakConfigureViewModel.BaseRegister + (int)register, out value);
            return value;
        }

        private void Write(MB_Ramp_Soak_Registers register, ushort value)
        {
            // Selects the profile before every write, so the write lands on this profile's
            // registers whatever another object selected last.
            Select(0);
            _dvm.Proxy.Write(RampSoakConfigureViewModel.BaseRegister + (int)register, value);
        }

        public override string ToString()
        {
            return "Profile " + Number;
        }
    }

    /// <summary>
    /// One segment of a profile: ramp time and event, soak value, time and event. Times are as the controller keeps them.
    /// </summary>
    public class RampSoakSegment : ViewModel
    {
        private readonly RampSoakProfile _profile;
        private readonly int _precision;
        private int _rampTime;
        private bool _rampEvent;
        private float _soakValue;
        private int _soakTime;
        private bool _soakEvent;

        public RampSoakSegment(RampSoakProfile profile, int segment, int precision)
        {
            _profile = profile;
            _precision = precision;
            Segment = segment;
            var proxy = profile.DeviceVM.Proxy;
            // Selects this profile and segment before the reads, so the shared segment registers
            // show this segment's values.
            profile.Select(segment);
            ushort flag;
            uint time;
            proxy.Read(Register(MB_Ramp_Soak_Registers.RAMP_EVENT), out flag);
            // An event flag is on only when it reads exactly 1; any other value reads as off.
            _rampEvent = flag == 1;
            proxy.Read(Register(MB_Ramp_Soak_Registers.SOAK_EVENT), out flag);
            _soakEvent = flag == 1;
            proxy.Read(Register(MB_Ramp_Soak_Registers.SOAK_PROCESS_VALUE), out _soakValue);
            // Times are read as unsigned 32-bit values and cast to int without a range check.
            proxy.Read(Register(MB_Ramp_Soak_Registers.RAMP_TIME), out time);
            _rampTime = (int)time;
            proxy.Read(Register(MB_Ramp_Soak_Registers.SOAK_TIME), out time);
            _soakTime = (int)time;
        }

        public int Segment { get; }

        public int RampTime
        {
            get { return _rampTime; }
            set { Write(MB_Ramp_Soak_Registers.RAMP_TIME, value); SetProperty(ref _rampTime, value); }
        }

        public bool RampEvent
        {
            get { return _rampEvent; }
            set { Write(MB_Ramp_Soak_Registers.RAMP_EVENT, (ushort)(value ? 1 : 0)); SetProperty(ref _rampEvent, value); }
        }

        public float SoakValue
        {
            get { return _soakValue; }
            // The value is rounded to the display precision first, so the register and the field
            // hold the same number.
            set { value = value.ToFloat(_precision); Write(MB_Ramp_Soak_Registers.SOAK_PROCESS_VALUE, value); SetProperty(ref _soakValue, value); }
        }

        public int SoakTime
        {
            get { return _soakTime; }
            set { Write(MB_Ramp_Soak_Registers.SOAK_TIME, value); SetProperty(ref _soakTime, value); }
        }

        public bool SoakEvent
        {
            get { return _soakEvent; }
            set { Write(MB_Ramp_Soak_Registers.SOAK_EVENT, (ushort)(value ? 1 : 0)); SetProperty(ref _soakEvent, value); }
        }

        private static int Register(MB_Ramp_Soak_Registers register)
        {
            return RampSoakConfigureViewModel.BaseRegister + (int)register;
        }

        private void Write<T>(MB_Ramp_Soak_Registers register, T value)
        {
            // Selects both profile and segment on every write, because building or writing other
            // segments moves CURRENT_SEGMENT.
            _profile.Select(Segment);
            _profile.DeviceVM.Proxy.Write(Register(register), value);
        }
    }
}
