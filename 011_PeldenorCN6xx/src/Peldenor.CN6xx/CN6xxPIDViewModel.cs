/*
 * View model for one PID loop of the controller. It reads and writes settings as device registers
 * offset from CN6xxDef.PIDBases[id], and ramp/soak segments from CN6xxDef.ProfileBases[id]. The
 * constructor reads general, tuning and ramp/soak settings, then the autotune control register and
 * loop status, pads the segment list to 20 and starts a 2-second polling timer. The timer handler,
 * TuningFunc and Apply share AutotuneControl, _loopStatus and State. When polling sees tuning
 * finish while State is still Autotune, the gains are re-read once. Dispose releases the timer.
 */
using Peldenor.Configuration.CN6xx;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Peldenor.CN6xx
{
    public class CN6xxPIDViewModel: ViewModel,IDisposable
    {
        /// <summary>
        /// Cached once in the constructor from ID, so later changes to ID do not move these bases.
        /// AbsoluteSP and ControlSP, however, look up PIDBases[ID] on every write.
        /// </summary>
        int _pidBase, _segBase;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread, and the properties it
        /// sets raise change notifications from there.
        /// </summary>
        Timer _timer;

        DeviceViewModel _dvm;

        /// <summary>
        /// Last value read from register +23, which holds the loop state that AutoRunLoopStatus
        /// classifies.
        /// </summary>
        LoopStates _loopStatus;

        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// PID general
        /// </summary>
        [DisplayName("General")]
        public PidGeneralModel PidGeneral { get; set; }
       
        /// <summary>
        /// PID tuning
        /// </summary>
        [DisplayName("PID Parameters")]
        public PidTuningModel PidTuning { get; set; }
        /// <summary>
        /// PID ramp and soak
        /// </summary>
        [DisplayName("PID Ramp and Soak")]
        public PidRampandSoakModel PidRampSoak { get; set; }

        float _absoluteSP;
        public float AbsoluteSP
        {
            get { return _absoluteSP; }
            // Writes the device before updating the field. Register +8 is also read into
            // PidTuning.ControlSetPoint by RetrievePID and written by ApplyPID, so these paths
            // share one register.
            set { _dvm.Proxy.Write<int, float>(CN6xxDef.PIDBases[ID] + 8, value); SetProperty(ref _absoluteSP, value); }
        }

        float _controlSP;

        public float ControlSP
        {
            get
            {
                return _controlSP;
            }
            set
            {
                // Register +10 is written only through this setter and is never read back here.
                _dvm.Proxy.Write<int, float>(CN6xxDef.PIDBases[ID]+10, value);
                SetProperty(ref _controlSP, value);
            }
        }

        string _msg;
        public string Message
        {
            get { return _msg; }
            set
            {
                // Every assignment turns ShowMessage on, including the empty string the timer
                // assigns when no tuning is running.
                ShowMessage = true;
                SetProperty(ref _msg, value);
            }
        }

        bool _showMessage;
        public bool ShowMessage
        {
            get { return _showMessage; }
            set { SetProperty(ref _showMessage, value); }
        }

        PIDSystemState _state;

        public PIDSystemState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }


        int _autotuneControl;
        /// <summary>
        /// auto tunning control
        /// </summary>
        public int AutotuneControl
        {
            get { return _autotuneControl; }
            set { SetProperty(ref _autotuneControl, value); }
        }

        bool _flashAutotune;
        /// <summary>
        /// if autotuning started
        /// </summary>
        public bool FlashAutoTune
        {
            get { return _flashAutotune; }
            set { SetProperty(ref _flashAutotune, value); }
        }

        bool _useTime;
        /// <summary>
        /// Ramp in time or slope
        /// </summary>
        public bool UseTime
        {
            get { return _useTime; }
            set { SetProperty(ref _useTime, value); }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dvm">device view model</param>
        /// <param name="id">pid instance id</param>
        public CN6xxPIDViewModel(DeviceViewModel dvm, int id)
        {
            ID = id;
            _dvm = dvm;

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
            // State starts as Autotune only if the loop is in one of the three autotune stages;
            // otherwise it starts as Autotune_done.
            State = AutoRunLoopStatus(_loopStatus) ? PIDSystemState.Autotune : PIDSystemState.Autotune_done;

            // Pads after the device segments are read; for example, 3 read segments get 17 blank
            // ones added.
            IniPIDSegments();

            // Set to true unconditionally here rather than read from the device.
            UseTime = true;

            _timer = new Timer();
            _timer.Interval = 2000;
            _timer.Elapsed += _timer_Elapsed;
            // Polling starts whether or not tuning is running.
            _timer.Start();
        }


        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateAutotuneControl();
            ReadLoopStatus();

            // While a tuning stage is active, the message shows the stage name; otherwise it is
            // cleared.
            Message = AutoRunLoopStatus(_loopStatus) ?$"Auto tune status: {_loopStatus.ToString()}":string.Empty;

            // Detects the end of a tuning run: the control register reads 0, the loop is out of
            // every tuning stage, and State is still Autotune. Flipping State afterwards makes
            // this block run once per run.
            if (AutotuneControl == 0 && !AutoRunLoopStatus(_loopStatus)&&State== PIDSystemState.Autotune)
            {
                RetrievePID();
                State = PIDSystemState.Autotune_done;
            }
        }
      

        /// <summary>
        /// Write PID and general & ramp soak config to device
        /// </summary>
        public void Apply()
        {
            ShowMessage = true;
            Message = "Apply Changes...";
            // Tuning and general settings are written only when the autotune control value is 0,
            // while the ramp/soak profile is always written. Each Apply method is async void and
            // returns at its first await, so "Changes Applied" is set while its writes may still
            // be running on the thread pool.
            if (_autotuneControl == 0)
            {
                ApplyPID();
                ApplyGeneral();
            }
            AppyPIDRampSoak();
            Message = "Changes Applied";
          
        }


        /// <summary>
        /// Starts or stops auto tuning
        /// </summary>
        public void TuningFunc()
        {
            // A value of 1 means tuning was started, as WriteAutotuneControl(true) writes it.
            // Stopping writes 0, re-reads the gains and halts polling until the next start.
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
                // The general settings go out on the thread pool without being awaited, so their
                // writes are not ordered against the autotune control write below.
                ApplyGeneral();

                Message = "Start Auto Tune...";
                ShowMessage = true;

                WriteAutotuneControl(true);

                State = PIDSystemState.Autotune;
                _timer.Start();

            }
        }

        /// <summary>
        /// Add a segment profile
        /// </summary>
        public void AddSegment()
        {  
            // Capped at 20 to match IniPIDSegments. Because the constructor already pads to 20,
            // adding only succeeds after a deletion.
            if (PidRampSoak.PidSegments.Count >= 20)
            {
                return;
            }
         
            PidSegment r = new PidSegment();
            PidRampSoak.PidSegments.Add(r);
        }

        /// <summary>
        /// Delete segment profile
        /// </summary>
        public void DeleteSegment()
        {
            // Does nothing when no segment is selected.
            if (PidRampSoak.CurrentSegment != null)
                PidRampSoak.PidSegments.Remove(PidRampSoak.CurrentSegment);
        }

        public void UpdatePidSegments()
        {
            // A segment is editable only if its ID is below PidGeneral.NumberSegments; with 3
            // segments, IDs 0 to 2 stay editable and the rest become read-only.
            foreach (PidSegment s in PidRampSoak.PidSegments)
            {
                if (s.ID < PidGeneral.NumberSegments)
                {
                    s.IsReadOnly = false;
                }
                else
                {
                    s.IsReadOnly = true;
                }
            }
        }

        bool _canControlProfile;
        public bool CanControlProfile
        {
            get
            {
                return _canControlProfile;
            }
            set
            {
                SetProperty(ref _canControlProfile, value, "CanControlProfile");
            }
        }
     

        private void IniPIDSegments(int pidSegmentTotal=20)
        {
            
            if (PidRampSoak.PidSegments.Count >= pidSegmentTotal)
            {
                return;
            }
            // With 5 existing segments and the default total of 20, 15 blank segments are
            // appended; at 20 or more, nothing is added.
            var left = pidSegmentTotal - PidRampSoak.PidSegments.Count;
            for (int i = 0; i < left; i++)
            {
                PidSegment r = new PidSegment();
                PidRampSoak.PidSegments.Add(r);
            }

        }

        /// <summary>
        /// Get if auto tuning running
        /// </summary>
        private void ReadLoopStatus()
        {
            ushort status;
            // Register +23 holds the loop state.
            _dvm.Proxy.Read<int, ushort>(23 + _pidBase, out status);
            _loopStatus = (LoopStates)status;
        }

        private void UpdateAutotuneControl()
        {
            ushort x;
            // Register +22 holds the autotune control value that TuningFunc and the timer compare
            // with 0 and 1.
            _dvm.Proxy.Read<int, ushort>(22 + _pidBase, out x);
            AutotuneControl = x;
        }

        private void WriteAutotuneControl(bool enabled)
        {
            ushort u = (ushort)(enabled ? 1 : 0);
            _dvm.Proxy.Write<int, ushort>(22 + _pidBase, u);
            // The property is set from the value written, not read back from the device.
            AutotuneControl = u;
        }

        /// <summary>
        /// Only these three stages count as tuning in progress; any other loop state counts as
        /// idle.
        /// </summary>
        private bool AutoRunLoopStatus(LoopStates state) =>
            state == LoopStates.Autotune_Stage1 || state == LoopStates.Autotune_Stage2 || state == LoopStates.Autotune_Stage3;


        private void RetrieveGeneral()
        {
            ushort cva;

            float deadband = 0f;
            // General settings use these offsets: +1 action, +2 method, +6 deadband (float), +26
            // mode, +20 cycle time (float) and +3 segment count. ApplyGeneral writes back to the
            // same offsets.
            _dvm.Proxy.Read<int, ushort>(1 + _pidBase, out cva);
            PidGeneral.ControlAction = (ControlActions)cva;

            _dvm.Proxy.Read<int, ushort>(2 + _pidBase, out cva);
            PidGeneral.ControlMethod = (ControlMethods)cva;

            _dvm.Proxy.Read<int, float>(6 + _pidBase, out deadband);
            PidGeneral.DeadBand = deadband;

            _dvm.Proxy.Read<int, ushort>(26 + _pidBase, out cva);
            PidGeneral.ControlMode = (ControlModes)cva;

            float ct;
            _dvm.Proxy.Read<int, float>(20 + _pidBase, out ct);
            PidGeneral.CycleTime = ct;

            _dvm.Proxy.Read<int, ushort>(3 + _pidBase, out cva);
            // The same +3 register also sets the segment count read by RetriveRampSoakConfig.
            PidGeneral.NumberSegments = cva;
        }

        /// <summary>
        /// retrieve PID info from device
        /// </summary>
        private void RetrievePID()
        {
            float v = 0f;
            _dvm.Proxy.Read<int, float>(12 + _pidBase, out v);
            PidTuning.ProportionalGain = v;

            _dvm.Proxy.Read<int, float>(14 + _pidBase, out v);
            PidTuning.IntegralGain = v;

            _dvm.Proxy.Read<int, float>(16 + _pidBase, out v);
            PidTuning.DerivativeGain = v;

            _dvm.Proxy.Read<int, float>(24 + _pidBase, out v);
            PidTuning.AutotuneSetPoint = v;

            _dvm.Proxy.Read<int, float>(8 + _pidBase, out v);
            PidTuning.ControlSetPoint = v;
        }

        private void RetriveRampSoakConfig()
        {
            float v = 0f;
            ushort x = 0;

            // The count from +3 drives how many segments are read. Each segment spans
            // SizeOfSegment registers, with setpoint at +0, slope at +2 and time at +4; for
            // example, segment 2 starts at _segBase + 2 * SizeOfSegment.
            _dvm.Proxy.Read<int, ushort>(3 + _pidBase, out x);
            PidRampSoak.NumSegement = x;

            // Replaces the collection the constructor created, so any earlier items are dropped.
            PidRampSoak.PidSegments = new ObservableCollection<PidSegment>();

            for (int j = 0; j < PidRampSoak.NumSegement; j++)
            {
                PidSegment r = new PidSegment();
                _dvm.Proxy.Read<int, float>(_segBase + j * CN6xxDef.SizeOfSegment, out v);
                r.SetPoint = v;
                _dvm.Proxy.Read<int, float>(_segBase + j * CN6xxDef.SizeOfSegment + 2, out v);
                r.Slope = v;
                _dvm.Proxy.Read<int, float>(_segBase + j * CN6xxDef.SizeOfSegment + 4, out v);
                r.Time = v;
                r.IsReadOnly = false;

                PidRampSoak.PidSegments.Add(r);
            }
            if (PidRampSoak.PidSegments.Count > 0)
            {
                // Register +4 is treated as the index of the current segment. When it is at or
                // past the count, such as index 7 with 5 segments, CurrentSegment becomes a new
                // copy of the last segment rather than the item in the list.
                _dvm.Proxy.Read<int, ushort>(4 + _pidBase, out x);
                if (PidRampSoak.PidSegments.Count <= x)
                {
                    PidRampSoak.CurrentSegment = PidRampSoak.PidSegments.Select(ss => new PidSegment() { ID = ss.ID, SetPoint = ss.SetPoint, Slope = ss.Slope, Time = ss.Time, IsReadOnly = ss.IsReadOnly }).LastOrDefault<PidSegment>();
                    x = (ushort)(PidRampSoak.PidSegments.Count - 1);
                }
                else
                {
                    PidRampSoak.CurrentSegment = PidRampSoak.PidSegments[x];
                }

                _dvm.Proxy.Read<int, ushort>(5 + _pidBase, out x);
            }
        }

        async void ApplyGeneral()
        {
            // The writes run on the thread pool while the caller continues without waiting.
            await Task.Run(() =>
            {
                _dvm.Proxy.Write<int, ushort>(1 + _pidBase, (ushort)PidGeneral.ControlAction);
                _dvm.Proxy.Write<int, ushort>(2 + _pidBase, (ushort)PidGeneral.ControlMethod);
                _dvm.Proxy.Write<int, ushort>(26 + _pidBase, (ushort)PidGeneral.ControlMode);
                _dvm.Proxy.Write<int, float>(6 + _pidBase, (float)PidGeneral.DeadBand);
                _dvm.Proxy.Write<int, float>(20 + _pidBase, (float)(PidGeneral.CycleTime));
                _dvm.Proxy.Write<int, ushort>(3 + _pidBase, (ushort)PidGeneral.NumberSegments);
            });
        }

        async void AppyPIDRampSoak()
        {
            await Task.Run(() =>
            {
                // Writes segments up to the smaller of NumberSegments and the list size; with
                // NumberSegments 5 and 20 items, segments 0 to 4 are sent.
                _dvm.Proxy.Write<int, ushort>(3 + _pidBase, (ushort)PidGeneral.NumberSegments);
                for (int i = 0; i < PidGeneral.NumberSegments && i < PidRampSoak.PidSegments.Count; i++)
                {
                    _dvm.Proxy.Write<int, float>(_segBase + i * CN6xxDef.SizeOfSegment, PidRampSoak.PidSegments[i].SetPoint);
                    _dvm.Proxy.Write<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 2, PidRampSoak.PidSegments[i].Slope);
                    _dvm.Proxy.Write<int, float>(_segBase + i * CN6xxDef.SizeOfSegment + 4, PidRampSoak.PidSegments[i].Time);
                }
            });

        }

        async void ApplyPID()
        {
            await Task.Run(() =>
            {
                // Uses the same offsets that RetrievePID reads: +12, +14 and +16 for the gains,
                // +24 for the autotune setpoint and +8 for the control setpoint.
                _dvm.Proxy.Write<int, float>(12 + _pidBase,(float) PidTuning.ProportionalGain);
                _dvm.Proxy.Write<int, float>(14 + _pidBase, (float)PidTuning.IntegralGain);
                _dvm.Proxy.Write<int, float>(16 + _pidBase, (float)PidTuning.DerivativeGain);
                _dvm.Proxy.Write<int, float>(24 + _pidBase, (float)PidTuning.AutotuneSetPoint);
                _dvm.Proxy.Write<int, float>(8 + _pidBase, (float)PidTuning.ControlSetPoint);
            });
        }


        public void Dispose()
        {
            // Disposing the timer stops further polling. CN6xxPIDWindow calls this on button close
            // and on unload.
            _timer.Dispose();
        }
    }
}
