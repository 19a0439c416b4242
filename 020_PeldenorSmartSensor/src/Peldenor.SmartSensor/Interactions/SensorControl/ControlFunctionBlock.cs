/*
 * Edits an ON/OFF control function block for one sensor output, keeping its settings packed in
 * three 32-bit words and in slots of a user-parameter list. Property setters, and the
 * DeadBandPercentP and DeadBandValue getters, write their bit fields straight into
 * FunctionWordList. After CreateFromBase attaches a block's words and parameters, ReadBlock and
 * ReadBlockParameters decode those words back into fields. IniBlock fills a new block with
 * defaults, ResetBlock restores the words captured at attach time, ReleaseBlock frees the
 * parameter slots, and WriteFunctionBlock sends the three words to the device.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;

namespace Peldenor.SmartSensor
{
    public class ControlFunctionBlock : FunctionBlockBase
    {
        /// <summary>
        /// Configure view model for the output; it supplies the output name and index, the device's
        /// sensors and the name given to new parameters.
        /// </summary>
        SensorConfigureViewModel _scvm;

        /// <summary>
        /// Copies of the three words taken in CreateFromBase, used by ResetBlock to undo edits.
        /// </summary>
        internal uint controlDWord0, controlDWord1, controlDWord2;

        DeviceControlMethod _controlMethod;
        bool _controlEnabled;

        string _selectedInput;
        float _setpoint;

        internal ObjectCodeName<DeviceControlAction> SelectedAction;

        int _selectedActionIndex;

        /// <summary>
        /// -1 means no parameter slot has been assigned yet; once assigned, the value is the slot
        /// index plus 16, the same number that is written into the word.
        /// </summary>
        private int _setpointPos = -1;
        private int _deadBandValuePos = -1;
        Parameter _deadBandPercentP;
        /// <summary>
        /// Dead-band parameters shown in the editor; IniBlock, ReadBlock or ReadBlockParameters
        /// create them through ParameterFactory.
        /// </summary>
        Parameter _deadBandValue;

        bool _isDeadBandValue = false;

        public DeviceControlMethod ControlMethod {
            set {
                SetProperty(ref _controlMethod, value, nameof(ControlMethod));
                // Both methods set bits 1 and 2 of word 0; Simple zeroes word 2, while
                // ByPassSetPoint sets bit 23 of word 2 and keeps its other bits.
                switch (value) {
                case DeviceControlMethod.Simple:
                    FunctionWordList[0] |= 6U; // bit 1:2
                    FunctionWordList[2] = 0;
                    break;
                case DeviceControlMethod.ByPassSetPoint:
                    FunctionWordList[0] |= 6U; // bit 1:2
                    FunctionWordList[2] |= 0x800000U;
                    break;
                }
            }
            get { return _controlMethod; }
        }

        public bool ControlEnabled {
            // The getter returns the base block's Enabled flag and stores it in the field, not the
            // value last set here; the setter only changes bit 0 of word 0.
            get { return _controlEnabled = Enabled; }
            set {
                SetProperty(ref _controlEnabled, value, nameof(ControlEnabled));
                if (value) {
                    FunctionWordList[0] |= 1U; // bit 0
                } else {
                    FunctionWordList[0] &= ~1U; // bit 0
                }
            }
        }

        public string Title {
            get {
              return "Define ON/OFF Control - " + OutputName;
            }
        }

        public string OutputName {
            get { return _scvm?.SelectedConfigurableViewModel.Name; }
        }

        public int OutputIndex {
            get { return _scvm.GetSensorIndex(); }
        }
        /// <summary>
        /// Reads the output from bits 24-30 of word 0 when its bit 31 (Heat) is set, otherwise from
        /// word 1 when its bit 31 (Cool) is set, and keeps only the low two bits of a positive
        /// result. Example: Heat on output 1 stores 8+1=9, and 9&amp;3 gives 1. The result is -1
        /// when neither flag is set or the list does not hold exactly WordCount words.
        /// </summary>
        public override int BlockOutputIndex {
            get {
                int blockOutputIndx = -1;
                if (FunctionWordList.Count == WordCount && FunctionWordList.Count > 2) {
                    if ((FunctionWordList[0] & 0x80000000U) != 0) {
                        blockOutputIndx = (int)(FunctionWordList[0] & 0x7F000000U) >> 24;
                    } else if ((FunctionWordList[1] & 0x80000000U) != 0) {
                        blockOutputIndx = (int)(FunctionWordList[1] & 0x7F000000U) >> 24;
                    }
                    if (blockOutputIndx > 0) {
                        blockOutputIndx &= 3;
                    }
                }
                return blockOutputIndx;
            }
        }

        public IList<string> Inputs {
            get {
                var currentSensors = (_scvm.DeviceVM as SmartSensorDeviceViewModel).CurrentSensors;
                // Null when the device has no sensor list yet.
                if (currentSensors == null) {
                    return null;
                }
                return currentSensors.Select(ss => ss.Name).ToList();
            }
        }

        public string SelectedInput {
            get { return _selectedInput; }
            set {
                SetProperty(ref _selectedInput, value, nameof(SelectedInput));
                // The input's position in Inputs goes into bits 8-14 of word 0, and bit 15 is set
                // to mark it; e.g. the third input gives 2<<8 = 0x200, plus 0x8000.
                BlockInputIndex = Inputs.IndexOf(_selectedInput);
                var selIdx = BlockInputIndex;
                FunctionWordList[0] &= ~0x7F00U;
                FunctionWordList[0] |= (uint)(selIdx << 8);
                FunctionWordList[0] |= 0x8000U;
            }
        }

        internal int SetpointPos
        {
            get { return _setpointPos; }
            set { _setpointPos = value; }
        }

        public float Setpoint {
            get { return _setpoint; }
            set {
                // With an empty parameter list the assignment is dropped entirely, including the
                // value itself.
                if (ParameterList.Count > 0) {
                    value = SmartSensorUIHelper.GetRoundedValue(GetCurrentSensor(), value);
                    SetProperty(ref _setpoint, value, nameof(Setpoint));

                    // Example: if NextToUseParameters returns 3, the position is 19, written as
                    // 19<<16 into bits 16-22 of word 0 with bit 23 set. Masking with 0xF gives
                    // slot 3 for the parameter, and adding 16 restores 19 for the next call. A
                    // slot already assigned is reused.
                    if (SetpointPos == -1) { SetpointPos = NextToUseParameters() + 16; }
                    FunctionWordList[0] &= ~0x7F0000U;
                    FunctionWordList[0] |= (uint)(SetpointPos << 16);
                    FunctionWordList[0] |= 0x800000U;
                    SetpointPos &= 0xF;

                    // The parameter holds the value in the sensor's standard unit, while _setpoint
                    // keeps the rounded display value.
                    var standardValue = ConvertToStandardUnitValue(Setpoint, _scvm, BlockInputIndex);
                    ParameterList[SetpointPos] = new UserParameter() {
                        Name = !string.IsNullOrEmpty(_scvm.Name) ? _scvm.Name : $"CSP{SetpointPos}_{OutputIndex}",
                        Value = standardValue,
                        ObjectIndex = SetpointPos,
                        DisplayName = $"SP{SetpointPos}_O{OutputIndex}"
                    };
                    SetpointPos += 16;
                }
            }
        }

        public ObservableCollection<ObjectCodeName<DeviceControlAction>> Actions {
            get { return SmartSensorUIHelper.CreateControlActions(); }
        }

        public int SelectedActionIndex {
            get { return _selectedActionIndex; }
            set {
                SetProperty(ref _selectedActionIndex, value, nameof(_selectedActionIndex));
                SelectedAction = Actions[value];

                // Heat puts 8 plus the output index in bits 24-30 of word 0, sets its bit 31 and
                // clears bit 31 of word 1; Cool does the same on word 1 and clears bit 31 of word
                // 0. Other actions leave both words unchanged.
                switch (SelectedAction.Code) {
                case DeviceControlAction.Heat:
                    FunctionWordList[0] &= ~0x7F000000U;
                    FunctionWordList[0] |= (uint)(8 + OutputIndex << 24);
                    FunctionWordList[0] |= 0x80000000U;
                    FunctionWordList[1] &= ~0x80000000U;
                    break;
                case DeviceControlAction.Cool:
                    FunctionWordList[1] &= ~0x7F000000U;
                    FunctionWordList[1] |= (uint)(8 + OutputIndex << 24);
                    FunctionWordList[1] |= 0x80000000U;
                    FunctionWordList[0] &= ~0x80000000U;
                    break;
                default:
                    break;
                }
            }
        }

        public Parameter DeadBandPercentP
        {
            get
            {
                // Reading this property also writes the block: the percentage times ten goes into
                // bits 0-6 of word 1, and bit 7 is cleared to select percent mode. Example: 2.5
                // gives 25, and the 12.7 maximum gives 127, the largest 7-bit value. The int cast
                // drops anything finer than tenths. This needs _deadBandPercentP, which IniBlock
                // always creates and ReadBlock creates only in percent mode.
                FunctionWordList[1] &= ~0x7FU;
                FunctionWordList[1] |= (uint)(int)(_deadBandPercentP.FormattedValue  * 10);
                FunctionWordList[1] &= ~0x80U;
                return _deadBandPercentP;
            }
         }

        internal int DeadBandValuePos
        {
            get { return _deadBandValuePos; }
            set { _deadBandValuePos = value; }
        }

        public Parameter DeadBandValue
        {
            get { 
                // Reading this property also writes the block. It assigns a parameter slot as
                // Setpoint does and stores the raw position (slot plus 16, e.g. 19) in bits 0-6 of
                // word 1, with bit 7 set for value mode. It then refreshes the slot with the value
                // converted to the standard unit as a relative amount.
                if (ParameterList.Count > 0) {
                    if (DeadBandValuePos == -1) { DeadBandValuePos = NextToUseParameters() + 16; }
                    FunctionWordList[1] &= ~0x7FU;
                    FunctionWordList[1] |= (uint)DeadBandValuePos;

                    FunctionWordList[1] |= 0x80U;
                    DeadBandValuePos &= 0xF;

                    var standardValue = ConvertToStandardUnitValue(_deadBandValue.FormattedValue, _scvm, BlockInputIndex, false);
                    ParameterList[DeadBandValuePos] = new UserParameter()
                    {
                        Name = !string.IsNullOrEmpty(_scvm.Name) ? _scvm.Name : $"CDBND{DeadBandValuePos}_{OutputIndex}",
                        Value = standardValue,
                        ObjectIndex = DeadBandValuePos,
                        DisplayName = $"DBND{DeadBandValuePos}_O{OutputIndex}"
                    };
                    DeadBandValuePos += 16;
                }
                return _deadBandValue; 
            }
        }

        public bool IsDeadBandValue {
            get {
                // A block with fewer than three words is treated as using an absolute dead-band
                // value; otherwise bit 7 of word 1 decides.
                if (FunctionWordList?.Count < 3)
                {
                    return _isDeadBandValue = true;
                }
                return _isDeadBandValue = (FunctionWordList[1] & 0x80U) != 0;
            }
            set {
                SetProperty(ref _isDeadBandValue, value, nameof(IsDeadBandValue));
                if (value) {
                    FunctionWordList[1] |= 0x80U;
                } else {
                    FunctionWordList[1] &= ~0x80U;
                }
            }
        }

        /// <summary>
        /// The 3 matches the three words that the other members index.
        /// </summary>
        public ControlFunctionBlock() : base(SmartSensor_BlockType.CONTROL, 3) {
            FunctionType = SmartSensor_BlockType.CONTROL;
        }

        public static ControlFunctionBlock CreateFromBase(IFunctionBlock block, SensorConfigureViewModel configurableVM)
        {
            var controlFunctionBlock = new ControlFunctionBlock() { _scvm = configurableVM };

            controlFunctionBlock.FunctionWordList = block?.FunctionWordList;
            controlFunctionBlock.ParameterList = block?.ParameterList;
            
            // Each snapshot defaults to 0 for a missing word.
            controlFunctionBlock.controlDWord0 = block.FunctionWordList?.Count > 0 ? block?.FunctionWordList[0] ?? 0 : 0;
            controlFunctionBlock.controlDWord1 = block.FunctionWordList?.Count > 1 ? block?.FunctionWordList[1] ?? 0 : 0;
            controlFunctionBlock.controlDWord2 = block.FunctionWordList?.Count > 2 ? block?.FunctionWordList[2] ?? 0 : 0;

            // A block without three words is replaced by three zero words, so indexing words 0 to
            // 2 later cannot run past the end.
            if (controlFunctionBlock.FunctionWordList.Count < 3) {
                controlFunctionBlock.FunctionWordList.Clear();
                controlFunctionBlock.FunctionWordList.Add(0x0);
                controlFunctionBlock.FunctionWordList.Add(0x0);
                controlFunctionBlock.FunctionWordList.Add(0x0);
            }
            return controlFunctionBlock;
        }

        internal void IniBlock(string name)
        {
            // Order matters: SelectedInput must be set before Setpoint, because Setpoint's
            // rounding and unit conversion find the sensor through the selected input. Inputs must
            // hold at least one sensor.
            ControlMethod = DeviceControlMethod.Simple;
            ControlEnabled = true;

            SelectedInput = Inputs[0];

            SelectedActionIndex = 0;

            Setpoint = 0f;

            var step = SmartSensorUIHelper.GetUserParameterStep(GetCurrentSensor().ipsoPrecision);

            // The percent parameter is limited to 0 to 12.7, which fits the 7-bit field that
            // stores it times ten.
            _deadBandPercentP = ParameterFactory.Create("DeadBandPercentP", "DeadBandPercentP", 0, 0, 12.7f, step);
            _deadBandValue = ParameterFactory.Create("DeadBandValue", nameof(DeadBandValue), 0, 0, float.MaxValue, step);
        }

        public void ReleaseBlock() {
            // Each assigned slot goes back to a placeholder named by its index with a NaN value;
            // then the words are emptied, so the block encodes nothing afterwards.
            if (SetpointPos != -1) {
                int pIndex = SetpointPos & 0xF;
                ParameterList[SetpointPos & 0xF] = new UserParameter() { Name = "P" + pIndex.ToParameterIndex(), DisplayName = "P" + pIndex.ToParameterIndex(), Value = Single.NaN, ObjectIndex = pIndex };
            }
            if (DeadBandValuePos != -1) {
                int pIndex = DeadBandValuePos & 0xF;
                ParameterList[DeadBandValuePos & 0xF] = new UserParameter() { Name = "P" + pIndex.ToParameterIndex(), DisplayName = "P" + pIndex.ToParameterIndex(), Value = Single.NaN, ObjectIndex = pIndex };
            }
            FunctionWordList.Clear();
        }

        public override bool PopulateFunctionBlock(IList<uint> wordList, IList<UserParameter> parameterList)
        {
            ParameterList = parameterList;
            // Words are appended to the current list, so the list must be empty first for words 0
            // to 2 to line up.
            FunctionWordList.AddRange(wordList);
            return true;
        }

        internal override void ReadBlockParameters()
        {
            // Positions must be decoded first, because the slot indexes below come from them.
            SetBlockVariablesPosition();

            var pIdx = -1;
            pIdx = (SetpointPos & 0xF);
            _setpoint = ParameterList[pIdx].Value;
            var vm = GetCurrentSensor();

            // The stored setpoint is in standard units and is converted back as an absolute value;
            // the dead band below is converted as a relative amount.
            _setpoint = (SmartSensorUIHelper.ConvertToDisplayUnit(vm, _setpoint, true));

            if (IsDeadBandValue) {
                pIdx = (DeadBandValuePos & 0xF);
                float deadBandValue = ParameterList[pIdx].Value;
                deadBandValue = (SmartSensorUIHelper.ConvertToDisplayUnit(vm, deadBandValue, false));

                var step = SmartSensorUIHelper.GetUserParameterStep(vm.ipsoPrecision);
                _deadBandValue = ParameterFactory.Create(nameof(DeadBandValue), nameof(DeadBandValue), deadBandValue, 0, float.MaxValue, step);
            } else {
                var step = SmartSensorUIHelper.GetUserParameterStep(vm.ipsoPrecision);
                _deadBandValue = ParameterFactory.Create(nameof(DeadBandValue), nameof(DeadBandValue), 0, 0, float.MaxValue, step);
            }
        }

        internal override void ReadBlock()
        {
            _controlEnabled = (FunctionWordList[0] & 1U) != 0;
            // Assigning ControlMethod runs its setter, which also ORs bits 1 and 2 into word 0.
            ControlMethod = (FunctionWordList.Count > 2 && FunctionWordList[2] == 0) ? DeviceControlMethod.Simple : DeviceControlMethod.ByPassSetPoint;

            // Index 0 (Heat) when only word 0 has bit 31 set, 1 (Cool) when only word 1 has it,
            // and 0 otherwise; the assignment rewrites the output bits through the setter.
            SelectedActionIndex = ((FunctionWordList[0] & 0x80000000U) != 0 && (FunctionWordList[1] & 0x80000000U) == 0) ? 0 :
                                ((FunctionWordList[0] & 0x80000000U) == 0 && (FunctionWordList[1] & 0x80000000U) != 0) ? 1 : 0;
            
            if (!IsDeadBandValue)
            {
                // Example: a field value of 25 gives 2.5 percent.
                var dbPercP = (float)(FunctionWordList[1] & 0x7FU);
                dbPercP = (float)Math.Round(dbPercP / 10f, 1);

                var ipsoPrecision = GetCurrentSensor().ipsoPrecision;
                var step = SmartSensorUIHelper.GetUserParameterStep(ipsoPrecision);
                _deadBandPercentP = ParameterFactory.Create("DeadBandPercentP", "DeadBandPercentP", dbPercP, 0, 12.7f, step);
            }
        }

        internal override void SetBlockVariablesPosition()
        {
            if (FunctionWordList?.Count < 2) { return; }

            int blockOutputIndx = -1;
            // Bits 8-14 of word 0 hold the input index, cut to two bits; an index past the end of
            // Inputs falls back to the first input, and assigning SelectedInput re-encodes the
            // field.
            blockOutputIndx = (int)(FunctionWordList[0] & 0x7F00U) >> 8;
            blockOutputIndx &= 3;

            SelectedInput = Inputs.Count <= blockOutputIndx ? Inputs[0] : Inputs[blockOutputIndx];
            // The setpoint position keeps its +16 offset here; readers mask it with 0xF to get the
            // slot.
            SetpointPos = (int)(FunctionWordList[0] & 0x7F0000U) >> 16;
            if (IsDeadBandValue) {
                DeadBandValuePos = (int)(FunctionWordList[1] & 0x7FU);
            }
        }

        internal override int NextToUseParameters()
        {
            int next = base.NextToUseParameters();
            return next;
        }

        internal float ConvertToStandardUnitValue(float value, SensorConfigureViewModel vm, int sensorIndex, bool isAbsolute=true)
        {
            var retVal = value;
            // A sensor that is not a SensorViewModel leaves the value unconverted.
            var currentSensor = (vm.DeviceVM as SmartSensorDeviceViewModel).CurrentSensors[sensorIndex] as SensorViewModel;
            if (currentSensor != null) {
                retVal = SmartSensorUIHelper.ConvertToStandardUnit(currentSensor, retVal, isAbsolute);
            }
            return retVal;
        }

        internal override void ResetBlock()
        {
            // Restores the words captured by CreateFromBase, undoing every edit made since then.
            FunctionWordList[0] = controlDWord0;
            FunctionWordList[1] = controlDWord1;
            FunctionWordList[2] = controlDWord2;
        }

        public override int WriteFunctionBlock(DeviceViewModel deviceModel, int fbRegisterBase)
        {
            // Each word takes two registers: with a base of 100 the words go to 100, 102 and 104,
            // and 104, the address of the last word, is returned.
            deviceModel.Proxy.Write(fbRegisterBase, FunctionWordList?[0]);
            fbRegisterBase += 2;
            deviceModel.Proxy.Write(fbRegisterBase, FunctionWordList?[1]);
            fbRegisterBase += 2;
            deviceModel.Proxy.Write(fbRegisterBase, FunctionWordList?[2]);
            return fbRegisterBase;
        }

        public override string ToString()
        {
            // A block whose word count differs from WordCount is shown as INVALID instead of as
            // its words.
            if (FunctionWordList.Count == WordCount)
            {
                return $"Control(0x{FunctionWordList[0]:X8})[{Convert.ToString(FunctionWordList[0], 2)}]; BP1(0x{FunctionWordList[1]:X8})[{Convert.ToString(FunctionWordList[1], 2)}]; BP2(0x{FunctionWordList[2]:X8})[{Convert.ToString(FunctionWordList[2], 2)}];";
            }
            else
            {
                return $"{FunctionType} - {WordCount}: INVALID";
            }
       }

        private SensorViewModel GetCurrentSensor()
        {
          // The sensor is looked up by the selected input's position in Inputs.
          return (_scvm.DeviceVM as SmartSensorDeviceViewModel)?.CurrentSensors?[Inputs.IndexOf(SelectedInput)];
        }
    }
}
