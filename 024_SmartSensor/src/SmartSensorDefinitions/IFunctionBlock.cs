/*
 * Contract for one function block: PopulateFunctionBlock fills it from a list of 32-bit words and
 * user parameters, UpdateWordList and UpdateParameters rebuild those lists, optionally from a
 * reset state, and WriteFunctionBlock sends it to a device starting at a given base register,
 * returning an int.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System.Collections.Generic;

namespace Peldenor.Configuration.SmartSensor
{
    public interface IFunctionBlock
    {
        SmartSensor_BlockType FunctionType { get; set; }
        int WordCount { get; }
        int BlockInputIndex { get; set; }
        int BlockOutputIndex { get; set; }
        int FunctionBaseRegister { get; set; }
        IList<uint> FunctionWordList { get; set; }
        IList<UserParameter> ParameterList { get; set; }
        bool FunctionBlockDefined { get; }
        bool PopulateFunctionBlock(IList<uint> wordList, IList<UserParameter> parameterList);
        int WriteFunctionBlock(DeviceViewModel deviceModel, int registerBase);
        void UpdateWordList(bool reset);
        void UpdateParameters(bool reset);
        bool FunctionBlockMatched(int sensorIndex);
        IList<int> FunctionBlockParameterPositions();
    }
}
