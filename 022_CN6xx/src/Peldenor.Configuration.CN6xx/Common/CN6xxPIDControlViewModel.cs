/*
 * Edits one PID loop of a CN6xx controller, chosen by ID, whose registers are found through
 * CN6xxDef.PIDBases and CN6xxDef.ProfileBases. The constructor loads general, tuning and ramp/soak
 * settings into three property-grid models, pads the segment list to 20 and starts a 2-second
 * timer. The timer polls the autotune control and loop status registers, posts a status message,
 * and reloads the tuning values when an autotune it saw start has ended. Apply and TuningFunc
 * write the models back through background tasks. PidSegment numbering comes from a static counter
 * on PidRampandSoakModel, so segment IDs depend on the order in which segments are constructed.
 */
using Peldenor.UISupport;
using Peldenor.Sensor;
using Peldenor.Logger;
using Peldenor.Sensor.CommLib;
using System.Timers;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System;
using System.Windows;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// Every register address is an offset added to _pidBase or _segBase, both fixed by ID at
    /// construction.
    /// </summary>
    public class CN6xxPIDControlViewModel : ViewModel
    {
        /// <summary>
        /// Its Proxy carries every read and write made here.
        /// </summary>
        private DeviceViewModel _dvm;
        /// <summary>
        /// Start of this loop's PID register block; CN6xxPIDRegisters values are offsets from it.
        /// </summary>
        private int _pidBase;
        /// <summary>
        /// Start of this loop's ramp/soak segment table; segment i begins at _segBase + i *
        /// CN6xxDef.SizeOfSegment.
        /// </summary>
        private int _segBase;
        private Timer _timer;

        /// <summary>
        /// Last loop status read by ReadLoopStatus, shared by the constructor and the timer
        /// handler.
        /// </summary>
        private LoopStates _loopStatus;

        public bool IsPIDEnable { get; set; }

        public int ID { get; set; }

        [System.ComponentModel.DisplayName("General")]
        public PidGeneralModel PidGeneral { get; set; }
        [System.ComponentModel.DisplayName("PID Parameters")]
        public PidTuningModel PidTuning { get; set; }
        [System.ComponentModel.DisplayName("PID Ramp and Soak")]
        public PidRampandSoakModel PidRampSoak { get; set; }

        /// <summary>
        /// Callback supplied by the owner and run by Close.
        /// </summary>
        private Action CloseIt;

        private float _absoluteSP;
        public float AbsoluteSP
        {
            get { return _absoluteSP; }
            set
            {
                // The register (PID base + 8) is written before the backing field changes, even
                // when the value is unchanged.
                _dvm.Proxy.Write<int, float>(CN6xxDef.PIDBases[ID] + 8, value);
                SetProperty(ref _absoluteSP, value);
            }
        }

        private float _controlSP;
        public float ControlSP
        {
            get { return _controlSP; }
            set
            {
                // Same write-then-store order as AbsoluteSP, at PID base + 10.
                _dvm.Proxy.Write<int, float>(CN6xxDef.PIDBases[ID] + 10, value);
                SetProperty(ref _controlSP, value);
            }
        }


        private string _msg;
        public string Message 
        {
            get { return _msg; }
            // Setting any message, including an empty one, also turns ShowMessage on.
            set
            {
                ShowMessage = true;
                SetProperty(ref _msg, value);
            } 
        }
        private bool _showMessage;
        public bool ShowMessage
        {
            get { return _showMessage; }
            set { SetProperty(ref _showMessage, value); }
        }

        private PIDSystemState _state;
        public PIDSystemState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

    

        private int _autotuneControl;
        public int AutotuneControl
        {
            get { return _autotuneControl; }
            set
            {
                SetProperty(ref _autotuneControl, value);
            }
        }

        private bool _flashAutotune;
        public bool FlashAutoTune
        {
            get { return _flashAutotune; }
            set { SetProperty(ref _flashAutotune, value); }
        }

        private bool _useTime;
        public bool UseTime
        {
            get { return _useTime; }
            set { SetProperty(ref _useTime, value); }
        }

        /// <summary>
        /// The reads run in a fixed order. RetriveRampSoakConfig replaces PidSegments, so the
        /// padding in IniPIDSegments must come after it. Loop status must be read before State is
        /// chosen.
        /// </summary>
        public CN6xxPIDControlViewModel(DeviceViewModel dvm, int id, Action callback)
        {
            ID = id;
            _dvm = dvm;
            CloseIt = callback;
            
            _pidBase = CN6xxDef.PIDBases[ID];
            _segBase = CN6xxDef.ProfileBases[ID];

            PidGeneral = new PidGeneralModel();
            PidTuning = new PidTuningModel();
            PidRampSoak = new PidRampandSoakModel();


            RetrieveGeneral();


            RetrievePID();

            RetriveRampSoakConfig();

            UpdateAutotuneControl();

            ReadLoopStatus();

            // A running autotune stage, standard run or ramp/soak run counts as Control here, not
            // Autotune.
            State = AutoRunLoopStatus(_loopStatus) ? PIDSystemState.Control : PIDSystemState.Idle;
         
            // Pads the list to 20 segments; with 3 read from the device, 17 new ones are added.
            IniPIDSegments();

            UseTime = true;

            InitiatePIDTimer();

            // Polling starts at once, before the view has been shown.
            _timer.Start();
        }

        /// <summary>
        /// Creates a 2000 ms timer without starting it; System.Timers.Timer raises Elapsed on a
        /// thread-pool thread.
        /// </summary>
        private void InitiatePIDTimer()
        {
            _timer = new Timer();
            _timer.Interval = 2000;
            _timer.Elapsed += _timer_Elapsed;
        }

        /// <summary>
        /// Each tick refreshes AutotuneControl and _loopStatus before deciding the message and
        /// state.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateAutotuneControl();

            ReadLoopStatus();

            // Outside the running states the message is set to empty, which still sets
            // ShowMessage.
            Message = AutoRunLoopStatus(_loopStatus) ? "Auto tune status: " + _loopStatus.ToString() : string.Empty;

            // An autotune counts as finished only when State is still Autotune, the control
            // register reads 0 and the loop is no longer running. The tuned PID values are then
            // read back.
            if (AutotuneControl == 0 && !AutoRunLoopStatus(_loopStatus) && State == PIDSystemState.Autotune)
            {
                RetrievePID();
                State = PIDSystemState.Autotune_done;
            }

        }

        /// <summary>
        /// PID and general settings are written only while the autotune control reads 0. The
        /// ramp/soak table is written in every case.
        /// </summary>
        public void Apply()
        {
            ShowMessage = true;

            Message = "Apply Changes...";

            if (_autotuneControl == 0)
            {
                ApplyPID();
                ApplyGeneral();
            }
            

           


            // Writes the first NumberSegments entries of PidSegments by position.
            AppyPIDRampSoak();
            Message = "Changes Applied";
        }

        /// <summary>
        /// Acts as a toggle. When AutotuneControl is 1 it stops the autotune, reads back the tuned
        /// values and stops the timer. Otherwise it writes the general settings, starts the
        /// autotune and makes sure the timer runs.
        /// </summary>
        public void TuningFunc()
        {

            if (AutotuneControl == 1)
            {

                WriteAutotuneControl(false);
                RetrievePID();

                _timer.Stop();

                Message = "Auto Tune Stopped";
                ShowMessage = true;

                State = PIDSystemState.Autotune_done;
            }
            else
            {
                // General settings (method, action, mode, etc.) are sent before the start command
                // is written.
                ApplyGeneral();

                Message = "Start Auto Tune...";
                ShowMessage = true;

                WriteAutotuneControl(true);
                State = PIDSystemState.Autotune;

                // The timer is only null if construction did not reach InitiatePIDTimer.
                if (_timer == null)
                {
                    InitiatePIDTimer();
                }

                _timer.Start();
            }



           
        }

        /// <summary>
        /// Caps the list at 20 entries; the new segment takes the next ID from the shared counter.
        /// </summary>
        public void AddSegment()
        {

            if (PidRampSoak.PidSegments.Count >= 20)
                return;

            PidSegment ps = new PidSegment();
            PidRampSoak.PidSegments.Add(ps);

        }

        /// <summary>
        /// Does nothing when no segment is selected.
        /// </summary>
        public void DeleteSegment()
        {
            if (PidRampSoak.CurrentSegment != null)
            {
                PidRampSoak.PidSegments.Remove(PidRampSoak.CurrentSegment);
            }
          
        }


        /// <summary>
        /// Segments with an ID below NumberSegments become editable; e.g. with 5 segments, IDs 0–4
        /// are editable and the rest are read-only.
        /// </summary>
        public void UpdatePidSegments()
        {
            foreach (var item in PidRampSoak.PidSegments)
            {
                if (item.ID < PidGeneral.NumberSegments)
                    item.IsReadOnly = false;
                else
                    item.IsReadOnly = true;
            }
        }

        public void Close()
        {
            CloseIt.Invoke();
        }

        private bool _canControlProfile;

        public bool CanControlProfile
        {
            get { return _canControlProfile; }
            set { SetProperty(ref _canControlProfile, value); }
        }

        /// <summary>
        /// Only adds entries and never removes them; a list already at or above the total is left
        /// as is.
        /// </summary>
        private void IniPIDSegments(int pidSegmentTotal  = 20)
        {
            if (PidRampSoak.PidSegments.Count >= pidSegmentTotal)
                return;

            int cellstoAdd = pidSegmentTotal - PidRampSoak.PidSegments.Count;
            for (int i = 0; i < cellstoAdd; i++)
            {
                PidSegment ps = new PidSegment();
                PidRampSoak.PidSegments.Add(ps);
            }
        }

        private void ReadLoopStatus()
        {
            ushort status;
            // Reads from the loop's own block: offset plus _pidBase.
            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.AcutalLoopStatus + _pidBase, out status);
            _loopStatus = (LoopStates)status;
        }


        private void UpdateAutotuneControl()
        {
            ushort control;
            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.AutotuneControl + _pidBase, out control);
            AutotuneControl = control;
        }

        private void WriteAutotuneControl(bool enabled)
        {
            ushort control = enabled ? (ushort)1 : (ushort)0;
            _dvm.Proxy.Write<int, ushort>((int)CN6xxPIDRegisters.AutotuneControl + _pidBase, control);
            AutotuneControl = control;
        }

        /// <summary>
        /// True for the three autotune stages, standard running and ramp/soak running; any other
        /// state counts as idle.
        /// </summary>
        private bool AutoRunLoopStatus(LoopStates state)
        {
            switch (state)
            {
                case LoopStates.Autotune_Stage1:
                case LoopStates.Autotune_Stage2:
                case LoopStates.Autotune_Stage3:
                case LoopStates.Standard_Running:
                case LoopStates.Ramp_Soak_Running:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Register values are cast straight to the enums, so an unknown code becomes an unnamed
        /// enum value.
        /// </summary>
        private void RetrieveGeneral()
        {
            ushort regValue = 0;
            float fValue = 0;

            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.ControlAction + _pidBase, out regValue);
            PidGeneral.ControlAction = (ControlActions)regValue;

            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.ControlMethod + _pidBase, out regValue);
            PidGeneral.ControlMethod = (ControlMethods)regValue;

            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.DeadBand + _pidBase, out fValue);
            PidGeneral.DeadBand = fValue;

            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.ControlMode + _pidBase, out regValue);
            PidGeneral.ControlMode = (ControlModes)regValue;

            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.CycleTime + _pidBase, out fValue);
            PidGeneral.CycleTime = fValue;

            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.NumberOfSegments + _pidBase, out regValue);
            // The NumberSegments setter ignores values outside 1–20, so a register value of 0
            // leaves the previous number in place.
            PidGeneral.NumberSegments = regValue;
        }

        /// <summary>
        /// Also called after an autotune, to show the gains the controller computed.
        /// </summary>
        private void RetrievePID()
        {
            float value = 0;
            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.ProportionalGain + _pidBase, out value);
            PidTuning.ProportionalGain = value;

            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.IntegralTime + _pidBase, out value);
            // The IntegralTime and DerivativeTime registers feed the properties named IntegralGain
            // and DerivativeGain; ApplyPID writes them back to the same registers.
            PidTuning.IntegralGain = value;

            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.DerivativeTime + _pidBase, out value);
            PidTuning.DerivativeGain = value;

            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.AutoTuneSetPoint + _pidBase, out value);
            PidTuning.AutotuneSetPoint = value;

            _dvm.Proxy.Read<int, float>((int)CN6xxPIDRegisters.ProcessSetPoint + _pidBase, out value);
            PidTuning.ControlSetPoint = value;            

        }

        /// <summary>
        /// Reads NUMBER_OF_SEGMENTS segments from the device. CurrentSegment is chosen from the
        /// device's current-segment register.
        /// </summary>
        private void RetriveRampSoakConfig()
        {
            float value = 0;
            ushort regValue = 0;

            _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.NumberOfSegments + _pidBase, out regValue);
            PidRampSoak.NumSegement = regValue;
            // A fresh collection replaces the one from the PidRampandSoakModel constructor.
            // NextSegmentID is not reset, so IDs keep counting from the shared counter.
            PidRampSoak.PidSegments = new ObservableCollection<PidSegment>();

            for (int i = 0; i < PidRampSoak.NumSegement; i++)
            {
                PidSegment ps = new PidSegment();

                // Each segment holds SetPoint at offset 0, Slope at offset 2 and Time at offset 4;
                // e.g. segment 2 starts at _segBase + 2 * SizeOfSegment.
                _dvm.Proxy.Read<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 0, out value);
                ps.SetPoint = value;

                _dvm.Proxy.Read<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 2, out value);
                ps.Slope = value;

                _dvm.Proxy.Read<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 4, out value);
                // Time is shown as 60 times the register value: a register value of 2 shows as
                // 120. AppyPIDRampSoak divides by 60 on write. Because positive Slope and Time
                // clear each other, Time is set last and wins if both are positive.
                ps.Time = value * 60;

                ps.IsReadOnly = false;

                PidRampSoak.PidSegments.Add(ps);
            }

            if (PidRampSoak.PidSegments.Count > 0)
            {
                _dvm.Proxy.Read<int, ushort>((int)CN6xxPIDRegisters.CurrentSegment + _pidBase, out regValue);

                // An in-range index selects that segment itself.
                if (PidRampSoak.PidSegments.Count > regValue)
                {
                    PidRampSoak.CurrentSegment = PidRampSoak.PidSegments[regValue];
                }
                else
                {
                    // An out-of-range index selects a copy of the last segment with the same ID
                    // and values, not the list entry itself.
                    PidRampSoak.CurrentSegment = PidRampSoak.PidSegments.Select(ss => new PidSegment() { ID = ss.ID, SetPoint = ss.SetPoint, Slope = ss.Slope, Time = ss.Time, IsReadOnly = ss.IsReadOnly }).LastOrDefault();
                    regValue = (ushort)(PidRampSoak.PidSegments.Count - 1);
                }
                
            }
        }
      

        //Write Methods
        private async Task ApplyGeneral()
        {

            // The writes run on a thread-pool thread in the order action, method, mode, deadband,
            // cycle time, segment count.
            await Task.Run(() =>
            {
                _dvm.Proxy.Write<int, ushort>((int)CN6xxPIDRegisters.ControlAction + _pidBase, (ushort)PidGeneral.ControlAction);
                _dvm.Proxy.Write<int, ushort>((int)CN6xxPIDRegisters.ControlMethod + _pidBase, (ushort)PidGeneral.ControlMethod);
                _dvm.Proxy.Write<int, ushort>((int)CN6xxPIDRegisters.ControlMode + _pidBase, (ushort)PidGeneral.ControlMode);
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.DeadBand + _pidBase, (float)PidGeneral.DeadBand);
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.CycleTime + _pidBase, (float)PidGeneral.CycleTime);
                _dvm.Proxy.Write<int, ushort>((int)CN6xxPIDRegisters.NumberOfSegments + _pidBase, (ushort)PidGeneral.NumberSegments);

            });

          
        }

        /// <summary>
        /// The segment count is written before the table, and only the first NumberSegments entries
        /// are sent.
        /// </summary>
        private async Task AppyPIDRampSoak()
        {
            await Task.Run(() =>
            {
                _dvm.Proxy.Write<int, ushort>((int)CN6xxPIDRegisters.NumberOfSegments + _pidBase, (ushort)PidGeneral.NumberSegments);

                for (int i = 0; i < PidGeneral.NumberSegments; i++)
                {
                    _dvm.Proxy.Write<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 0, PidRampSoak.PidSegments[i].SetPoint);
                    _dvm.Proxy.Write<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 2, PidRampSoak.PidSegments[i].Slope);
                    // Converts the displayed time back to register units; e.g. 120 is written as
                    // 2.
                    _dvm.Proxy.Write<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 4, PidRampSoak.PidSegments[i].Time/60);
                }
            });
               
        }

        /// <summary>
        /// Writes the five tuning values to the same offsets that RetrievePID reads.
        /// </summary>
        private async Task ApplyPID()
        {
            await Task.Run(() =>
            {
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.ProportionalGain + _pidBase, PidTuning.ProportionalGain);
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.IntegralTime + _pidBase, PidTuning.IntegralGain);
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.DerivativeTime + _pidBase, PidTuning.DerivativeGain);
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.AutoTuneSetPoint + _pidBase, (float)PidTuning.AutotuneSetPoint);
                _dvm.Proxy.Write<int, float>((int)CN6xxPIDRegisters.ProcessSetPoint + _pidBase, (float)PidTuning.ControlSetPoint);

            });
               
        }


        /// <summary>
        /// Only the timer is released; the proxy belongs to the device view model.
        /// </summary>
        public override void Dispose()
        {
            _timer?.Dispose();
        }

      
    }

    /// <summary>
    /// Tuning values shown in a property grid. Values change only through the PID control view
    /// model, not through writes from here.
    /// </summary>
    [System.ComponentModel.DisplayName("PID Parameters")]
    [System.ComponentModel.DefaultProperty("ProportionalGain")]
    public class PidTuningModel : ViewModel
    {
        private float _pgain;
        private float _igain;
        private float _dgain;
        private float _autotuneSetpoint;
        private float _controlSetPoint;

        [System.ComponentModel.DisplayName("P")]
        [System.ComponentModel.Description("Proportional Gain causes the output power to be set in proportion to the error between Control Setpoint and process value")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public float ProportionalGain
        {
            get { return _pgain; }
            set { SetProperty(ref _pgain, value); }
        }

        [System.ComponentModel.DisplayName("I")]
        [System.ComponentModel.Description("Integral Gain adjusts the output power based on the cumulative error")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        public float IntegralGain
        {
            get { return _igain; }
            set { SetProperty(ref _igain, value); }
        }

        [System.ComponentModel.DisplayName("D")]
        [System.ComponentModel.Description("Derivative Gain adjusts the output power based on the rate the process moves")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        public float DerivativeGain
        {
            get { return _dgain; }
            set { SetProperty(ref _dgain, value); }
        }

        [System.ComponentModel.DisplayName("Auto Tune SetPoint")]
        [System.ComponentModel.Description("The set point for auto tune function only")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public float AutotuneSetPoint
        {
            get { return _autotuneSetpoint; }
            set { SetProperty(ref _autotuneSetpoint, value); }
        }

        [System.ComponentModel.DisplayName("Fixed SetPoint")]
        [System.ComponentModel.Description("The set point for standard control (none ramp and soak).")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5)]
        public float ControlSetPoint
        {
            get { return _controlSetPoint; }
            set { SetProperty(ref _controlSetPoint, value); }
        }
    }


    /// <summary>
    /// Holds the ramp/soak segment list and the selected segment.
    /// </summary>
    [System.ComponentModel.DisplayName("PID Ramp and Soak")]
    public class PidRampandSoakModel : ViewModel
    {

        [System.ComponentModel.DisplayName("Total Segments")]
        public int NumSegement { get; set; }
        [System.ComponentModel.DisplayName("Config Segments")]
        public ObservableCollection<PidSegment> PidSegments { get; set; }

        /// <summary>
        /// Shared across all instances: each PidSegment constructor takes its value and increments
        /// it.
        /// </summary>
        public static int NextSegmentID;

        private PidSegment _currentSegment;
        public PidSegment CurrentSegment
        {
            get { return _currentSegment; }
            set { SetProperty(ref _currentSegment, value); }
        }


        public PidRampandSoakModel()
        {
            PidSegments = new ObservableCollection<PidSegment>();
            // Restarting the count here means segments created after this model start again at ID
            // 0.
            NextSegmentID = 0;

        }
    }

    /// <summary>
    /// General loop settings shown in a property grid; NumberSegments is the only value checked
    /// against a range.
    /// </summary>
    [System.ComponentModel.DisplayName("General")]
    [System.ComponentModel.DefaultProperty("ControlMethod")]
    public class PidGeneralModel : ViewModel
    {
       

        private ControlMethods _controlMethod;
        [System.ComponentModel.DisplayName("Method")]
        [System.ComponentModel.Description("Control method, either ON/OFF method or PID method")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(0)]
        public ControlMethods ControlMethod
        {
            get { return _controlMethod; }
            set { SetProperty(ref _controlMethod, value); }
        }

        private ControlActions _controlAction;
        [System.ComponentModel.DisplayName("Control Action")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public ControlActions ControlAction
        {
            get { return _controlAction; }
            set { SetProperty(ref _controlAction, value); }
        }

        private ControlModes _controlMode;
        [System.ComponentModel.DisplayName("Control Mode")]
        [System.ComponentModel.Description("Startdand: normal PID control,  RampSoak_Idle: Stop control when ramp soak is done, RampSoak_Hold: Hold system state when ramp soak is done")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        public ControlModes ControlMode
        {
            get { return _controlMode; }
            set { SetProperty(ref _controlMode, value); }
        }

        private float _deadband;
        [System.ComponentModel.DisplayName("Deadband")]
        [System.ComponentModel.Description("The PID loop output deadband in percentage")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public float DeadBand
        {
            get { return _deadband; }
            set { SetProperty(ref _deadband, value); }
        }

        private float _cycleTime;
        [System.ComponentModel.DisplayName("Cycle Time")]
        [System.ComponentModel.Description("Also known as duty cycle; the total length of time for the controller to complete one on/off cycle. in seconds")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(5)]
        public float CycleTime
        {
            get { return _cycleTime; }
            set { SetProperty(ref _cycleTime, value); }
        }

        private int _numberSegments;
        [System.ComponentModel.DisplayName("Number Segments")]
        [System.ComponentModel.Description("The total number for ramp and soak. Maximum(20), Minimum(1)")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(6)]
        public int NumberSegments
        {
            get { return _numberSegments; }
            set
            {
                // Values outside 1–20 are dropped without notice, and the previous value is kept.
                if (value > 20 || value < 1)
                    return;
                SetProperty(ref _numberSegments, value);
            }
        }




    }

    /// <summary>
    /// One ramp/soak step. A positive Time and a positive Slope clear each other, so at most one of
    /// them stays positive.
    /// </summary>
    [System.ComponentModel.DisplayName("PID Segment Defintion")]
    public class PidSegment : ViewModel
    {
        [System.ComponentModel.DisplayName("Segment ID")]
        [System.ComponentModel.Browsable(false)]
        public int ID { get; set; }

        private float _time;
        [System.ComponentModel.DisplayName("Ramp Time")]
        [System.ComponentModel.Description("The total time to perform a ramp")]
        public float Time
        {
            get { return _time; }
            // A positive time sets Slope to 0; that Slope setter receives 0 and so leaves Time
            // alone, which stops the two setters from calling each other endlessly.
            set {
                SetProperty(ref _time, value);
                if (value > 0)
                    Slope = 0;
            }
        }

        private float _slope;
        [System.ComponentModel.DisplayName("Ramp Ratio")]
        [System.ComponentModel.Description("The rate of change for the segment")]
        public float Slope
        {
            get { return _slope; }
            // A positive slope sets Time to 0, the reverse of the Time setter.
            set {
                SetProperty(ref _slope, value);
                if (value > 0)
                    Time = 0;
            }
        }

        private float _setpoint;
        [System.ComponentModel.DisplayName("Setpoint")]
        [System.ComponentModel.Description("The expected value at the end of ramping process")]
        public float SetPoint
        {
            get { return _setpoint; }
            set { SetProperty(ref _setpoint, value); }
        }

        private string _segmentState;

        /// <summary>
        /// Private and hidden from the grid; nothing in this class sets it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        private string SegmentState
        {
            get { return _segmentState; }
            set { SetProperty(ref _segmentState, value); }
        }

        private bool _isReadOnly;
        [System.ComponentModel.Browsable(false)]
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetProperty(ref _isReadOnly, value); }
        }

        /// <summary>
        /// Takes the next shared ID and starts read-only until UpdatePidSegments or a reload makes
        /// it editable.
        /// </summary>
        public PidSegment()
        {
            ID = PidRampandSoakModel.NextSegmentID;
            PidRampandSoakModel.NextSegmentID++;
            IsReadOnly = true;
        }

        /// <summary>
        /// Grid and list label, e.g. "Segment 3" for ID 3.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Segment {0}", ID);
        }
    }



}
