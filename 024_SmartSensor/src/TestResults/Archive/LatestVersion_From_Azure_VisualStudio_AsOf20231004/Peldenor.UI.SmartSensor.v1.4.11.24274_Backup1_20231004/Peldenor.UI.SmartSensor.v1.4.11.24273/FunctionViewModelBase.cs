using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Peldenor.Sensor;
using Peldenor.UISupport;
using Peldenor.Sensor.SmartSensor;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// function base for different of function block
    /// </summary>
    public class FunctionViewModelBase : ViewModel, IProgramFunction
    {
        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        [Browsable(false)]
        public Guid? UniqueId
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                _uniqueId = value;
            }
        }
        private Guid? _uniqueId;

        /// <summary>
        /// Gets or sets the name of the function.
        /// </summary>
        /// <value>
        /// The name of the function.
        /// </value>
        public string FunctionName
        {
            get
            {
                return _functionName;
            }
            set
            {
                this.SetProperty(ref this._functionName, value);
            }
        }

        private string _functionName;

        [Browsable(false)]
        public DeviceViewModel DeviceVM
        {
            get;
            set;
        }

        public virtual SmartSensorFunctionTypes FunctionType
        {
            // No setter or initializer here, so ToString depends on a derived type overriding this
            // property.
            get;
        }

        /// <summary>
        /// Gets or sets the unify block base.
        /// </summary>
        /// <value>
        /// The unify block base. 
        /// </value>
        public IFunctionBlock FunctionBlock
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user parameter collection.
        /// </summary>
        /// <value>
        /// The user parameter collection.
        /// </value>
        public ObservableCollection<UserParameter> UserParameterCollection
        {
            get
            {
                return _userParameterCollection;
            }
            set
            {
                this.SetProperty(ref this._userParameterCollection, value);
            }
        }

        private ObservableCollection<UserParameter> _userParameterCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionViewModelBase"/> class.
        /// </summary>
        /// <param name="vm">The vm.</param>
        public FunctionViewModelBase(DeviceViewModel vm)
        {
            // Each instance gets a new identifier and a placeholder FunctionBlockBase, so
            // FunctionBlock is not null until a caller replaces it.
            DeviceVM = vm;
            UniqueId = Guid.NewGuid();
            FunctionBlock = new FunctionBlockBase();
        }

        /// <summary>
        /// Called when [defined user parameters updated].
        /// </summary>
        /// <param name="paramList">The list.</param>
        public virtual void OnDefinedUserParametersUpdated(IList<UserParameter> paramList)
        {
            // The list is copied into a new collection, so later changes to paramList do not show
            // up. Replacing the collection raises the change notification.
            this.UserParameterCollection = new ObservableCollection<UserParameter>(paramList);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>
        /// int type.
        /// </returns>
        public override int GetHashCode()
        {
            // Gives the same result as the inherited GetHashCode.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return this.FunctionType.Name;
        }
    }
}
