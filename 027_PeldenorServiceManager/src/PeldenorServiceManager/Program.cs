/*
 * Starts the gateway as a Windows service, or, when the first argument is "-c", as an interactive
 * process with a tray icon. In interactive mode it starts the service host directly and hides its
 * window by reparenting it under the shell window. It then runs a message loop so the tray menu
 * keeps responding. Restore reparents the window to the desktop window and Hide moves it back
 * under the shell. The two menu items switch each other's enabled state so only the applicable
 * action is offered. Exit removes the tray icon and ends the process with code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;
using Peldenor.Logger;
using Peldenor.Sensor.Utils;

namespace Peldenor.Infrastructure.ServiceManager
{
    static class Program
    {
        static NotifyIcon tray;
        /// <summary>
        /// Main window handle captured at startup; it is IntPtr.Zero if the process has no main
        /// window.
        /// </summary>
        private static IntPtr processHandle;

        //Window Handles
        private static IntPtr WinShell;
        private static IntPtr WinDesktop;

        //Menu item handles
        static MenuItem HideMenu;
        static MenuItem RestoreMenu;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {

            //Remove the old log file.
            try
            {
                // Any failure here, such as a locked file, is swallowed so startup still goes
                // ahead.
                var logPath = Path.Combine(EnvUtil.GetCurrentExePath(), "logs", "peldenor.app.log.txt");
                if (File.Exists(logPath) == true)
                {
                    File.Delete(logPath);
                }
            }
            catch
            {
            }

            // No arguments, or any first argument other than "-c", falls through to service mode.
            if (args.Length != 0 && args[0] == "-c")
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "run.ico");



                tray = new NotifyIcon();
                tray.Icon = new System.Drawing.Icon(path);
                tray.Visible = true;
                tray.Text = "Peldenor Enterprise Gateway";
                ContextMenu trayMenu = new ContextMenu();
                HideMenu = new MenuItem("Hide", Minimize_Click);
                RestoreMenu = new MenuItem("Restore", Maximize_Click);

                trayMenu.MenuItems.Add(RestoreMenu);

                trayMenu.MenuItems.Add(HideMenu);

                trayMenu.MenuItems.Add("Exit", CleanExit);
                tray.ContextMenu = trayMenu;

                processHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                try
                {
                    WinShell = GetShellWindow();
                    WinDesktop = GetDesktopWindow();
                }
                catch (Exception) // user32 does not exist off Windows
                {
                }


                //Start the actual service.
                Run();

                // The window starts hidden, which also leaves only Restore enabled in the menu.
                ResizeWindow(false);

                // Application.Run with no form pumps messages until Application.Exit; the tray
                // menu's click handlers depend on this loop.
                Application.Run();
            }
            else
            {
                PeldenorServiceHost _host = new PeldenorServiceHost();
                // ServiceBase.Run blocks while the service control manager runs the service.
                ServiceBase.Run(new ServiceBase[] {_host});
            }
        }

        private static void Run()
        {
            PeldenorServiceHost _host = new PeldenorServiceHost();
            // Start is called with null arguments outside the service control manager, and the
            // host reference is dropped when Run returns.
            _host.Start(null);
        }

        private static void CleanExit(object sender, EventArgs e)
        {
            tray.Visible = false;
            Application.Exit();
            // Environment.Exit ends the process even if other foreground threads are still
            // running.
            Environment.Exit(1);
        }

        /// <summary>
        /// Minimize the window to the tray
        /// </summary>
        private static void Minimize_Click(object sender, EventArgs e)
        {
            ResizeWindow(false);
        }

        /// <summary>
        /// Maximize the window from the tray.
        /// </summary>
        private static void Maximize_Click(object sender, EventArgs e)
        {
            ResizeWindow(true);
        }

        /// <summary>
        /// Restore defaults to true; passing false hides the window.
        /// </summary>
        private static void ResizeWindow(bool Restore = true)
        {
            if (Restore)
            {
                RestoreMenu.Enabled = false;
                HideMenu.Enabled = true;

                try { SetParent(processHandle, WinDesktop); } catch (Exception) { }
            }
            else
            {
                RestoreMenu.Enabled = true;
                HideMenu.Enabled = false;

                try { SetParent(processHandle, WinShell); } catch (Exception) { }
            }
        }
    }
}
