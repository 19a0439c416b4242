/*
 * Base view model for one function of a sensor program. It keeps the owning device view model, a
 * fresh unique id and a default FunctionBlockBase, and it exposes user parameters as an observable
 * collection. Subclasses supply FunctionType and override the empty BuildFunction and
 * BuildFunctionParameters hooks, and ToString shows the function type's name.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Peldenor.Configuration.SmartSensor {
    public class FunctionViewModelBase : ViewModel, IProgramFunction {
        /// <summary>
        /// Assigned once per instance in the constructor; the setter raises no change notification.
        /// </summary>
        private Guid? _uniqueId;
        [Browsable(false)]
        public Guid? UniqueId {
            get { return this._uniqueId; }
            set { this._uniqueId = value; }
        }

        private string _functionName;
        public string FunctionName {
            get { return _functionName; }
            set { SetProperty(ref _functionName, value); }
        }

        [Browsable(false)]
        public DeviceViewModel DeviceVM { get; set; }

        /// <summary>
        /// Has no setter or initializer here, so it keeps its default unless a subclass overrides
        /// it; ToString reads its Name.
        /// </summary>
        public virtual SmartSensorFunctionTypes FunctionType {
            get;
        }

        public IFunctionBlock FunctionBlock { get; set; }

        ObservableCollection<UserParameter> _userParameterCollection;

        public ObservableCollection<UserParameter> UserParameterCollection {
            get { return _userParameterCollection; }
            set { SetProperty(ref _userParameterCollection, value); }
        }

        public FunctionViewModelBase(DeviceViewModel vm) {
            DeviceVM = vm;
            UniqueId = Guid.NewGuid();
            FunctionBlock = new FunctionBlockBase();
        }

        public virtual void BuildFunction() {
        }

        public virtual void BuildFunctionParameters() {
        }

        public virtual void OnDefinedUserParametersUpdated(IList<UserParameter> paramList) {
            // A new collection copied from the list is assigned, so bindings see the collection
            // replaced rather than items changed.
            UserParameterCollection = new ObservableCollection<UserParameter>(paramList);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public override string ToString() {
            return FunctionType.Name;
        }
    }
}
