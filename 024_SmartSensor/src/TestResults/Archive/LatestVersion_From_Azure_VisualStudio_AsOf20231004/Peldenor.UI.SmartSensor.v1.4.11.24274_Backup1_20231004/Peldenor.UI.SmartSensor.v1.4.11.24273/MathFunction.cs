using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.UISupport;
using Peldenor.Sensor.SmartSensor;
using Peldenor.Logger;
using System;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Create a Math Function Block
    /// </summary>
    public class MathFunction : FunctionBlockBase
    {
        /// <summary>
        /// One-word block. ToString reports INVALID unless exactly one word is present.
        /// </summary>
        public MathFunction() : base(SmartSensor_BlockType.MATH, 1)
        {
            this.FunctionType = SmartSensor_BlockType.MATH;
        }
        
        #region APIs

        /// <summary>
        /// Populates the function block.
        /// </summary>
        /// <param name="wordList">The word list.</param>
        /// <param name="parameterList">The parameter list.</param>
        public override bool PopulateFunctionBlock(IList<uint> wordList, IList<UserParameter> parameterList)
        {
            // The parameter list is ignored. Words are appended, so a list that already holds
            // words ends up longer than WordCount.
            this.FunctionWordList.AddRange(wordList);

            return true;
        }
        
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            if (this.FunctionWordList.Count == WordCount)
            {
                return "MathFunction " + "(0x" + this.FunctionWordList[0].ToString("X8") + ")[" + Convert.ToString(FunctionWordList[0], 2) + "]";
            }
            return string.Format("{0} - {1}: INVALID", this.FunctionType, WordCount);
        }

        #endregion
    }
}
