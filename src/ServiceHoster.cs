/*
 * Opens and closes the local web endpoint of the payment service together with its
 * notification-area icon. Start reserves the URL with netsh and hosts
 * AgnosticPaymentListenerService on a WebHttpBinding at localhost on the configured port. It then
 * builds the icon's menu for logs, restart, configuration and uninstall. Stop closes the host and
 * disposes the icon. Listener calls Start at startup and on unlock or reconnect, and Stop on lock,
 * logoff, disconnect and Restart, so calls are expected to alternate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Windows.Forms;

namespace AgnosticPaymentListener
{
    public class ServiceHoster
    {
        /// <summary>
        /// These hold the current host and icon from one Start until the matching Stop.
        /// </summary>
        private static ServiceHost Service { get; set; }
        private static NotifyIcon NotifyIcon { get; set; }
        public static String ServiceUrl { get; private set; }

        public static void Stop()
        {
            Listener.Configuration.Log.Write(null, "Starting CloseListenerService");
            try
            {
                if (Service != null)
                {
                    // Close is skipped for a host that is already closed; an error during it leads
                    // to an abort instead.
                    if (Service.State != CommunicationState.Closed)
                    {
                        Service.Close();
                    }
                    Service = null;
                }
            }
            catch (Exception)
            {
                Service.Abort();
                Service = null;
            }
            Listener.Configuration.Log.Write(null, "Finished CloseListenerService");

            Listener.Configuration.Log.Write(null, "Starting RemoveTaskbarIcon");
            try {
                // Icon errors are swallowed so that Stop always reaches its final log line.
                if (NotifyIcon != null)
                {
                    NotifyIcon.Dispose();
                }
            }
            catch (Exception)
            {
            }
            Listener.Configuration.Log.Write(null, "Finished RemoveTaskbarIcon");
        }

        public static void Start()
        {
            // Port comes from the shared Config; port 8080, for instance, gives the path
            // /PaymentEngineService on localhost port 8080.
            ServiceUrl = String.Format("http://localhost:{0}/PaymentEngineService", Listener.Configuration.Port);
            Listener.Configuration.Log.Write(null, "Starting OpenListenerService --> {0}", ServiceUrl);

            // Add the permission allowing the current user to communicate as administator (within this executable as an option)
            var urlPermission = ServiceUrl.Replace("localhost", "+");
            // The reservation uses the wildcard host "+" with a trailing slash, so port 8080
            // reserves host + on port 8080 with path /PaymentEngineService/ for Everyone, which
            // lets a non-administrator process listen there.
            var netsh = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "netsh.exe");
            var process = new System.Diagnostics.Process()
            {
                StartInfo =
                {
                    FileName = netsh,
                    Arguments = "http add urlacl url = " + urlPermission + "/ user=Everyone",
                    // Hides command DOS window
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    UseShellExecute = false
                }
            };

            // Execute the command
            process.Start();
            // A non-zero exit whose output says the file already exists is treated as success,
            // since netsh answers that way when the reservation was made earlier.
            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                var message = process.StandardOutput.ReadToEnd();
                if (!message.ToLower().Contains("cannot create a file when that file already exists"))
                {
                    // Any other failure is printed to the console; after a key press the process
                    // exits with code 1, so the host is never opened.
                    Console.WriteLine(message);
                    Console.WriteLine(process.StandardError.ReadToEnd());
                    Console.WriteLine();
                    Console.WriteLine("Press any key to return.");
                    Console.ReadKey();
                    Environment.Exit(1);
                }
            }
            process.Dispose();

            // Setup data to allow big requests/responses
            Service = new ServiceHost(typeof(AgnosticPaymentListenerService), new Uri(ServiceUrl));
            WebHttpBinding binding = new WebHttpBinding();
            // Exact makes the endpoint match only the host name given in the URL, localhost,
            // rather than any name for the machine.
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;
            // Every size quota is raised to Int32.MaxValue so that large requests and responses
            // are not rejected by the binding's default limits.
            binding.MaxBufferSize = Int32.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            // Endpoint
            var endpoint = Service.AddServiceEndpoint(typeof(IAgnosticPaymentListenerService), binding, ServiceUrl);
            var behavior = new WebHttpBehavior();
            // Lets WCF choose XML or JSON per request, based on the Accept header or the format of
            // the request itself.
            behavior.AutomaticFormatSelectionEnabled = true;
            endpoint.Behaviors.Add(behavior);

            // Start the AgnosticPaymentListener Service
            Service.Open();
            Listener.Configuration.Log.Write(null, "Finished OpenListenerService");

            Listener.Configuration.Log.Write(null, "Starting CreateTaskbarIcon");
            NotifyIcon = new NotifyIcon();

            // Embedded resource names are the default namespace followed by the file name.
            var iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AgnosticPaymentListener.Payment.ico");
            NotifyIcon.Icon = new System.Drawing.Icon(iconStream);
            NotifyIcon.Visible = true;
            NotifyIcon.Text = Listener.Configuration.Title;

            var menu = new ContextMenu();
            // Starting at -1 and pre-incrementing numbers the items 0 to 3 in the order they are
            // created below.
            var index = -1;

            var appShowLogs = new MenuItem();
            appShowLogs.Index = ++index;
            appShowLogs.Text = "Show logs";
            appShowLogs.Click += (sender, e) =>
            {
                Listener.Configuration.Log.Write(null, "User clicked Show logs");

                var notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe");
                var logFile = Listener.Configuration.Log.LogFile;

                Process.Start(new ProcessStartInfo(notepad, logFile)
                {
                    WorkingDirectory = Listener.Configuration.ExeFolder
                });
            };

            var appRestart = new MenuItem();
            appRestart.Index = ++index;
            appRestart.Text = "Restart";
            appRestart.Click += (sender, e) =>
            {
                Listener.Configuration.Log.Write(null, "User clicked Restart");

                Listener.Restart();
            };
         

            var appConfig = new MenuItem();
            appConfig.Index = ++index;
            appConfig.Text = "Configuration";
            appConfig.Click += (sender, e) =>
            {
                Listener.Configuration.Log.Write(null, "User clicked Configuration");

                var notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe");
                // The write time before editing is kept so it can be compared once Notepad exits.
                var iniInfo = Listener.Configuration.GetIniFile(true);
                var lastChangedTS = iniInfo.LastWriteTimeUtc;

                var notepadProcess = Process.Start(notepad, iniInfo.FullName);
                // The wait runs on a background task so the menu click returns at once; only a
                // newer write time, meaning a save, triggers Restart, while closing without saving
                // changes nothing.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Wait for the user to finish saving
                    notepadProcess.WaitForExit();

                    iniInfo = new FileInfo(iniInfo.FullName);
                    if (iniInfo.LastWriteTimeUtc > lastChangedTS)
                    {
                        Listener.Configuration.Log.Write(null, "User saved configuration file -- Restarting");
                        Listener.Restart();
                    }
                });
            };

            var appUninstall = new MenuItem();
            appUninstall.Index = ++index;
            appUninstall.Text = "Uninstall";
            appUninstall.Click += (sender, e) =>
            {
                Listener.Configuration.Log.Write(null, "User clicked Uninstall");

                if (MessageBox.Show("Are you sure you want to uninstall?", "Confirm Uninstall", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // Stop all Services...
                Stop();

                // Every shortcut in the all-users Startup folder is inspected, and only those
                // whose target is this executable's full path are deleted.
                var startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);

                Directory.GetFiles(startupFolder, "*.lnk").ToList().ForEach(file =>
                {
                    var shell = new IWshRuntimeLibrary.WshShell();
                    var shortcut = shell.CreateShortcut(file) as IWshRuntimeLibrary.IWshShortcut;
                    if ((shortcut != null) && (shortcut.TargetPath == Path.Combine(Listener.Configuration.ExeFolder, Listener.Configuration.ExeProgram)))
                    {
                        File.Delete(file);
                    }
                });

                // Close everything
                System.Windows.Application.Current.Shutdown();

                // Deleting to the last
                var cmd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");
                // cmd waits five seconds so this process can exit, then quietly removes the whole
                // program folder; its working directory is set to Program Files rather than the
                // folder being removed.
                var arguments = "/c \"timeout /t 5 /nobreak > nul & rd /s /q \"" + Listener.Configuration.ExeFolder + "\"\"";
                Process.Start(new ProcessStartInfo(cmd, arguments)
                 {
                     WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                 });
            };

            menu.MenuItems.Add(appShowLogs);
            menu.MenuItems.Add(appRestart);
            menu.MenuItems.Add(appConfig);
            menu.MenuItems.Add(appUninstall);

            // The menu is attached only after all four items have been added.
            NotifyIcon.ContextMenu = menu;
            Listener.Configuration.Log.Write(null, "Finished CreateTaskbarIcon");
        }
    }
}
