/*
 * Code-behind for a WPF password dialog with a login tab and a configuration-password tab; it
 * forwards each user action to the DevicePasswordWindowViewModel set as its DataContext. On load
 * it removes the system menu from the native window style, then picks the tab and the focused box
 * from the view model's IsLogin. Each PasswordBox change is passed with its Tag to SetPassword,
 * and unloading disposes the view model. The DataContext must be that view model before Loaded
 * fires, because most handlers cast it without a null check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Security;

namespace Peldenor.Configuration.SmartSensor {

  public partial class DevicePasswordWindowView : Window {
    #region Imports and constants
    [DllImport("user32.dll", SetLastError = true)]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    private const int GWL_STYLE = -16;
    private const int WS_SYSMENU = 0x80000;
    #endregion

    public DevicePasswordWindowView() {
      InitializeComponent();
      this.Loaded += DevicePasswordWindowView_Loaded;
      this.Unloaded += DevicePasswordWindowView_Unloaded;
    }

    void DevicePasswordWindowView_Loaded(object sender, RoutedEventArgs e) {
      var wndHandle = new WindowInteropHelper(this).Handle;
      // Clearing WS_SYSMENU hides the title-bar system menu and close box, so the dialog is left
      // through its own buttons, which call the view model's Close or action methods.
      SetWindowLong(wndHandle, GWL_STYLE, GetWindowLong(wndHandle, GWL_STYLE) & ~WS_SYSMENU);

      // Tab index 1 is the login tab and 0 the configuration tab; the box on the chosen tab gets
      // keyboard focus below.
      tabs.SelectedIndex = (this.DataContext as DevicePasswordWindowViewModel).IsLogin ? 1 : 0;
      if (!(this.DataContext as DevicePasswordWindowViewModel).IsLogin) {
        configPwd.Focus();
      } else {
        loginPwd.Focus();
      }
    }

    void DevicePasswordWindowView_Unloaded(object sender, RoutedEventArgs e) {
      (this.DataContext as DevicePasswordWindowViewModel).Dispose();
      GC.SuppressFinalize(this);
    }

    void PasswordChanged(object sender, RoutedEventArgs e) {
      var passwordBox = sender as PasswordBox;
      if (passwordBox == null) {
        return;
      }
      (this.DataContext as DevicePasswordWindowViewModel)?.SetPassword(passwordBox.SecurePassword, passwordBox.Tag.ToString());
    }

    async void Login_Click(object sender, RoutedEventArgs e) {
      await (this.DataContext as DevicePasswordWindowViewModel).Login();
    }

    void ResetLogin_Click(object sender, RoutedEventArgs e) {
      (this.DataContext as DevicePasswordWindowViewModel).ResetLogin();
    }

    void SavePassword_Click(object sender, RoutedEventArgs e) {
      (this.DataContext as DevicePasswordWindowViewModel).SaveConfigurationPassword();
    }

    void Close_Click(object sender, RoutedEventArgs e) {
      (this.DataContext as DevicePasswordWindowViewModel).Close();
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var viewModel = this.DataContext as DevicePasswordWindowViewModel;
      // Both configuration boxes are emptied on any tab change, even when there is no view model,
      // so a half-typed password does not carry over to the next visit.
      configPwd.Clear();
      configPwdConfirm.Clear();
      if (viewModel == null) {
        return;
      }
      viewModel.ClearError();
    }
  }
}
