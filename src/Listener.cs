/*
 * Application entry point that runs either as a setup dialog or, given a "run" argument, as a
 * background host for the payment web service. OnStartup ends other copies of the same executable
 * in this session, builds the shared Config and then starts ServiceHoster. Session events stop the
 * host when the user locks, logs off or disconnects, and start it again on unlock or reconnect.
 * Restart and Start launch the program as a new process and shut this one down.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace AgnosticPaymentListener
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class Listener : Application
    {
        private static Config _configuration;
        public  static Config Configuration
        {
            get
            {
                // Assigned in OnStartup; all the other classes log through it, so it has to be
                // read only after startup has run.
                return _configuration;
            }
        }



        [STAThread]
        protected override void OnStartup(StartupEventArgs e)
        {
            // Kill any other instances of this program in the current session
            var exeName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // Only processes with the same file name in the same session are ended; copies in
            // other user sessions keep running.
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(exeName).Where(i => (i.Id != currentProcess.Id) && (i.SessionId == currentProcess.SessionId)))
            {
                // Stop that process!
                process.Kill();
            }

            base.OnStartup(e);
            // Arguments are compared after ToLower, so "RUN" and "Run" also select service mode.
            var startServices = Environment.GetCommandLineArgs().Any(i => i.ToLower() == "run");
            _configuration = new Config(currentProcess.Id, startServices);

            if (!startServices)
            {
                new InstallProps().ShowDialog();
                return;
            }

            // Payment windows open and close while the host must stay up, so the process ends only
            // through an explicit Shutdown call.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            SystemEvents.SessionSwitch += OnSessionSwitch;

            /*
             * Since this application is Console app (so I can't derive from Window, which hides the app from the TaskBar), 
             * we'll create a dummy, empty window so that this application does not show in the Tray
             */
            try
            {
                MainWindow = new Window();
                MainWindow.ShowInTaskbar = false;
                MainWindow.Left = -1000D;
                MainWindow.Top = -1000D;

                // Shown off screen and closed at once; any failure here is ignored and startup
                // continues.
                MainWindow.Show();
                MainWindow.Close();
            }
            catch (Exception)
            {
            }

            // Start the Service and Taskbar Icon
            ServiceHoster.Start();

            // Run a test request when asked on the command line
            if (Environment.GetCommandLineArgs().Any(i => i.ToLower() == "test"))
            {
                Configuration.RunTestRequest();
            }
        }
       
        private void OnSessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            Configuration.Log.Write(null, "Starting OnSessionSwitch Reason: {0}", e.Reason);
            // Any other reason, such as a remote control change, leaves the host as it is.
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                case SessionSwitchReason.SessionUnlock:
                    ServiceHoster.Start();
                    break;

                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                case SessionSwitchReason.SessionLogoff:
                case SessionSwitchReason.SessionLock:
                    ServiceHoster.Stop();
                    break;
            }
            Configuration.Log.Write(null, "Finished OnSessionSwitch Reason: {0}", e.Reason);
        }

        public static void Restart()
        {
            Configuration.Log.Write(null, "Starting Restart");

            ServiceHoster.Stop();
            var args = Environment.GetCommandLineArgs();
            // Element 0 is the executable path, so only the real arguments, for example "run
            // test", are passed to the new process.
            var arguments = string.Join(" ", args.Skip(1));
            Configuration.Log.Write(null, "Finished Restart");

            System.Diagnostics.Process.Start(args[0], arguments);
            Current.Shutdown();
        }

        public static void Start()
        {
            // Shutdown is requested before the new process starts; the new instance also ends any
            // copy still running in this session during its own startup.
            Current.Shutdown();
            
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(Configuration.ExeFolder, Configuration.ExeProgram), "run")
            {
                WorkingDirectory = Configuration.ExeFolder,
                UseShellExecute = true
            });
        }
    }
}
