/*
 * Drives the alarm editing window for one sensor of a smart sensor device. The constructor loads
 * the device's alarm blocks into DeviceAlarms and the current sensor's alarm blocks into Alarms.
 * The selected alarm's user parameter list is rebuilt by merging the parameters of this sensor's
 * alarms with those of other sensors' alarms. Adding and deleting keep the Alarm_N names in
 * sequence. Saving hands the edited alarms, plus the other sensors' unchanged alarms, to the
 * caller's callback. Closing without saving resets the edited alarms before calling the close
 * callback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;

namespace Peldenor.Configuration.SmartSensor
{

    public class SensorAlarmWindowViewModel: FunctionViewModelBase
    {
        private SensorConfigureViewModel _scvm;
        /// <summary>
        /// Compared with each block's SensorIndex to tell this sensor's alarms apart from other
        /// sensors' alarms in DeviceAlarms.
        /// </summary>
        private int _sensorIndex;
        private System.Action CloseIt;
        private System.Action<IList<IFunctionBlock>> OnSaveAlarms;
        /// <summary>
        /// SaveAlarms sets this before it calls AddFunction and Close. It lets AddFunction drop an
        /// empty pending alarm, and it stops Close from resetting the alarms.
        /// </summary>
        private bool _saveCalled;
        private bool _editorEnabled = true;
        public bool EditorEnabled
        {
            get
            {
                return _editorEnabled;
            }
            set
            {
                this.SetProperty(ref this._editorEnabled, value, "EditorEnabled");
            }
        }
        private bool _listUpdate;
        public bool ListUpdate
        {
            get
            {
                return _listUpdate;
            }

            set
            {
                SetProperty(ref _listUpdate, value, "ListUpdate");
            }
        }
        /// <summary>
        /// Alarm blocks of the device, including this sensor's. Entries with a different
        /// SensorIndex are merged into parameter lists and appended on save.
        /// </summary>
        private ObservableCollection<AlarmFunctionBlock> _deviceAlarms;
        public ObservableCollection<AlarmFunctionBlock>    DeviceAlarms
        {
            get
            {
                return _deviceAlarms;
            }

            set
            {
                SetProperty(ref _deviceAlarms, value, "DeviceAlarms");
            }
        }
        /// <summary>
        /// This sensor's alarms being edited. A block made by NewAlarm only gets here through
        /// AddFunction.
        /// </summary>
        private ObservableCollection<AlarmFunctionBlock> _alarms;

        public ObservableCollection<AlarmFunctionBlock> Alarms
        {
            get
            {
                return _alarms;
            }

            set
            {
                SetProperty(ref _alarms, value, "Alarms");
            }
        }
        private AlarmFunctionBlock _selectedAlarmFunctionBlock;
        public AlarmFunctionBlock SelectedAlarmFunctionBlock
        {
            get
            {
                return _selectedAlarmFunctionBlock;
            }
            // The backing field is set before the rebuild. The combined list therefore keeps the
            // new selection's own SP and DBND entries, and it only replaces the list when Alarms
            // is not empty.
            set
            {
                SetProperty(ref _selectedAlarmFunctionBlock, value, "SelectedAlarmFunctionBlock");
                if (value != null)
                {
                    if (Alarms.Count > 0)
                    {
                        value.ParameterList = UserParametersCombined();
                    }
                }

            }
        }
        internal IList<int> UnavailableOutputs { get; set; }

        /// <summary>
        /// Expects the device's selected configuration view model to be a SensorConfigureViewModel.
        /// When this sensor has no alarms, NewAlarm leaves a pending block selected but outside
        /// Alarms, for AddFunction to add later.
        /// </summary>
        public SensorAlarmWindowViewModel(Peldenor.UISupport.DeviceViewModel dvm, IList<IFunctionBlock> functionBlocks,
            IList<IFunctionBlock> sensorAlarms, IList<UserParameter> availableParameterPositions,  IList<int> usedOutputs, System.Action closeCallback,
            System.Action<IList<IFunctionBlock>> functionCallback) : base(dvm)
        {
            OnSaveAlarms = functionCallback;
            CloseIt = closeCallback;
            _scvm = DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel;
            _sensorIndex = _scvm.GetSensorIndex();
            UnavailableOutputs = usedOutputs;
            Alarms = new ObservableCollection<AlarmFunctionBlock>();
            DeviceAlarms = new ObservableCollection<AlarmFunctionBlock>();
            PopulateSensorAlarms(functionBlocks, DeviceAlarms, availableParameterPositions);
            if (sensorAlarms?.Count > 0)
            {
                PopulateSensorAlarms(sensorAlarms, Alarms, availableParameterPositions);
                SelectedAlarmFunctionBlock = Alarms[0];
            }
            else
            {  
                NewAlarm(availableParameterPositions, UnavailableOutputs);  
            }

         
        }

        /// <summary>
        /// Keeps only ALARM blocks, converts each one and reads its state. Numbering counts only
        /// blocks that converted: with three blocks where the second converts to null, the names
        /// are Alarm_1 and Alarm_2.
        /// </summary>
        private void PopulateSensorAlarms(IList<IFunctionBlock> blocks, IList<AlarmFunctionBlock> deviceAlarms, IList<UserParameter> deviceUserParameters)
        {
            int i = 0;

             _ = _scvm.SelectedConfigurableViewModel;
            foreach (var block in (from qq in blocks where qq.FunctionType.Equals(SmartSensor_BlockType.ALARM) select qq).Select(ss => ss).ToList())
            {
                AlarmFunctionBlock alarmBlock = AlarmFunctionBlock.CreateFromBase(block, deviceUserParameters, DeviceVM.SelectedConfigurationViewModel as SensorConfigureViewModel);
                if (alarmBlock != null)
                {
                    alarmBlock.Name = string.Format("Alarm_{0}", ++i);
                    alarmBlock.usedOutputs = UnavailableOutputs;
                    alarmBlock.ReadBlock();
                    alarmBlock.ReadBlockParameters();
                    deviceAlarms.Add(alarmBlock);
                }
            }
        }

        public void AddFunction()
        {
           
            AlarmFunctionBlock alarm = null;
            if (Alarms.Count > 0)
            {
                var rec = UserParametersCombined();
                // A parameter whose Value is NaN counts as free storage. float.Equals, unlike ==,
                // is true for NaN. With no free entry the user is told storage is full and nothing
                // is added.
                if (rec.Where(qq => qq.Value.Equals(float.NaN)).ToList().Count == 0)
                {
                    System.Windows.MessageBox.Show("Device storage is exceeded.  No new control is allowed.  Please remove the unused controls if a new control is needed.", 
                        "NewAlarm", 
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                // With alarms already present, a fresh block is built from the combined list,
                // enabled, set to the first alarm type and appended.
                alarm = NewAlarm(rec, UnavailableOutputs);
              
                alarm.AlarmEnabled = true;
               alarm.SelectedAlarmTypeIndex = 0;
                Alarms.Add(alarm);
            }
            else
            {
                // With Alarms empty, the pending block selected by the constructor or
                // DeleteFunction is the one added, not a new one.
                var pList = SmartSensorFunctionHelper.CreateUserParameterList();

                alarm = SelectedAlarmFunctionBlock;

                // During a save, a pending block with no parameters is dropped without a message,
                // so SaveAlarms continues with no alarm for this sensor.
                if (alarm.ParameterList.Count == 0 && (_saveCalled))
                {
                    return;  // device could not support any more alarm
                }

                // Keeps the block's SP and DBND entries by ObjectIndex before other sensors'
                // alarms are merged in. It writes them back afterwards so that this block's own
                // setpoint and deadband win.
                foreach (var param in SelectedAlarmFunctionBlock.ParameterList.Where(qq => qq.FoundDisplayNamePrefixMatched("SP") || qq.FoundDisplayNamePrefixMatched("DBND")).Select(ss => ss).ToList())
                {
                    pList[param.ObjectIndex] = param;
                }

                EditorEnabled = true;
                foreach (var zone in (from qq in DeviceAlarms where qq.SensorIndex != _sensorIndex select qq).Select(ss => ss).ToList())
                {
                   SmartSensorFunctionHelper.UpdateUserParameters(alarm.ParameterList, zone);
                }

                foreach(var blockParam in pList.Where(qq => qq.FoundDisplayNamePrefixMatched("SP") || qq.FoundDisplayNamePrefixMatched("DBND")).Select(ss => ss).ToList())
                {
                    alarm.ParameterList[blockParam.ObjectIndex] = blockParam;
                }
                

                if (alarm.ParameterList.Where(qq => qq.Value.Equals(float.NaN)).ToList().Count == 0)
                {
                    System.Windows.MessageBox.Show("Device storage is exceeded.  No new control is allowed.  Please remove the unused controls if a new control is needed.", 
                        "NewAlarm", 
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                alarm.FirstBlockParameterValidated();     
                alarm.AlarmEnabled = true;       
                Alarms.Add(alarm);

            }
            
            ListUpdate = true;
        }



        public void DeleteFunction()
        {
            if (Alarms.Count == 0)
            {
                return;
            }

            // Rebuilds one parameter list from the remaining alarms, and every remaining alarm is
            // given that same list instance.
            Alarms.Remove(SelectedAlarmFunctionBlock);
            ListUpdate = true;
          

            var parameters = SmartSensorFunctionHelper.CreateUserParameterList();
            foreach (var alarm in Alarms)
            {
                SmartSensorFunctionHelper.UpdateUserParameters(parameters, alarm);
            }

            foreach (var item in Alarms)
            {
                item.ParameterList = parameters;
            }

            if (Alarms.Count > 0)
            {
                // Renumbers the names: deleting Alarm_2 of three leaves Alarm_1 and Alarm_2.
                // Selecting the last alarm rebuilds its list through the property setter.
                int i = 0;
                foreach (var zone in Alarms)
                {
                    zone.Name = string.Format("Alarm_{0}", ++i);
                }
                SelectedAlarmFunctionBlock = Alarms[Alarms.Count - 1];
            }
            else
            {
                // With no alarm left, a pending block is selected again and the editor stays
                // disabled until AddFunction enables it.
                NewAlarm(parameters, UnavailableOutputs);
                EditorEnabled = false;
            }
        }
        public void SaveAlarms()
        {
            _saveCalled = true;
            if (Alarms.Count == 0)
            {
                AddFunction();
            }
            // The callback gets this sensor's alarms followed by the other sensors' alarms from
            // DeviceAlarms. This sensor's blocks in DeviceAlarms are left out because Alarms
            // stands in for them.
            var otherSensorAlarms = (from qq in DeviceAlarms where qq.SensorIndex != _sensorIndex select qq).Select(ss => ss).ToList();
            Alarms.AddRange(otherSensorAlarms);
            OnSaveAlarms(Alarms.Cast<IFunctionBlock>().Select(v => v).ToList());
            Close();
        }

        public void Close()
        {
            // Closing without saving resets each of this sensor's alarms to discard edits.
            if (!_saveCalled)
            {
                foreach (var v in Alarms)
                {
                    v.ResetBlock();
                }
            }
            CloseIt();
        }

        /// <summary>
        /// Creates a block, names it after the next position in Alarms and selects it, but never
        /// adds it. When Alarms is not empty, the selection replaces the ParameterList set here
        /// with the combined list.
        /// </summary>
        private AlarmFunctionBlock NewAlarm(IList<UserParameter> sensorParameters = null, IList<int> unavailableOutput = null)
        {
            _ = _scvm.SelectedConfigurableViewModel;
            AlarmFunctionBlock alarm =  AlarmFunctionBlock.CreateFromBase(null, sensorParameters, _scvm);

            if (sensorParameters != null)
            {
                alarm.ParameterList = sensorParameters;
            }
            if (unavailableOutput != null)
            {
                alarm.usedOutputs = unavailableOutput;
             }
          
            alarm.IniBlock(string.Format("Alarm_{0}", Alarms.Count + 1));

            SelectedAlarmFunctionBlock = alarm;
            return alarm;
        }

        /// <summary>
        /// Starts from a fresh list and merges this sensor's alarms, then other sensors' alarms. It
        /// then restores the selected block's SP and DBND entries by ObjectIndex. It needs
        /// SelectedAlarmFunctionBlock to be set.
        /// </summary>
        private IList<UserParameter> UserParametersCombined()
        {
            var pList = SmartSensorFunctionHelper.CreateUserParameterList();

            foreach (var zone in Alarms)
            {
                 SmartSensorFunctionHelper.UpdateUserParameters(pList, zone);
            }

            foreach (var zone in (from qq in DeviceAlarms where qq.SensorIndex != _sensorIndex select qq).Select(ss => ss).ToList())
            {
                SmartSensorFunctionHelper.UpdateUserParameters(pList, zone);
            }

            foreach (var param in SelectedAlarmFunctionBlock.ParameterList.Where(qq => qq.FoundDisplayNamePrefixMatched("SP") || qq.FoundDisplayNamePrefixMatched("DBND")).Select(ss => ss).ToList())
            {
                pList[param.ObjectIndex] = param;
            }

            return pList;
        }

    }
}
