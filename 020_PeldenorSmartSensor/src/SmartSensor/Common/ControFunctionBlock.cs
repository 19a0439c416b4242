/*
 * Models a control function block of three 32-bit words. It takes its words and parameters from
 * caller-supplied lists and formats the words as hex and binary for display.
 */
namespace Peldenor.Configuration.SmartSensor
{
    #region uses

    using System;
    using System.Collections.Generic;
    using Peldenor.Sensor.SmartSensor;
    using Peldenor.UISupport;
    #endregion
    public class ControFunctionBlock : FunctionBlockBase
    {
        #region private memeber
        SensorConfigureViewModel _scvm;
        internal uint alarmControlDWord;
        internal uint alarmOptionDWord;
        #endregion

        /// <summary>
        /// Passes the block type and a word count of 3 to the base.
        /// </summary>
        public ControFunctionBlock()
            :base(SmartSensor_BlockType.CONTROL, 3)
        {
            FunctionType = SmartSensor_BlockType.CONTROL;
        }

        /// <summary>
        /// populate function block data from central pop
        /// </summary>
        public override bool PopulateFunctionBlock(IList<uint> wordList, IList<UserParameter> parameterList)
        {
            ParameterList = parameterList;
            // Words are appended rather than replaced, so a second call grows the list past
            // WordCount.
            FunctionWordList.AddRange(wordList);
            return true;
        }

        public override string ToString()
        {
            // Only an exact count of three gives the detailed form; a word of 5 prints as
            // Control(0x00000005)[101].
            if (FunctionWordList.Count == WordCount)
                return $"Control(0x{FunctionWordList[0]:X8})[{Convert.ToString((long)FunctionWordList[0], 2)}]; "
                    + $"BP1(0x{FunctionWordList[1]:X8})[{Convert.ToString((long)FunctionWordList[1], 2)}]; "
                    + $"BP2(0x{FunctionWordList[2]:X8})[{Convert.ToString((long)FunctionWordList[2], 2)}];";
            else
                return $"{FunctionType} - {WordCount}";
        }
    }
}
