/*
 * The code-behind keeps the output property grid fully expanded after load, after a selection
 * change and after any value edit. The view model builds six OutputViewModel entries, numbered 1
 * to 6, each with its own block of registers, and selects the first.
 */
using Peldenor.UISupport;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    public partial class OutputConfigureView : UserControl
    {
        public OutputConfigureView()
        {
            InitializeComponent();
            this.Loaded += OutputConfigureView_Loaded;
        }

        private void OutputConfigureView_Loaded(object sender, RoutedEventArgs e)
        {
            OutputPropertyGrid.ExpandAllProperties();
        }

        private void OutputPropertyGrid_SelectedObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            OutputPropertyGrid.ExpandAllProperties();
        }

        private void OutputPropertyGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            // The layout is updated first so that rows created by the edit exist before they are
            // expanded.
            OutputPropertyGrid.UpdateLayout();
            OutputPropertyGrid.ExpandAllProperties();
        }
    }

    [DisplayName("Output Configuration")]
    public class OutputConfigureViewModel : ConfigurableViewModel
    {
        #region Properties
        private ObservableCollection<ConfigurableViewModel> _outputs;
        public ObservableCollection<ConfigurableViewModel> Outputs
        {
            get { return _outputs; }
            set { SetProperty<ObservableCollection<ConfigurableViewModel>>(ref _outputs, value); }
        }

        private ConfigurableViewModel _selectedConfigurableViewModel;
        public ConfigurableViewModel SelectedConfigurableViewModel 
        { 
            get { return _selectedConfigurableViewModel; }
            set { SetProperty(ref _selectedConfigurableViewModel, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Register stride between consecutive outputs.
        /// </summary>
        static int _baseReg = 32 * 1; // 32

        public OutputConfigureViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            _outputs = new ObservableCollection<ConfigurableViewModel>();
            // Runs for i from 0 to 5, giving six outputs. For example, i = 2 gives register 2 × 32
            // + 1024 = 1088 and output number 3.
            for (int i = 0; i <= 5; i++)
            {
                int reg = i * _baseReg + 1024;
                Outputs.Add(new OutputViewModel(dvm, precision, reg, i + 1));
            }

            // Selects the first output so the grid has an object to show as soon as it opens.
            SelectedConfigurableViewModel = Outputs[0];
        }
        #endregion
    }
}
