/*
 * Backs an editor window that creates a new control function block or edits an existing one. The
 * constructor treats a null functionBlock as a new control and builds its ControlFunction from the
 * device's selected sensor configuration. An existing block is read back instead. SaveControl
 * checks that an input is assigned before passing the block and its new flag to the save callback.
 * DeleteControl asks for confirmation, releases the block and reports through the same callback.
 * Close resets the block before running the close callback.
 */
using System;
using System.Windows;
using Peldenor.UISupport;
using System.Collections.Generic;

namespace Peldenor.Configuration.SmartSensor
{
    public class SmartSensorControlWindowViewModel : FunctionViewModelBase
    {
        Action CloseIt;

        Action<IFunctionBlock, bool> OnSaveFunctionControl;

        private SensorConfigureViewModel _scvm;

        private bool _newcontrol;

        public bool NewControl
        {
            get { return _newcontrol; }
            set { SetProperty(ref _newcontrol, value); }
        }

        private ControlFunctionBlock _controlFunction;
        public ControlFunctionBlock ControlFunction
        {
            get { return _controlFunction; }
            set { SetProperty(ref _controlFunction, value); }
        }

        public SmartSensorControlWindowViewModel(DeviceViewModel dvm, Action closeCallback, Action<IFunctionBlock, bool> functionCallback, IFunctionBlock functionBlock, IList<UserParameter> userParameters = null ) : base(dvm)
        {
            OnSaveFunctionControl = functionCallback;

            CloseIt = closeCallback;

            // The as cast leaves _scvm null when the selected configuration is not a
            // SensorConfigureViewModel, and that null is what CreateFromBase then receives.
            _scvm = dvm.SelectedConfigurationViewModel as SensorConfigureViewModel;

            NewControl = functionBlock == null;

            // Any exception here ends construction early, so ControlFunction can be left unset or
            // only partly read.
            try
            {
                if (NewControl)
                {
                    ControlFunction = ControlFunctionBlock.CreateFromBase(new ControlFunctionBlock(), _scvm);
                    if (userParameters != null)
                    {
                        ControlFunction.ParameterList = userParameters;
                        // IniBlock runs only after ParameterList is assigned, so initialisation
                        // sees the supplied parameters.
                        ControlFunction.IniBlock(string.Empty);
                    }
                }
                else
                {
                    ControlFunction = ControlFunctionBlock.CreateFromBase(functionBlock, _scvm);
                    // The block itself is read before its parameters.
                    ControlFunction.ReadBlock();
                    ControlFunction.ReadBlockParameters();                    
                }
            }
            catch
            {
                return;
            }
        }

        public void SaveControl()
        {
            // A negative index means no input is assigned, so the callback is not called.
            if (ControlFunction.BlockInputIndex < 0)
            {
                MessageBox.Show("Please assign the input before saving the control.", "Control Editor", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            OnSaveFunctionControl(ControlFunction, NewControl);
        }

        public void DeleteControl()
        {
            if (MessageBox.Show("Are you sure to delete the control?", "Control Editor", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
            {
                return;
            }
            // The callback gets false even when the control was new.
            ControlFunction.ReleaseBlock();
            OnSaveFunctionControl(ControlFunction, false);
        }

        public void Close()
        {
            // The block is reset before the window's close callback runs.
            ControlFunction.ResetBlock();
            CloseIt();
        }
    }


}
