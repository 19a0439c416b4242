using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Manages the user parameters and function blocks of the sensor program.
    /// </summary>
    public class ProgramManager
    {
        #region Fields
        /// <summary>
        /// The user parameter size
        /// </summary>
        private const int userParameterSize = 16;

        /// <summary>
        /// The parameter name size
        /// </summary>
        private const int paramNameSize = 16;

        /// <summary>
        /// The DVM
        /// </summary>
        private DeviceViewModel deviceVM;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the program function.
        /// </summary>
        /// <value>
        /// The program function.
        /// </value>
        public IProgramFunction ProgramFunction { get; set; }

        /// <summary>
        /// Gets or sets the user defined parameters.
        /// </summary>
        /// <value>
        /// The user defined parameters.
        /// </value>
        public IList<UserParameter> UserDefinedParameters { get; set; }

        /// <summary>
        /// Gets or sets the function block list.
        /// </summary>
        /// <value>
        /// The function block list.
        /// </value>
        public IList<IFunctionBlock> FunctionBlockList { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramManager"/> class.
        /// </summary>
        public ProgramManager()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramManager" /> class.
        /// Loads the user parameters and function blocks from the sensor.
        /// </summary>
        /// <param name="dvm">The DVM.</param>
        public ProgramManager(DeviceViewModel dvm)
        {
            this.deviceVM = dvm;

            this.ProgramFunction = new FunctionViewModelBase(null);

            LoadUserParameters();
            // Comes after LoadUserParameters because each block is populated against
            // UserDefinedParameters.
            LoadFunctionBlocks();
            // Must run after both loads: it decides from the loaded block count and rebuilds the
            // list that LoadUserParameters filled.
            SanitizeUserParameters();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates the program manager.
        /// </summary>
        /// <param name="dvm">The DVM.</param>
        /// <returns></returns>
        public static ProgramManager CreateProgramManager(DeviceViewModel dvm)
        {
            // Touches no device registers and leaves ProgramFunction null; both lists start out
            // fresh.
            return new ProgramManager()
            {
                deviceVM = dvm,
                FunctionBlockList = new List<IFunctionBlock>(),
                UserDefinedParameters = SmartSensorFunctionHelper.CreateUserParameterList(),

            };
        }

        /// <summary>
        /// Returns all the alarms by sensor. Alarms are 0th type
        /// </summary>
        /// <param name="sensorIndex">Index of the sensor.</param>
        /// <returns></returns>
        public IList<IFunctionBlock> FunctionAlarmsBySensor(int sensorIndex)
        {
            var alarmsByFunctionType = FunctionBlockList.Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.ALARM)).ToList(); // filter by "Alarm" type 

            IList<IFunctionBlock> functionBlocks = new List<IFunctionBlock>();

            foreach (var function in alarmsByFunctionType)
            {
                // Bits 8-13 hold the sensor index; for the word 0x0305 this gives (0x0305 &
                // 0x3F00) >> 8 = 3.
                if (((function.FunctionWordList[0] & 0x3f00) >> 8) == sensorIndex) // filter by sensor index, 6 bits from 8-13
                {
                    functionBlocks.Add(function);
                }
            }

            return functionBlocks;
        }

        /// <summary>
        /// Gets the control function blocks.
        /// </summary>
        /// <returns></returns>
        public IList<int> GetControlFunctionBlocks()
        {
            // Gives one output index per control block, in list order, so duplicates are possible.
            return FunctionBlockList.Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL)).Select(ss => ss.BlockOutputIndex).ToList();
        }

        /// <summary>
        /// Gets all control function blocks.
        /// </summary>
        /// <returns></returns>
        public IList<IFunctionBlock> GetAllControlFunctionBlocks()
        {
            return FunctionBlockList.Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL)).Select(ss => ss).ToList();
        }

        /// <summary>
        /// Functions the blocks by output.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public IList<IFunctionBlock> FunctionBlocksByOutput(int outputIndex)
        {
           // Only alarm and control blocks are matched; blocks of other types that share the
           // output are not returned.
           return FunctionBlockList
                    .Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.ALARM) || ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL))
                    .ToList()
                    .Where(qq => qq.BlockOutputIndex.Equals(outputIndex))
                    .ToList();
        }

        /// <summary>
        /// Functions the alarms has output.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public bool FunctionAlarmsHasOutput(int outputIndex)
        {
           return FunctionBlockList
                    .Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.ALARM))
                    .ToList()
                    ?.Where(qq => qq.BlockOutputIndex.Equals(outputIndex))
                    .FirstOrDefault() != null;
        }

        /// <summary>
        /// Functions the control has output.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public bool FunctionControlHasOutput(int outputIndex)
        {
            return FunctionBlockList
                    .Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL))
                    .ToList()
                    ?.Where(qq => qq.BlockOutputIndex.Equals(outputIndex))
                    .FirstOrDefault() != null;
        }

        /// <summary>
        /// Functions the available control output.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public bool FunctionAvailableControlOutput(int outputIndex)
        {
            // An output is free only when neither an alarm block nor a control block uses it.
            return !FunctionAlarmsHasOutput(outputIndex) && !FunctionControlHasOutput(outputIndex);
        }

        /// <summary>
        /// Functions the control by output.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public IFunctionBlock FunctionControlByOutput(int outputIndex)
        {
            return FunctionBlockList
                    .Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL))
                    .ToList()?
                    .Where(qq => qq.BlockOutputIndex.Equals(outputIndex))
                    .FirstOrDefault();
        }

        /// <summary>
        /// Removes the function block by output.
        /// </summary>
        /// <param name="outputIndex">Index of the output.</param>
        /// <returns></returns>
        public bool RemoveFunctionBlockByOutput(int outputIndex)
        {
            // Only the first control block on this output is removed; alarm blocks on the same
            // output are kept.
            var block = FunctionBlockList
                    .Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL))
                    .ToList()?
                    .Where(qq => qq.BlockOutputIndex.Equals(outputIndex))
                    .FirstOrDefault();

            if (block != null)
            {
                FunctionBlockList.Remove(block);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the function block by output.
        /// </summary>
        /// <param name="block">The function block.</param>
        /// <returns></returns>
        public bool UpdateFunctionBlockByOutput(IFunctionBlock block)
        {
            var controlBlocks = FunctionBlockList
                                .Where(ff => ff.FunctionType.Equals(SmartSensor_BlockType.CONTROL))
                                .ToList()
                                ?.Where(qq => qq.BlockOutputIndex.Equals(block.BlockOutputIndex))
                                .FirstOrDefault();

            if(controlBlocks != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the sensor alarm.
        /// </summary>
        /// <param name="sensorIndex">Index of the sensor.</param>
        public void ClearSensorAlarm(int sensorIndex)
        {
            for (int idx = 0; idx < FunctionBlockList.Count; idx++)
            {
                if (FunctionBlockList[idx].FunctionBlockDefined)
                {
                    UInt32 word = FunctionBlockList[idx].FunctionWordList[0];

                    // This checks every defined block, not only alarms, against the sensor index
                    // in bits 8-13.
                    if (((int)(word & 0x3f00) >> 8) == sensorIndex)
                    {
                        // Only bit 7 is cleared; all other bits of the word are kept.
                        word = word & ~(1u << 7);
                        FunctionBlockList[idx].FunctionWordList[0] = word;
                    }
                }
            }

            // The whole program is rewritten to the device, not just the changed words.
            WriteFunctionBlock();
        }

        /// <summary>
        /// Clears all blocks.
        /// </summary>
        /// <returns></returns>
        public bool ClearAllBlocks()
        {
            bool pass = false;

            try
            {
                 // The in-memory lists are replaced before any write, so they stay cleared even if
                 // a write then fails and false is returned.
                 FunctionBlockList = new List<IFunctionBlock>();

                UserDefinedParameters = SmartSensorFunctionHelper.CreateUserParameterList();

                // Parameters are written before blocks; any exception from either write makes the
                // method return false.
                WriterUserParameters();
                WriteFunctionBlock();
                

                pass = true;
            }
            catch
            {
                pass = false;
            }

            return pass;
        }

        /// <summary>
        /// Writes the user parameters.
        /// </summary>
        /// <param name="userParameters">The user parameters.</param>
        /// <exception cref="System.ArgumentNullException">
        /// WriteUserParameters - userParameters
        /// or
        /// WriteUserParameters - userParameters.Count
        /// </exception>
        public void WriteUserParameters(IList<UserParameter> userParameters)
        {
            if (userParameters == null)
            {
                throw new ArgumentNullException("WriteUserParameters - userParameters");
            }

            // More than 16 entries are rejected before anything is changed or written.
            if (userParameters.Count > userParameterSize)
            {
                throw new ArgumentNullException(string.Format("{0} - {1}", "WriteUserParameters", userParameters.Count));
            }

            foreach (var userParam in userParameters)
            {
                // ObjectIndex is used as the list position, so it must lie within 0 to Count - 1.
                // When two entries share an index, the later one wins.
                UserDefinedParameters[userParam.ObjectIndex] = userParam;
            }

            // Writes all 16 parameters, not only the ones passed in.
            WriterUserParameters();
        }

        /// <summary>
        /// Writes the function block.
        /// Write Function Block Enable = 0
        /// Then write all block
        /// Then Write Function Block Enable = 1
        /// </summary>
        public void WriteFunctionBlock()
        {
            ushort programWord = 0;
            // Read first so that only bits 10 and 12 change and every other control bit is written
            // back unchanged.
            deviceVM.Proxy.Read<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, out programWord); // Get set bits

            programWord = (ushort)(programWord | (1 << 10));         // Set bit 10
            // Blocks stay disabled (bit 12 = 0) while their registers are rewritten and are
            // enabled again only after the end marker is in place.
            programWord = (ushort)(programWord & ~(0x1 << 12));       // Clear bit 12,  Function Block Enable = 0

            deviceVM.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, programWord); // Program & function block start

            int fbRegisterBase = 0xF200;

            foreach (var block in FunctionBlockList)
            {
                // Each 32-bit word spans two 16-bit registers, so the next block starts 2 past the
                // returned last-word register; a 3-word block at 0xF200 ends at 0xF204, and the
                // next starts at 0xF206.
                fbRegisterBase = block.WriteFunctionBlock(deviceVM, fbRegisterBase); // returns the register of the block's last word
                fbRegisterBase += 2;
            }

            // With an empty list this is the only word written, at 0xF200.
            AddEndOfProgram(fbRegisterBase);

            programWord = (ushort)(programWord | (1 << 12));          // bit 12 = 1, Function Block Enable = 1
            deviceVM.Proxy.Write<SS_Modbus_Register, ushort>(SS_Modbus_Register.SYSTEM_CONTROL, programWord);    // Program & function block enable
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Adds the end of program.
        /// </summary>
        /// <param name="fbRegisterBase">The fb register base.</param>
        private void AddEndOfProgram(int fbRegisterBase)
        {
            // Masked with 0x1E this gives 0x1E, the type LoadFunctionBlocks stops on, so a program
            // written here reads back without running past its end.
            uint endWord = 0xFFFFFF7F; // end marker, block type bits = 0x1E (unused)
            deviceVM.Proxy.Write<int, uint>(fbRegisterBase, endWord);
        }

        /// <summary>
        /// Writers the user parameters.
        /// </summary>
        internal void WriterUserParameters()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var uParam in UserDefinedParameters)
            {
                // Values use 2 registers each, from 0xF040 to 0xF05E, and names use 8 each, from
                // 0xF780 to 0xF7F8.
                int valueRegister = 0xF040 + (2 * uParam.ObjectIndex);  // 0xf040 - 0xf05e
                int nameRegister = 0xF780 + (8 * uParam.ObjectIndex);   // 0xf780 - 0xf7f8

                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    sb = new StringBuilder();
                }

                var displayName = PeldenorEncoder.GetBytes(uParam.DisplayName, paramNameSize);

                deviceVM.Proxy.Write<int, byte[]>(nameRegister, displayName);
                deviceVM.Proxy.Write<int, float>(valueRegister, uParam.Value);
            }
        }

        /// <summary>
        /// Sanitizes the user parameters.
        /// Resets all 16 user parameters to defaults when no function blocks are loaded.
        /// </summary>
        private void SanitizeUserParameters()
        {
            // With no blocks loaded, all 16 parameters on the device are reset: the value becomes
            // NaN and the name becomes "P" plus the index.
            if (this.FunctionBlockList.Count == 0)
            {
                UserDefinedParameters.Clear();
                Byte[] displayName = new Byte[paramNameSize];
                string name = string.Empty;

                for (int idx = 0; idx < paramNameSize; idx++)
                {
                    ushort valueRegister = (ushort)(0xF040 + (2 * idx));  // 0xf040 - 0xf05e
                    ushort nameRegister = (ushort)(0xF780 + (8 * idx));   // 0xf780 - 0xf7f8

                    deviceVM.Proxy.Write<ushort, float>(valueRegister, float.NaN);

                    name = "P" + PeldenorIOUtils.ToParameterIndex(idx);

                    byte[] temp = PeldenorEncoder.GetBytes(name, paramNameSize);

                    deviceVM.Proxy.Write<ushort, byte[]>(nameRegister, temp);

                    UserDefinedParameters.Add(new UserParameter() { Value = float.NaN, Name = name, ValueRegister = valueRegister, NameRegister = nameRegister, DisplayName = name, ObjectIndex = idx });
                }
            }
        }

        /// <summary>
        /// Loads the user parameters.
        /// </summary>
        private void LoadUserParameters()
        {
            UserDefinedParameters = new List<UserParameter>();
            ushort valueRegister = 0xF040;   // 0xf040 - 0xf05e
            int nameRegister = 0xF780;    // 0xf780 - 0xf7f8
            float value = 0;
            byte[] displayName = new byte[paramNameSize];
            string name = string.Empty;

            for (int idx = 0; idx < paramNameSize; idx++)
            {
                deviceVM.Proxy.Read<ushort, float>(valueRegister, out value);
                // Each name takes 8 registers, 16 bytes, matching paramNameSize; index 15 is at
                // 0xF780 + 120 = 0xF7F8, and its value is at 0xF040 + 30 = 0xF05E.
                deviceVM.Proxy.Read<int, byte[]>(nameRegister + (8 * idx), out displayName, paramNameSize);
                name = PeldenorEncoder.GetString(displayName);

                UserDefinedParameters.Add(new UserParameter() { Value = value, Name = name, ValueRegister = valueRegister, NameRegister = (ushort)(nameRegister + (8 * idx)), DisplayName = name, ObjectIndex = idx });
                valueRegister += 2;
            }
        }

        /// <summary>
        /// Loads the function blocks.
        /// </summary>
        private void LoadFunctionBlocks()
        {
            UInt32 word = 0;
            IFunctionBlock functionBlock = null;

            this.FunctionBlockList = new List<IFunctionBlock>();

            int fbRegisterBase = 0xF200;
            
            // Reads at most 32 words as block starts; loading stops early only when the end marker
            // is found.
            for (int idx = 0; idx <= 31; idx++) // top limit = 31 or 0x1f
            {
                deviceVM.Proxy.Read<int, UInt32>(fbRegisterBase, out word);

                // Only bits 1-4 select the type. Any type other than alarm, control or end is
                // skipped one word at a time.
                switch ((word & 0x1E))
                {
                    case 0:   // alarm
                        functionBlock = new AlarmFunctionBlock() { FunctionBaseRegister = fbRegisterBase };
                        // Returns the register of the block's last word; the shared +2 below moves
                        // to the next block.
                        fbRegisterBase = CreateFunctionBlock(word, fbRegisterBase, functionBlock);

                        break;
                    case 0x6: // control
                        functionBlock = new ControlFunctionBlock() { FunctionBaseRegister = fbRegisterBase };
                        fbRegisterBase = CreateFunctionBlock(word, fbRegisterBase, functionBlock);

                        break;
                    case 0x1E: // end of program
                        return;
                }

                fbRegisterBase += 2;
                word = 0;
            }
        }

        /// <summary>
        /// Creates the function block.
        /// </summary>
        /// <param name="firstWord">The first word.</param>
        /// <param name="fbRegisterBase">The fb register base.</param>
        /// <param name="block">The block.</param>
        /// <returns></returns>
        private int CreateFunctionBlock(UInt32 firstWord, int fbRegisterBase, IFunctionBlock block)
        {
            UInt32 word = 0;
            IList<UInt32> words = new List<uint>();

            words.Add(firstWord);
            int wordCount = block.WordCount;
            // The caller already read the first word, so only WordCount - 1 more are read; with a
            // WordCount of 0 or 1 nothing more is read. From 0xF200 with 4 words it reads 0xF202,
            // 0xF204 and 0xF206 and returns 0xF206.
            wordCount--;

            while (wordCount > 0)
            {
                wordCount--;
                fbRegisterBase += 2;

                deviceVM.Proxy.Read<int, UInt32>(fbRegisterBase, out word);
                words.Add(word);
            }

            // A block that fails to populate is left out of the list, but its registers are still
            // skipped.
            if (block.PopulateFunctionBlock(words, this.UserDefinedParameters))
            {
                FunctionBlockList.Add(block);
            }

            return fbRegisterBase;
        }
        #endregion
    }
}
