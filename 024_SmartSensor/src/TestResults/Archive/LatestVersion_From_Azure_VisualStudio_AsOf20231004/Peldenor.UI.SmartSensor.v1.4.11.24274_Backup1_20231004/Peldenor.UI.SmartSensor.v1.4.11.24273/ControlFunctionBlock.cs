using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// To define the Control Function Block
    /// </summary>
    public class ControlFunctionBlock:FunctionBlockBase
    {
        /// <summary>
        /// Three-word control block. Every setter below indexes FunctionWordList[0] to [2], so the
        /// list must hold at least three words before any of them runs.
        /// </summary>
        public ControlFunctionBlock()
            : base(SmartSensor_BlockType.CONTROL, 3)
        {
            this.FunctionType = SmartSensor_BlockType.CONTROL;
            
        }

        /// <summary>
        /// Create the control function block from the base.
        /// </summary>
        /// <param name="block">The base block.</param>
        /// <param name="configurableVM">The configurable vm.</param>
        /// <returns></returns>
        public static ControlFunctionBlock CreateFromBase(IFunctionBlock block, SensorConfigureViewModel configurableVM)
        {
            // The control DWord.
            ControlFunctionBlock target = new ControlFunctionBlock();
            target._scvm = configurableVM;

            target.FunctionWordList = block != null ? block.FunctionWordList : null;
            target.ParameterList = block != null ? block.ParameterList : null;

            // Snapshot of the incoming words for ResetBlock. A missing word reads as 0, so a
            // two-word list [a, b] gives a, b and 0.
            target.controlDWord0 = (uint)(block.FunctionWordList?.Count > 0 ? block?.FunctionWordList[0] : 0);
            target.controlDWord1 = (uint)(block.FunctionWordList?.Count > 1 ? block?.FunctionWordList[1] : 0);
            target.controlDWord2 = (uint)(block.FunctionWordList?.Count > 2 ? block?.FunctionWordList[2] : 0);

            // Just in case that block.FunctionWordList is empty.
            if (target.FunctionWordList.Count < 3)
            {
                // A short list is replaced by three zero words so indexes 0 to 2 stay valid. The
                // partial words are dropped here but survive in the controlDWord snapshot.
                target.FunctionWordList.Clear();
                target.FunctionWordList.Add(0u);
                target.FunctionWordList.Add(0u);
                target.FunctionWordList.Add(0u);
            }

            return target;
        }

        //Variables to track position stored.
        private int _setpointPos = -1;
        private int _deadBandValuePos = -1;
        private SensorConfigureViewModel _scvm;
        /// <summary>
        /// Set only by CreateFromBase and read back by ResetBlock.
        /// </summary>
        internal uint controlDWord0;
        internal uint controlDWord1;
        internal uint controlDWord2;

        /// <summary>
        /// The control method , Equal or Not equal
        /// </summary>
        public DeviceControlMethod ControlMethod
        {
            get
            {
                return _controlMethod;
            }

            set
            {
                this.SetProperty(ref this._controlMethod, value, "ControlMethod");
                // Equal sets bits 1 and 2 of word 0 and zeroes word 2. NotEquaL sets the same bits
                // plus bit 23 of word 2 and leaves the other bits of word 2 in place. ReadBlock
                // treats any nonzero word 2 as NotEquaL.
                switch (value)
                {
                    case DeviceControlMethod.Equal:
                        this.FunctionWordList[0] |= 6u;
                        this.FunctionWordList[2] = 0u;
                        break;

                    case DeviceControlMethod.NotEquaL:
                        this.FunctionWordList[0] |= 6u;
                        this.FunctionWordList[2] |= 0x800000u;
                        break;
                }
            }
        }

        private DeviceControlMethod _controlMethod;

        public bool ControlEnabled
        {
            get
            {
                // Reports the base Enabled flag rather than bit 0 of word 0, and copies it into
                // the backing field.
                return _controlEnabled = this.Enabled;
            }
            set
            {
                this.SetProperty(ref this._controlEnabled, value, "ControlEnabled");

                if (value)
                {
                    // Bit 0 of word 0 is the enable flag that ReadBlock reads back.
                    this.FunctionWordList[0] |= 1u;
                }
                else
                {
                    this.FunctionWordList[0] &= ~1u;
                }
            }
        }
        private bool _controlEnabled;

        /// <summary>
        /// The title for the Block
        /// </summary>
        public string Title
        {
            get
            {
                return "Define ON/OFF Control - " + this.OutputName;
            }
        }

        /// <summary>
        /// the Output name 
        /// </summary>
        public string OutputName
        {
            get
            {
                // Null when no configure view model was attached. Title then ends in "- ", because
                // concatenating null adds nothing.
                return _scvm?.SelectedConfigurableViewModel.Name;
            }
        }

        /// <summary>
        /// Gets the output index.
        /// </summary>
        /// <value>
        /// The output index.
        /// </value>
        public  int OutputIndex
        {
            get
            {
                return this._scvm.GetSensorIndex() ;
            }
        }

        /// <summary>
        /// Gets the block output index.
        ///     The index( 2bit 0~2 )is used to refcord the current control block DWords input, 
        ///     input index("0 ~2 means the input(S1 ~S3), 3 means “not selected”)
        /// </summary>
        /// <value>
        /// The block output index.
        /// </value>
        public override int BlockOutputIndex
        {
            get
            {
                // Returns -1 unless the list has exactly WordCount words, more than two, and bit
                // 31 of word 0 or word 1 flags the word that carries the output. Bits 24-30 hold 8
                // + output index, so the low two bits give the index: 0x09000000 gives 9, and 9 &
                // 3 = 1.
                int controlOutput = -1;
                if (this.FunctionWordList.Count == WordCount && this.FunctionWordList.Count > 2)
                {
                    if ((FunctionWordList[0] & 0x80000000u) > 0)
                    {
                        //Take the information from the first block.
                        controlOutput = ((int)FunctionWordList[0] & 0x7F000000) >> 24;
                    }
                    else if ((this.FunctionWordList[1] & 0x80000000u) > 0)
                    {
                        //Take the information from the second block.
                        controlOutput = ((int)this.FunctionWordList[1] & 0x7F000000) >> 24;
                    }
                    if (controlOutput > 0)
                    {
                        controlOutput = controlOutput & 0x3;
                    }
                }
                return controlOutput;
            }
        }

        /// <summary>
        /// The Inputs S1 ~ S3
        /// </summary>
        public IList<string> Inputs
        {
            get
            {
                // Names of the connected sensors. A name's position in this list is the input
                // index stored in bits 8-14 of word 0. A new list is built on every read, and null
                // comes back when no sensors are known.
                var allSensorsModule = (_scvm.DeviceVM as SmartSensorDeviceViewModel).CurrentSensors;

                if (allSensorsModule == null) return null;

                /* BUG#35927: SeriesX_UTPT0_2-015 : When more than 2 SVM was set in Analog Master, the output of Sensor was
                 * shifted. The SelectedInput and ControlOutput or BlockOutputIndex are by default, index of current/connected
                 * sensors. For example, when there are more than 2 SVM connected to AM, the output sensor name will be
                 * SeriesX_SVM100, SeriesX_SVM200 and SeriesX_SVM300 instead replacing with D1, D2 and D3. Since the output
                 * doesn't return to D1, D2 and D3. Therefore BlockInputIndex doesn't find in output sensor's output value.
                 * */
                return allSensorsModule.Select(ss => ss.Name).ToList();
            }
        }

        /// <summary>
        /// the selected input S1 ~ S3
        /// </summary>
        public string SelectedInput 
        {
            get
            {
                return _selectedInput;
            }

            set
            {
                this.SetProperty(ref this._selectedInput, value, "SelectedInput");

                // This position is also the sensor index used for unit conversion.
                this.BlockInputIndex = this.Inputs.IndexOf(_selectedInput);

                int index = this.BlockInputIndex;

                //Reset the control input S1\S2\S3 by clear Bit[8-14], then set Bit[8-14] and set BIT 15 to indicate the control is enabled.
                this.FunctionWordList[0] &= 0xFFFF80FFu;
                // Index 2 leaves 0x8200 in bits 8-15 (0x200 | 0x8000). SetBlockVariablesPosition
                // reads only the low two bits of that field back.
                this.FunctionWordList[0] |= (uint)(index << 8);
                this.FunctionWordList[0] |= 0x00008000u;
            }
        }

        private string _selectedInput;

        internal int SetpointPos
        {
            // -1 until a slot is taken. Otherwise it holds slot + 16, and the low four bits are
            // the parameter slot: slot 5 is kept as 21 (0x15), the 7-bit value placed in bits
            // 16-22 of word 0.
            get => _setpointPos;
            set
            {
                _setpointPos = value;
            }
        }

        /// <summary>
        /// The set point value that will be converted to its corresponding pointer value.
        /// </summary>
        public float Setpoint
        {
            get
            {
                return _setpoint;
            }

            set
            {
                // With an empty ParameterList the value is dropped, and neither the backing field
                // nor the words change.
                if (ParameterList.Count > 0)
                {
                    // Rounded to the current sensor's precision, so the stored value can differ
                    // from the one assigned. GetCurrentSensor needs SelectedInput set first.
                    value = SmartSensorUIHelper.GetRoundedValue(GetCurrentSensor(), value);
                    this.SetProperty(ref this._setpoint, value, "Setpoint");

                    /*
                     Process 1st time: setpointPos(-1), base+16 then new setpointpos will be = (base+16) remove bits with mask 0x0000000F.
                     e.g. base = 2, setpointPos(-1) then setpointPos = 2+16 = 00010010 then 00010010 & 00001111 = 00000010 ==> setpointPos = 2.

                     Process 2nd time: setpointPos = 2 then setpointPos = 2+16 = 00010010 then 00010010 & 00001111 = 00000010 ==> setpointPos = 2
                     */
                    if (this.SetpointPos == -1)
                    {
                        // The first assignment reserves the next free parameter slot, and later
                        // assignments reuse it.
                        this.SetpointPos = this.NextToUseParameters();
                        this.SetpointPos += 16;
                    }
                    #region Set FunctionWordList store in UWord
                    // Clear the SP by AND FF 80 FF FF
                    this.FunctionWordList[0] &= 0xFF80FFFFu;

                    // Store the SP into the function word list which will be added into UWORD[WORD]
                    this.FunctionWordList[0] |= ((uint)this.SetpointPos << 16);

                    // Enable the setpoint by OR 0x00800000
                    this.FunctionWordList[0] |= 0x00800000u;
                    
                    #endregion

                    // Append the setpoint value into the System Parameter List for related parameter value
                    this.SetpointPos &= 0xf;
                    // Reads back the rounded value stored above and converts it to standard units
                    // with the selected input's sensor.
                    float setpointValue = this.ConvertToStandardUnitValue(Setpoint, _scvm, BlockInputIndex);
                    // The masked slot (0-15) indexes ParameterList, which must already have an
                    // entry there. With slot 2, output 1 and no view model name, Name is "CSP2_1"
                    // and DisplayName is "SP2_O1".
                    this.ParameterList[this.SetpointPos] = new UserParameter()
                    {
                        Name = !string.IsNullOrEmpty(_scvm.Name) ? _scvm.Name : string.Format("CSP{0}_{1}", this.SetpointPos, this.OutputIndex),
                        Value = setpointValue,
                        ObjectIndex = this.SetpointPos,
                        DisplayName = $"SP{this.SetpointPos}_O{this.OutputIndex}"
                    };
                    // Restores the slot + 16 form that word 0 and the -1 check expect.
                    this.SetpointPos += 16;
                }
            }
        }

        private float _setpoint;
        /// <summary>
        /// Set from Actions by SelectedActionIndex.
        /// </summary>
        internal ObjectCodeName<DeviceControlAction> SelectedAction;

        /// <summary>
        /// The control actions.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ObjectCodeName<DeviceControlAction>> Actions
        {
            get
            {
                // A fresh collection on every read. SelectedActionIndex must be a valid index into
                // it.
                return SmartSensorUIHelper.CreateControlActions();
            }
        }

        /// <summary>
        /// The control action ON or OFF. 
        /// </summary>
        public int SelectedActionIndex
        {
            get
            {
                return _selectedActionIndex;
            }

            set
            {
                this.SetProperty(ref this._selectedActionIndex, value, "_selectedActionIndex");

                this.SelectedAction = Actions[value];
                // Exactly one of words 0 and 1 ends with bit 31 set, and that word's bits 24-30
                // carry 8 + output index. The other word's output field is left as it was, so only
                // the bit-31 flag decides which word BlockOutputIndex and ReadBlock use.
                switch (SelectedAction.Code)
                {
                    case DeviceControlAction.None:
                        // Bit[24-30] Control output selection
                        this.FunctionWordList[0] &= ~0x7F000000u;
                        // Set bit[24-30] as block number 0=first 1=second with control output selection. Eg. O1- 0x08000000; O2-0x09000000; O3-0x0A000000
                        this.FunctionWordList[0] |= ((uint)(8 + this.OutputIndex) << 24);
                        // bit 31 of this block input as 1=first 0=second
                        this.FunctionWordList[0] |= 0x80000000u;

                        //Clear the block type and function.
                        this.FunctionWordList[1] &= ~0x80000000u;
                        break;

                    case DeviceControlAction.On:
                        // Bit[24-30] Control output selection 
                        this.FunctionWordList[1] &= ~0x7F000000u;
                        // 1st control block blockinput at [8-9] is 3 and next block block output at [24-30] is 9 (O2)
                        // 9 indicates NO is enabled, 10 indicates NC is enabled
                        this.FunctionWordList[1] |= ((uint)(8 + this.OutputIndex) << 24);
                        //block 2 for ON action
                        this.FunctionWordList[1] |= 0x80000000;
                        //Clear 1st block
                        this.FunctionWordList[0] &= ~0x80000000u;
                        break;
                }
            }
        }

        private int _selectedActionIndex;

        /// <summary>
        /// The dead bands for percentage
        /// </summary>
        public Parameter DeadBandPercentP
        {
            // This parameter is just being called once everytime you
            // need to write to the device. Therefore, there won't be another
            // check for value clean because previous value will not matter.
            get
            {
                // Reading this property is what encodes it. The percentage times ten, truncated,
                // goes into bits 0-6 of word 1, and bit 7 is cleared to select percentage mode.
                // The 0-12.7 range from IniBlock keeps this within 127, and 2.5% is stored as 25.
                // _deadBandPercentP must have been created by IniBlock or ReadBlock first.
                FunctionWordList[1] &= 0xFFFFFF80u;
                FunctionWordList[1] |= (uint)(int)(_deadBandPercentP.FormattedValue * 10);

                //Hysteresis, when OMR is 2 of value enabled(Bit[0~6]), note to clear flag of Bit7
                FunctionWordList[1] &= 0xFFFFFF7Fu;
                return _deadBandPercentP;
            }
        }
        private Parameter _deadBandPercentP;

        internal int DeadBandValuePos
        {
            get => _deadBandValuePos;
            set
            {
                _deadBandValuePos = value;
            }
        }

        /// <summary>
        /// The mask for the pointer location.
        /// </summary>
        public Parameter DeadBandValue
        {
            // Like DeadBandPercentP, reading this rewrites bits 0-7 of word 1, here with the
            // parameter slot + 16 and bit 7 set for value mode. Whichever of the two properties is
            // read last decides the mode.
            get
            {
                // With an empty ParameterList the words are left untouched and only the parameter
                // is returned.
                if (ParameterList.Count > 0)
                {
                    /*
                     Process 1st time: setpointPos(-1), base+16 then new setpointpos will be = (base+16) remove bits with mask 0x0000000F.
                     e.g. base = 2, setpointPos(-1) then setpointPos = 2+16 = 00010010 then 00010010 & 00001111 = 00000010 ==> setpointPos = 2.

                     Process 2nd time: setpointPos = 2 then setpointPos = 2+16 = 00010010 then 00010010 & 00001111 = 00000010 ==> setpointPos = 2 
                     */
                    
                    if (this.DeadBandValuePos == -1)
                    {
                        this.DeadBandValuePos = this.NextToUseParameters();
                        this.DeadBandValuePos += 16;
                    }

                    #region Set FunctionWordList store in UWord
                    // clear the low 7 bits of pointer
                    this.FunctionWordList[1] &= 0xFFFFFF80u;
                    this.FunctionWordList[1] |= (uint)this.DeadBandValuePos;

                    // bit 7 hysteresis type
                    this.FunctionWordList[1] |= 0x00000080u;
                    #endregion

                    this.DeadBandValuePos &= 0xf;
                    // Converted as a difference rather than an absolute value. Slot 3 on output 0
                    // without a view model name gives "CDBND3_0" and "DBND3_O0".
                    float deadBandValue = this.ConvertToStandardUnitValue(_deadBandValue.FormattedValue, _scvm, BlockInputIndex, false);
                    this.ParameterList[this.DeadBandValuePos] = new UserParameter()
                    {
                        Name = !string.IsNullOrEmpty(_scvm.Name) ? _scvm.Name : string.Format("CDBND{0}_{1}", this.DeadBandValuePos, this.OutputIndex),
                        Value = deadBandValue,
                        ObjectIndex = this.DeadBandValuePos,
                        DisplayName = $"DBND{this.DeadBandValuePos}_O{this.OutputIndex}"
                    };
                    this.DeadBandValuePos += 16;
                }

                return _deadBandValue;
            }
        }
        private Parameter _deadBandValue;

        public bool IsDeadBandValue
        {
            // Recomputed from bit 7 of word 1 on every read, so a value set here persists only
            // through that bit. Lists shorter than three words always report value mode.
            get
            {
                //This is for backward compatibility, old control function always include percentage value.
                if (this.FunctionWordList?.Count < 3)
                    return _isDeadBandValue = true;

                //When CBND_CFG(bit7 of DBND/OMR) is set, value enabled
                _isDeadBandValue = (this.FunctionWordList[1] & 0x00000080u) > 0;
                return _isDeadBandValue;
            }
            set
            {
                this.SetProperty(ref this._isDeadBandValue, value, "IsDeadBandValue");

                //hysteresis type
                if (value)
                {
                    this.FunctionWordList[1] |= 0x00000080u;
                }
                else
                {
                    this.FunctionWordList[1] &= ~0x00000080u;
                }
            }
        }
        private bool _isDeadBandValue;

        /// <summary>
        /// Initialize the control block with default values.
        /// </summary>
        internal void IniBlock(string name)
        {
            // SelectedInput must come before Setpoint, whose rounding and unit conversion look up
            // the sensor of the selected input. Inputs must have at least one entry.
            this.ControlMethod = DeviceControlMethod.Equal;
            this.ControlEnabled = true; // By default it is enable when it is created for control block.    
            this.SelectedInput = Inputs[0];
            this.SelectedActionIndex = 0;
            // Reserves the setpoint parameter slot and writes its pointer into word 0.
            this.Setpoint = 0;

            float increment = SmartSensorUIHelper.GetUserParameterStep(GetCurrentSensor().ipsoPrecision);
            // 12.7 is the largest percentage whose tenths fit the 7-bit field in word 1.
            this._deadBandPercentP = ParameterFactory.Create("DeadBandPercentP", "DeadBandPercentP", 0, 0, 12.7f, increment, String.Empty);
            this._deadBandValue = ParameterFactory.Create("DeadBandValue", "DeadBandValue", 0, 0, float.MaxValue, increment);
        }

        /// <summary>
        /// Releases the block.
        /// </summary>
        public void ReleaseBlock()
        {
            // Each reserved slot is overwritten with a placeholder named after its index and
            // holding NaN. The position fields keep their values.
            if (this.SetpointPos != -1)
            {
                int index = (this.SetpointPos & 0xf);
                this.ParameterList[(this.SetpointPos & 0xf)] = new UserParameter()
                {
                    Name = "P" + index.ToParameterIndex(),
                    DisplayName = "P" + index.ToParameterIndex(),
                    Value = Single.NaN,
                    ObjectIndex = index
                };
            }

            if (this.DeadBandValuePos != -1)
            {
                int index = (this.DeadBandValuePos & 0xf);
                this.ParameterList[(this.DeadBandValuePos & 0xf)] = new UserParameter()
                {
                    Name = "P" + index.ToParameterIndex(),
                    DisplayName = "P" + index.ToParameterIndex(),
                    Value = Single.NaN,
                    ObjectIndex = index
                };
            }

            // After clearing, ToString reports INVALID and BlockOutputIndex returns -1.
            this.FunctionWordList.Clear();
        }

        #region APIs
        /// <summary>
        /// Populates the function block.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        /// <param name="parameterList">The parameter list.</param>
        public override bool PopulateFunctionBlock(IList<uint> wordList, IList<UserParameter> parameterList)
        {
            this.ParameterList = parameterList;

            // Words are appended, so the list should be empty beforehand, or the count goes past
            // WordCount. The parameter list replaces the current one.
            this.FunctionWordList.AddRange(wordList);

            return true;
        }

        /// <summary>
        /// Reads the block parameters.
        /// </summary>
        internal override void ReadBlockParameters()
        {
            // Must run first, because it fills SelectedInput, SetpointPos and DeadBandValuePos,
            // which the reads below use.
            SetBlockVariablesPosition();
            int paramPos = -1;

            paramPos = this.SetpointPos & 0xf;
            _setpoint = ParameterList[paramPos].Value;
            var getSensor = this.GetCurrentSensor();
            // Parameters hold standard units, so the setpoint is converted back to display units.
            _setpoint = SmartSensorUIHelper.ConvertToDisplayUnit(getSensor, _setpoint);

            if (this.IsDeadBandValue)
            {
                paramPos = this.DeadBandValuePos & 0xf;
                float deadBandValue = ParameterList[paramPos].Value;

                // Converted as a difference, matching how DeadBandValue stores it. In percentage
                // mode nothing is read here, and ReadBlock decodes the percentage from word 1.
                deadBandValue = SmartSensorUIHelper.ConvertToDisplayUnit(getSensor, deadBandValue,false);
                float increment = SmartSensorUIHelper.GetUserParameterStep(getSensor.ipsoPrecision);
                this._deadBandValue = ParameterFactory.Create("DeadBandValue", "DeadBandValue", deadBandValue, 0, float.MaxValue, increment);
            }
        }

        /// <summary>
        /// Reads the block.
        /// </summary>
        internal override void ReadBlock()
        {
            // Decoding goes through property setters, which re-encode as they go: NotEquaL adds
            // bit 23 to word 2, and SelectedActionIndex rewrites the output field with the current
            // OutputIndex. A list of two words or fewer decodes as NotEquaL.
            _controlEnabled = (FunctionWordList[0] & 1u) != 0;

            //Default Equal
            //If FunctionWordList[2] value is 0 then ControlMethod = DeviceControlMethod.Equal else NotEqual
            this.ControlMethod = (FunctionWordList.Count > 2 && FunctionWordList[2] == 0) ? DeviceControlMethod.Equal : DeviceControlMethod.NotEquaL; 


            // Index 1 only when word 1 alone carries the bit-31 flag; any other pattern gives 0.
            SelectedActionIndex = (FunctionWordList[0] & 0x80000000u) == 0 && ((FunctionWordList[1] & 0x80000000u) != 0)  ? 1 : 0;

            if (!IsDeadBandValue)
            {
                float ompReg = (float)(this.FunctionWordList[1] & 0x0000007f);//can't use take 0x000001FF as Hysteresis type is 1
                // Tenths back to a percentage, so 25 gives 2.5.
                ompReg = (float)Math.Round((ompReg / 10), 1);

                var getSensor = this.GetCurrentSensor();
                float increment = SmartSensorUIHelper.GetUserParameterStep(getSensor.ipsoPrecision);
                this._deadBandPercentP = ParameterFactory.Create("DeadBandPercentP", "DeadBandPercentP", ompReg, 0, 12.7f, increment, string.Empty);
                this._deadBandValue = ParameterFactory.Create("DeadBandValue", "DeadBandValue", 0, 0, float.MaxValue, increment);
            }
        }

        /// <summary>
        /// Sets the block variables position.
        /// </summary>
        internal override void SetBlockVariablesPosition()
        {
            // With fewer than two words the positions and input stay unchanged.
            if (FunctionWordList?.Count < 2)
                return;

            int uiSensorInputSelection = -1;

            uiSensorInputSelection = ((int)(FunctionWordList[0] & 0x00007F00) >> 8);

            // Only the low two bits pick the input. 0x8300 gives field 0x83 and index 3, which
            // with three inputs is out of range and falls back to the first. Setting SelectedInput
            // re-encodes bits 8-15 with the index it resolves.
            uiSensorInputSelection &= 0x03;
            this.SelectedInput = (Inputs.Count <= uiSensorInputSelection) ? Inputs[0] : Inputs[uiSensorInputSelection];

            // The raw field, including the +16 offset, for example 0x15 for slot 5.
            this.SetpointPos = (int)(FunctionWordList[0] & 0x7F0000) >> 16;

            if (this.IsDeadBandValue)
                this.DeadBandValuePos = ((int)FunctionWordList[1] & 0x0000007F);
        }

        /// <summary>
        /// Nexts to use parameters.
        /// </summary>
        /// <returns></returns>
        internal override int NextToUseParameters()
        {
            return base.NextToUseParameters();
        }

        /// <summary>
        /// Converts to standard unit value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="vm">The vm.</param> 
        /// <param name="sensorIndex">Index of the sensor.</param>
        /// <param name="isAbsolute">Set to true if the value is absolute and not temp difference.</param>
        /// <returns></returns>
        internal float ConvertToStandardUnitValue(float value,SensorConfigureViewModel vm, int sensorIndex, bool isAbsolute = true)
        {
            // Returns the value unchanged when the sensor at sensorIndex is null. isAbsolute false
            // converts a difference such as a dead band.
            float valueToReturn = value;
            var getSensor = (vm.DeviceVM as SmartSensorDeviceViewModel).CurrentSensors[sensorIndex];
            if (getSensor != null)
            {
                valueToReturn = SmartSensorUIHelper.ConvertToStandardUnit(getSensor, valueToReturn, isAbsolute);
            }

            return valueToReturn;
        }

        /// <summary>
        /// Resets the block.
        /// </summary>
        internal override void ResetBlock()
        {
            // Restores the words captured by CreateFromBase, so the list needs three entries.
            FunctionWordList[0] = controlDWord0;
            FunctionWordList[1] = controlDWord1;
            FunctionWordList[2] = controlDWord2;
        }

        /// <summary>
        /// Writes the function block.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        public override int WriteFunctionBlock(DeviceViewModel deviceModel,int fbRegisterBase)
        {
            // Each word advances the register address by 2. The return value is the address of the
            // last word written, not the next free one: base 100 writes 100, 102 and 104 and
            // returns 104.
            deviceModel.Proxy.Write<int, uint?>(fbRegisterBase, FunctionWordList?[0]);
            fbRegisterBase  +=2;
            deviceModel.Proxy.Write<int, uint?>(fbRegisterBase, FunctionWordList?[1]);
            fbRegisterBase += 2;
            deviceModel.Proxy.Write<int, uint?>(fbRegisterBase, FunctionWordList?[2]);
            return fbRegisterBase;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Shows hex and binary of all three words only when the count equals WordCount.
            if (this.FunctionWordList.Count == WordCount)
            {
                return "Control(0x" + this.FunctionWordList[0].ToString("X8") + ")[" + Convert.ToString(FunctionWordList[0], 2) + "]; " +
                    "BP1(0x" + this.FunctionWordList[1].ToString("X8") + ")[" + Convert.ToString(FunctionWordList[1], 2) + "]; " +
                    "BP2(0x" + this.FunctionWordList[2].ToString("X8") + ")[" + Convert.ToString(FunctionWordList[2], 2) + "];";
            }
            return string.Format("{0} - {1}: INVALID", this.FunctionType, WordCount);
        }
        #endregion

        /// <summary>
        /// The sensor at the position of SelectedInput in Inputs, so SelectedInput must already
        /// name a listed sensor. Null when the device view model is not a
        /// SmartSensorDeviceViewModel or has no sensors.
        /// </summary>
        private SensorViewModel GetCurrentSensor()
        {
            //If U-Module is connected after Configuration Editor display
            return (_scvm.DeviceVM as SmartSensorDeviceViewModel)?.CurrentSensors?[Inputs.IndexOf(this.SelectedInput)];
        }
    }
}
