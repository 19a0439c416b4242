/*
 * Code-behind of the Platinum status panel. It tracks the PlatinumStatusViewModel in DataContext,
 * keeps the six run-mode buttons' enabled state in step with it, forwards the action buttons to it
 * and flags which setpoint box has focus. When DataContext changes, the handlers move from the old
 * view model to the new one, so only the current view model drives the buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// The Platinum status panel (PlatinumStatusViewModel): live values, lamps and the run-mode and reset actions.
    /// The run-mode buttons are enabled as the view model's CanX answers (raised through its CanXChanged events).
    /// </summary>
    public partial class PlatinumStatusView : UserControl
    {
        /// <summary>
        /// The view model the handlers are attached to; it is null when DataContext is not a
        /// PlatinumStatusViewModel.
        /// </summary>
        private PlatinumStatusViewModel _vm;

        public PlatinumStatusView()
        {
            InitializeComponent();
            // DataContextChanged also fires for the first assignment, so attaching here covers the
            // initial view model too.
            DataContextChanged += (sender, e) => Attach(e.NewValue as PlatinumStatusViewModel);
        }

        private void Attach(PlatinumStatusViewModel vm)
        {
            if (_vm != null)
            {
                // Detaching first stops the old view model's events from updating this view and
                // from keeping a reference to it.
                _vm.CanRunChanged -= CanChanged;
                _vm.CanStopChanged -= CanChanged;
                _vm.CanIdleChanged -= CanChanged;
                _vm.CanPauseChanged -= CanChanged;
                _vm.CanWaitChanged -= CanChanged;
                _vm.CanStandbyChanged -= CanChanged;
            }
            _vm = vm;
            // With no view model, the buttons keep their last enabled state.
            if (_vm == null)
                return;
            _vm.CanRunChanged += CanChanged;
            _vm.CanStopChanged += CanChanged;
            _vm.CanIdleChanged += CanChanged;
            _vm.CanPauseChanged += CanChanged;
            _vm.CanWaitChanged += CanChanged;
            _vm.CanStandbyChanged += CanChanged;
            // Called once directly so the buttons match the new view model before any of its
            // events fire.
            CanChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// One handler serves all six events, and whichever answer changed, all six buttons are
        /// evaluated again. It reads _vm without a null check because it is called only while _vm
        /// is set.
        /// </summary>
        private void CanChanged(object sender, EventArgs e)
        {
            runButton.IsEnabled = _vm.CanRun();
            stopButton.IsEnabled = _vm.CanStop();
            idleButton.IsEnabled = _vm.CanIdle();
            pauseButton.IsEnabled = _vm.CanPause();
            waitButton.IsEnabled = _vm.CanWait();
            standbyButton.IsEnabled = _vm.CanStandby();
        }

        /// <summary>
        /// Each action button does nothing when no view model is attached.
        /// </summary>
        private void Run_Click(object sender, RoutedEventArgs e) => _vm?.Run();

        private void Stop_Click(object sender, RoutedEventArgs e) => _vm?.Stop();

        private void Idle_Click(object sender, RoutedEventArgs e) => _vm?.Idle();

        private void Pause_Click(object sender, RoutedEventArgs e) => _vm?.Pause();

        private void Wait_Click(object sender, RoutedEventArgs e) => _vm?.Wait();

        private void Standby_Click(object sender, RoutedEventArgs e) => _vm?.Standby();

        private void Tare_Click(object sender, RoutedEventArgs e) => _vm?.Tare();

        private void LatchReset_Click(object sender, RoutedEventArgs e) => _vm?.LatchReset();

        private void ResetPeak_Click(object sender, RoutedEventArgs e) => _vm?.ResetPeak();

        private void ResetValley_Click(object sender, RoutedEventArgs e) => _vm?.ResetValley();

        private void ManualControl_Click(object sender, RoutedEventArgs e) => _vm?.ManualControl();

        private void Calibrate_Click(object sender, RoutedEventArgs e) => _vm?.Calibrate();

        // While a setpoint is being typed the refresh leaves it alone.
        private void SetpointOne_GotFocus(object sender, RoutedEventArgs e) { if (_vm != null) _vm.SetpointOneWriting = true; }

        /// <summary>
        /// Losing focus clears the flag, so the refresh updates the box again.
        /// </summary>
        private void SetpointOne_LostFocus(object sender, RoutedEventArgs e) { if (_vm != null) _vm.SetpointOneWriting = false; }

        private void SetpointTwo_GotFocus(object sender, RoutedEventArgs e) { if (_vm != null) _vm.SetpointTwoWriting = true; }

        private void SetpointTwo_LostFocus(object sender, RoutedEventArgs e) { if (_vm != null) _vm.SetpointTwoWriting = false; }
    }
}
