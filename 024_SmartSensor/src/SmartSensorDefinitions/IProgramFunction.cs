/*
 * Contract for a program function of a fixed type that builds itself and its user parameters,
 * holding them in a collection that raises change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Peldenor.Configuration.SmartSensor
{
    public interface IProgramFunction
    {
        SmartSensorFunctionTypes FunctionType { get; }
        void BuildFunction();
        ObservableCollection<UserParameter> UserParameterCollection { get; set; }
        void BuildFunctionParameters();
        void OnDefinedUserParametersUpdated(IList<UserParameter> paramList);
    }
}
