// Function blocks of the Smart Sensor program: the base of the archive's Control/Math/MinMax/Transfer blocks and
// the alarm block, as ProgramManager, ImportExport and the editors use them.
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System.Collections.Generic;
using System.Linq;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// A block of the device program: WordCount 32-bit words from 0xF200 on (word 0: bit 0 enable, bits 1-4 type,
    /// bits 8-13 input), whose thresholds point at user parameters (pointer 16 + k = user parameter k).
    /// </summary>
    public class FunctionBlockBase : ViewModel, IFunctionBlock
    {
        public FunctionBlockBase()
        {
        }

        public FunctionBlockBase(SmartSensor_BlockType type, int wordCount)
        {
            FunctionType = type;
            WordCount = wordCount;
        }

        public SmartSensor_BlockType FunctionType { get; set; }

        public int WordCount { get; protected set; }

        public int BlockInputIndex { get; set; }

        public virtual int BlockOutputIndex { get; set; } = -1;

        public int FunctionBaseRegister { get; set; }

        public IList<uint> FunctionWordList { get; set; } = new List<uint>();

        public IList<UserParameter> ParameterList { get; set; } = new List<UserParameter>();

        public bool Enabled
        {
            // Null-safe: a missing or empty word list counts as disabled. Otherwise bit 0 of word
            // 0 decides.
            get { return FunctionWordList?.Count > 0 && (FunctionWordList[0] & 1u) != 0; }
        }

        public bool FunctionBlockDefined
        {
            // True only when exactly WordCount words are loaded; a missing list gives false.
            get { return FunctionWordList?.Count == WordCount; }
        }

        public virtual bool PopulateFunctionBlock(IList<uint> wordList, IList<UserParameter> parameterList)
        {
            ParameterList = parameterList;
            // Appends rather than replaces, so calling this on a block that already has words
            // makes the list longer than WordCount.
            FunctionWordList.AddRange(wordList);
            return true;
        }

        /// <summary>
        /// Writes the words at registerBase, registerBase + 2, ...; returns the register of the last word.
        /// </summary>
        public virtual int WriteFunctionBlock(DeviceViewModel deviceModel, int registerBase)
        {
            // Each 32-bit word takes two 16-bit registers. For example, base 100 with two words
            // writes to 100 and 102 and returns 102. An empty list writes nothing and returns the
            // base unchanged.
            for (int i = 0; i < FunctionWordList.Count; i++)
            {
                if (i > 0)
                    registerBase += 2;
                deviceModel.Proxy.Write<int, uint>(registerBase, FunctionWordList[i]);
            }
            return registerBase;
        }

        public virtual void UpdateWordList(bool reset)
        {
            if (reset)
                FunctionWordList.Clear();
        }

        public virtual void UpdateParameters(bool reset)
        {
            if (reset)
                ParameterList = SmartSensorFunctionHelper.CreateUserParameterList();
        }

        public virtual bool FunctionBlockMatched(int sensorIndex)
        {
            // Compares the input field in bits 8-13 of word 0. For example, word 0 = 0x0201 is
            // input 2, enabled.
            return FunctionWordList.Count > 0 && ((FunctionWordList[0] & 0x3F00) >> 8) == sensorIndex;
        }

        public virtual IList<int> FunctionBlockParameterPositions()
        {
            return new List<int>();
        }

        internal virtual void ReadBlock()
        {
        }

        internal virtual void ReadBlockParameters()
        {
        }

        internal virtual void SetBlockVariablesPosition()
        {
        }

        /// <summary>
        /// The first free user parameter (value NaN), or -1 when all are used.
        /// </summary>
        internal virtual int NextToUseParameters()
        {
            // A NaN value marks a user parameter as free; SetThreshold fills the first free one it
            // finds.
            for (int k = 0; k < ParameterList.Count; k++)
            {
                if (float.IsNaN(ParameterList[k].Value))
                    return k;
            }
            return -1;
        }

        internal virtual void ResetBlock()
        {
        }
    }

    /// <summary>
    /// An alarm on one sensor: word 0 = enable, mode (SmartSensor_AlarmBlock_Controls) and source sensor; word 1 = the
    /// low and high threshold pointers and the output it switches (8 + output index, bit 31 = output used).
    /// </summary>
    public class AlarmFunctionBlock : FunctionBlockBase
    {
        private SensorConfigureViewModel _scvm;
        private uint[] _savedWords;
        private string _name;
        private float _low;
        private float _high;
        private int _selectedAlarmTypeIndex;
        private string _selectedOutput = NoOutput;
        internal ObjectCodeName<SmartSensorAlarmType> _selectedAlarmType;
        /// <summary>
        /// Output indexes taken by other blocks, filled in from outside; Outputs leaves these out.
        /// </summary>
        internal IList<int> usedOutputs = new List<int>();
        private const string NoOutput = "None";

        public AlarmFunctionBlock() : base(SmartSensor_BlockType.ALARM, 2)
        {
            // -1 means the threshold does not yet point at any user parameter. SetThreshold takes
            // a free one on the first assignment.
            LowPos = -1;
            HighPos = -1;
            _selectedAlarmType = AlarmTypes[0];
        }

        public static AlarmFunctionBlock CreateFromBase(IFunctionBlock block, IList<UserParameter> parameterList, SensorConfigureViewModel configurableVM)
        {
            // The view model is needed later for the output count, the selected sensor and unit
            // conversion.
            var target = new AlarmFunctionBlock { _scvm = configurableVM };
            if (block != null)
            {
                target.FunctionBaseRegister = block.FunctionBaseRegister;
                target.FunctionWordList = new List<uint>(block.FunctionWordList);
                // Saved copy of the original words, so ResetBlock can undo later edits.
                target._savedWords = block.FunctionWordList.ToArray();
            }
            // The explicit list wins; otherwise the source block's list is used, and failing both
            // a fresh list.
            target.ParameterList = parameterList ?? block?.ParameterList ?? SmartSensorFunctionHelper.CreateUserParameterList();
            return target;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        internal int LowPos { get; set; }

        internal int HighPos { get; set; }

        public int SensorIndex
        {
            get { return FunctionWordList.Count > 0 ? (int)((FunctionWordList[0] & 0x3F00) >> 8) : -1; }
        }

        public bool AlarmEnabled
        {
            get { return Enabled; }
            set
            {
                if (FunctionWordList.Count == 0)
                    return;
                // Only bit 0 changes. Nothing is written to the device here; the word list is
                // written later through WriteFunctionBlock.
                FunctionWordList[0] = value ? FunctionWordList[0] | 1u : FunctionWordList[0] & ~1u;
                OnPropertyChanged();
            }
        }

        public List<ObjectCodeName<SmartSensorAlarmType>> AlarmTypes { get; } = new List<ObjectCodeName<SmartSensorAlarmType>>
        {
            new ObjectCodeName<SmartSensorAlarmType> { Code = SmartSensorAlarmType.ALARM_HIGH, Name = "High" },
            new ObjectCodeName<SmartSensorAlarmType> { Code = SmartSensorAlarmType.ALARM_LOW, Name = "Low" },
            new ObjectCodeName<SmartSensorAlarmType> { Code = SmartSensorAlarmType.ALARM_HIGH_LOW, Name = "High/Low" },
            new ObjectCodeName<SmartSensorAlarmType> { Code = SmartSensorAlarmType.ALARM_BAND, Name = "Band" }
        };

        /// <summary>
        /// High, Low, High/Low or Band: the mode bits 5-6 of word 0; takes the thresholds the mode needs.
        /// </summary>
        public int SelectedAlarmTypeIndex
        {
            get { return _selectedAlarmTypeIndex; }
            set
            {
                SetProperty(ref _selectedAlarmTypeIndex, value);
                _selectedAlarmType = AlarmTypes[value];
                if (FunctionWordList.Count < WordCount)
                    return;
                // The index goes into bits 5 and up after the bits covered by BAND_MODE are
                // cleared; for example, index 3 gives 0x60. _selectedAlarmType is set first, so
                // FirstBlockParameterValidated sees the new HasLow and HasHigh.
                FunctionWordList[0] = (FunctionWordList[0] & ~(uint)SmartSensor_AlarmBlock_Controls.BAND_MODE) | ((uint)value << 5);
                FirstBlockParameterValidated();
            }
        }

        public bool HasLow
        {
            get { return _selectedAlarmType.Code != SmartSensorAlarmType.ALARM_HIGH; }
        }

        public bool HasHigh
        {
            get { return _selectedAlarmType.Code != SmartSensorAlarmType.ALARM_LOW; }
        }

        public float Low
        {
            get { return _low; }
            set
            {
                SetProperty(ref _low, value);
                // The field changes first, then the threshold pointer is stored in word 1: Low at
                // shift 0, High at shift 8.
                LowPos = SetThreshold(LowPos, value, "Low", 0);
            }
        }

        public float High
        {
            get { return _high; }
            set
            {
                SetProperty(ref _high, value);
                HighPos = SetThreshold(HighPos, value, "High", 8);
            }
        }

        /// <summary>
        /// "None" or an output not used by a control.
        /// </summary>
        public IList<string> Outputs
        {
            get
            {
                var list = new List<string> { NoOutput };
                int count = _scvm?.DeviceVM?.NumOutputs ?? 0;
                for (int i = 0; i < count; i++)
                {
                    // Keeps this block's own output listed even when it is in usedOutputs, so the
                    // current selection stays in the choices.
                    if (usedOutputs == null || !usedOutputs.Contains(i) || i == BlockOutputIndex)
                        list.Add("O" + (i + 1));
                }
                return list;
            }
        }

        public string SelectedOutput
        {
            get { return _selectedOutput; }
            set
            {
                SetProperty(ref _selectedOutput, value ?? NoOutput);
                if (FunctionWordList.Count < WordCount)
                    return;
                // Clears the old output field and enable bit first, so "None" or an unparsable
                // name leaves no output set.
                FunctionWordList[1] &= ~((uint)SmartSensor_AlarmBlock_Parameters.OUTPUT_MASK | (uint)SmartSensor_AlarmBlock_Parameters.OUTPUT_ENABLE);
                int output;
                if (_selectedOutput.StartsWith("O") && int.TryParse(_selectedOutput.Substring(1), out output))
                    FunctionWordList[1] |= (uint)(8 + output - 1) << 24 | (uint)SmartSensor_AlarmBlock_Parameters.OUTPUT_ENABLE;
            }
        }

        public override int BlockOutputIndex
        {
            get
            {
                if (FunctionWordList.Count < WordCount || (FunctionWordList[1] & (uint)SmartSensor_AlarmBlock_Parameters.OUTPUT_ENABLE) == 0)
                    return -1;
                // Takes bits 24-30 of word 1 and keeps their low two bits. For example, a stored
                // 10 (from "O3") gives index 2, shown as "O3" again.
                return (int)((FunctionWordList[1] >> 24) & 0x7F) & 0x3;
            }
        }

        /// <summary>
        /// A new alarm on the sensor selected in the Inputs screen: enabled, High, no output.
        /// </summary>
        internal void IniBlock(string name)
        {
            Name = name;
            int sensor = _scvm?.GetSensorIndex() ?? 0;
            // Word 0 holds enable bit 1 and the sensor in bits 8-13; word 1 starts with no
            // thresholds and no output. For example, sensor 2 gives 0x201.
            FunctionWordList = new List<uint> { 1u | (uint)(sensor << 8), 0u };
            _savedWords = null;
            LowPos = -1;
            HighPos = -1;
            // Setting the index writes mode 0 (High) into word 0 and allocates the High threshold
            // through FirstBlockParameterValidated.
            SelectedAlarmTypeIndex = 0;
            SelectedOutput = NoOutput;
        }

        /// <summary>
        /// Makes sure the thresholds the mode needs point at user parameters; false when the device has none left.
        /// </summary>
        internal bool FirstBlockParameterValidated()
        {
            // Re-assigning the current value makes the setter take a free user parameter for a
            // threshold that has no pointer yet.
            if (HasLow && LowPos < 0)
                Low = _low;
            if (HasHigh && HighPos < 0)
                High = _high;
            OnPropertyChanged(nameof(HasLow));
            OnPropertyChanged(nameof(HasHigh));
            return (!HasLow || LowPos >= 0) && (!HasHigh || HighPos >= 0);
        }

        public override IList<int> FunctionBlockParameterPositions()
        {
            var list = new List<int>();
            // Pointers of 16 or more name user parameter pointer - 16, which is the same as the
            // low four bits; lower pointers are not counted.
            if (HasLow && LowPos >= 16)
                list.Add(LowPos & 0xF);
            if (HasHigh && HighPos >= 16)
                list.Add(HighPos & 0xF);
            return list;
        }

        internal override void ReadBlock()
        {
            if (FunctionWordList.Count < WordCount)
                return;
            // Assigns the fields directly, so loading a block neither changes the words nor raises
            // notifications.
            _selectedAlarmTypeIndex = (int)((FunctionWordList[0] & (uint)SmartSensor_AlarmBlock_Controls.BAND_MODE) >> 5);
            _selectedAlarmType = AlarmTypes[_selectedAlarmTypeIndex];
            int output = BlockOutputIndex;
            _selectedOutput = output < 0 ? NoOutput : "O" + (output + 1);
        }

        internal override void ReadBlockParameters()
        {
            if (FunctionWordList.Count < WordCount)
                return;
            LowPos = (int)(FunctionWordList[1] & (uint)SmartSensor_AlarmBlock_Parameters.LOW_THRESHOLD_MASK);
            HighPos = (int)((FunctionWordList[1] & (uint)SmartSensor_AlarmBlock_Parameters.HIGH_THRESHOLD_MASK) >> 8);
            // A pointer below 16, or a threshold the mode does not use, counts as unset. For
            // example, pointer 19 reads user parameter 3 and converts it to the display unit.
            if (!HasLow || LowPos < 16)
                LowPos = -1;
            else
                _low = SmartSensorUIHelper.ConvertToDisplayUnit(Sensor, ParameterList[LowPos & 0xF].Value);
            if (!HasHigh || HighPos < 16)
                HighPos = -1;
            else
                _high = SmartSensorUIHelper.ConvertToDisplayUnit(Sensor, ParameterList[HighPos & 0xF].Value);
        }

        internal override void ResetBlock()
        {
            // Without saved words (a new block after IniBlock), there is nothing to restore and
            // the words stay as they are.
            if (_savedWords != null)
                FunctionWordList = new List<uint>(_savedWords);
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        private SensorViewModel Sensor
        {
            get
            {
                var sensors = (_scvm?.DeviceVM as SmartSensorDeviceViewModel)?.CurrentSensors;
                int index = SensorIndex;
                // Null when there is no device list or when the sensor index is -1 or outside the
                // list.
                return sensors != null && index >= 0 && index < sensors.Count ? sensors[index] : null;
            }
        }

        // Puts the value (in the device's unit) into the user parameter the pointer names, taking a free one first;
        // the pointer goes to bits shift..shift+6 of word 1. Returns the pointer (-1 when none is free).
        private int SetThreshold(int pos, float value, string prefix, int shift)
        {
            if (FunctionWordList.Count < WordCount || ParameterList == null)
                return pos;
            // A pointer below 16 means there is no parameter yet, so the first free one is taken.
            // For example, free 3 gives pointer 19 and a name such as "Low3_S1" for sensor index
            // 0.
            if (pos < 16)
            {
                int free = NextToUseParameters();
                if (free < 0)
                    return -1;
                pos = 16 + free;
            }
            int k = pos & 0xF;
            // Only the 8 bits at shift are replaced, so writing Low leaves High and the output
            // bits in word 1 untouched.
            FunctionWordList[1] = (FunctionWordList[1] & ~(0xFFu << shift)) | ((uint)pos << shift);
            string name = $"{prefix}{k}_S{SensorIndex + 1}";
            ParameterList[k] = new UserParameter
            {
                Name = name,
                DisplayName = name,
                Value = SmartSensorUIHelper.ConvertToStandardUnit(Sensor, value, true),
                ObjectIndex = k
            };
            return pos;
        }
    }
}
