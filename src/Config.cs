/*
 * Builds the program's settings in layers: built-in defaults, then values from config.ini in the
 * executable's folder, then key=value command-line arguments. The session log is created between
 * those layers because it needs ExeFolder and the ini's logging flag. The command line's log
 * setting is applied only after the finished settings have been written to the log. Save writes
 * the current values back to config.ini, and GetIniFile is the single place that locates that
 * file. RunTestRequest sends one sample payment through the hosted service on a background task.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using System.IO;
using System.Security.AccessControl;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;

namespace AgnosticPaymentListener
{
    /// <summary>
    /// The Config class contains the programs configuration.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// List of properties to skip when logging
        /// </summary>
        private static string[] skipProperties = new string[] { "ExeFolder", "SessionID", "ExeProgram", "Log" };


        /// <summary>
        /// The program's logger.
        /// </summary>
        private Logger _logger;
        /// <summary>
        /// Read-only access to the logger that the constructor creates; callers such as
        /// OverrideConfig and Save depend on it being assigned before they run.
        /// </summary>
        public Logger Log { get { return _logger; } }

        /// <summary>
        /// The unique id associated with the user session.
        /// </summary>
        public int SessionID { get; set; }

        /// <summary>
        /// The program's title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Port used to listen for Payment requests.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The program window's height.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The program window's width.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// The name of the executable program
        /// </summary>
        public string ExeProgram { get; private set; }

        /// <summary>
        /// The folder the program is running in. 
        /// </summary>
        public string ExeFolder { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Config"/> class.
        /// </summary>
        public Config(int sessionID, bool createIniFile = false)
        {
            // Logging stays off unless config.ini holds a Logging/Enabled value that parses as
            // true.
            bool enabled = false;

            // These defaults survive whenever config.ini is absent or a value in it is missing or
            // unparsable.
            Title = "Agnostic Payment Listener";
            Port = 80;
            Height = 700;
            Width = 500;
            SessionID = sessionID;
            // GetCallingAssembly is the assembly whose code called this constructor; its full path
            // is split so ExeFolder gets the directory and ExeProgram keeps only the file name.
            ExeProgram = Assembly.GetCallingAssembly().Location;
            ExeFolder = Path.GetDirectoryName(ExeProgram);
            ExeProgram = Path.GetFileName(ExeProgram);


            // Passing false means a missing config.ini is never created here, so a first run
            // simply keeps the defaults.
            FileInfo iniFile = GetIniFile(false);
            if (iniFile.Exists)
            {
                IniParser parser = new IniParser(iniFile.FullName);
                // GetSetting returns null for a missing section or key, and lookups ignore case.
                // bool.TryParse accepts "True" or "false" in any case; any other text leaves
                // enabled false.
                string value = parser.GetSetting("Logging", "Enabled");
                if (!string.IsNullOrWhiteSpace(value))
                {
                    bool.TryParse(value, out enabled);
                }

                // Only a non-blank Title replaces the default.
                value = parser.GetSetting("Configuration", "Title");
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Title = value;
                }

                // int.TryParse fails on null, so a missing Port keeps 80; any parsable integer,
                // including zero or a negative, is taken as is.
                value = parser.GetSetting("Configuration", "Port");
                int portnumber = 0;
                if (int.TryParse(value, out portnumber))
                {
                    Port = portnumber;
                }

                // The lower-case key still matches the "Height" that Save writes, because the
                // parser compares keys case-insensitively.
                value = parser.GetSetting("Configuration", "height");
                double height = 0;
                if (double.TryParse(value, out height))
                {
                    Height = height;
                }

                value = parser.GetSetting("Configuration", "width");
                double width = 0;
                if (double.TryParse(value, out width))
                {
                    Width = width;
                }
            }

            // Each session gets its own log name, for example session 7 gives "log_7".
            string filePrefix = "log_";
            string filename = filePrefix + sessionID;
            _logger = new Logger(ExeFolder, filename, false) { IsEnabled = enabled };
            Log.Write(null, "Getting configuration");
            // Old logs are pruned by the shared "log_" prefix in the program folder, so other
            // files there are left alone.
            Log.DeleteOldLogs(30, ExeFolder, filePrefix);

            // The command line's logging choice is held back so that the line below is written
            // under the ini setting; only then does a log= argument switch logging on or off.
            enabled = OverrideConfig();
            Log.Write(null, "Initialized program  --> {0}", this);
            Log.IsEnabled = enabled;
        }

        /// <summary>
        /// Walks the command-line arguments after the program path, ignoring "run" in any case, and
        /// applies port, height, width and log keys matched case-insensitively. Arguments without
        /// '=', unknown keys and unparsable values change nothing. For example "port=8080 log=true"
        /// sets Port to 8080 and returns true. Without a log= argument the current logger flag is
        /// returned.
        /// </summary>
        private bool OverrideConfig()
        {
            bool enabled = Log.IsEnabled;
            IEnumerable<string> overrides = Environment.GetCommandLineArgs().Skip(1)
                                                       .Where(i => i.ToLower() != "run");

            if (overrides != null && overrides.Count() > 0)
            {
                Log.Write(null, "Starting OverrideConfig", null);
                foreach (string item in overrides)
                {
                    // Only the text between the first and second '=' is used, so "width=600=x"
                    // still sets Width to 600.
                    string[] pairs = item.Split(new char[] { '=' });
                    if (pairs.Length > 1)
                    {
                        int portnumber = 0;
                        double size = 0;
                        string value = pairs[1].Trim();

                        switch (pairs[0].ToLower())
                        {
                            case "port":
                                if (int.TryParse(value, out portnumber))
                                {
                                    Port = portnumber;
                                }
                                break;
                            case "height":
                                if (double.TryParse(value, out size))
                                {
                                    Height = size;
                                }
                                break;
                            case "width":
                                if (double.TryParse(value, out size))
                                {
                                    Width = size;
                                }
                                break;
                            case "log":
                                // An unparsable log value such as "yes" sets the result to false.
                                bool.TryParse(value, out enabled);
                                break;
                        }
                    }

                }

                Log.Write(null, "Finished OverrideConfig", null);
            }

            return enabled;
        }

        /// <summary>
        /// Returns at once when ServiceHoster.ServiceUrl is blank. Otherwise it queues a task that
        /// builds an HTTP client for that URL, sends a fixed sample request through Process, and
        /// then asks GetResults for the ForeignKey it got back. Every exception is caught inside
        /// the task, so the caller never learns the outcome.
        /// </summary>
        public void RunTestRequest()
        {
            if (string.IsNullOrWhiteSpace(ServiceHoster.ServiceUrl))
            {
                return;
            }
                                      
            Task.Factory.StartNew(() =>
            {
                try
                {
                    WebHttpBinding webBinding = new WebHttpBinding();
                    ChannelFactory<IAgnosticPaymentListenerService> web_httpChannel = new ChannelFactory<IAgnosticPaymentListenerService>(webBinding, ServiceHoster.ServiceUrl);
                    // WebHttpBehavior makes the channel map each contract call onto a plain HTTP
                    // request instead of a SOAP message.
                    web_httpChannel.Endpoint.Behaviors.Add(new WebHttpBehavior());
                    IAgnosticPaymentListenerService channel = web_httpChannel.CreateChannel();

                    // Disposing the channel closes it before the factory that created it is closed
                    // below.
                    using (channel as IDisposable)
                    {
                        PaymentRequest request = new PaymentRequest() {
                            VendorUrl = "https://secure1.paymentus.com/rotp/SNGO",
                            AutoCloseAcceptedWindowTime = "1",
                            DesktopPayment = "true",
                            SPSSystem = "OP",
                            PaymentMethodCategory = "CC",
                            Amount = "12.34",
                            PaymentTypeCode = "9999"
                        };
                        PaymentRequestResponse response = channel.Process(request);
                        channel.GetResults(response.ForeignKey);
                    }
                    web_httpChannel.Close();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Looks for config.ini in the current ExeFolder, so changing ExeFolder changes which file
        /// is read or written. When asked to create a missing file, it creates it empty, pauses
        /// half a second, grants Everyone full control through the file's ACL, and returns a fresh
        /// FileInfo.
        /// </summary>
        public FileInfo GetIniFile(bool createIniFile = false)
        {
            string filePath = Path.Combine(ExeFolder, "config.ini");
            FileInfo file = new FileInfo(filePath);

            if (!file.Exists & createIniFile)
            {
                File.Create(filePath).Dispose();
                Thread.Sleep(500);
                FileSecurity fileSecurity = File.GetAccessControl(filePath);
                fileSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(filePath, fileSecurity);
                // The earlier FileInfo cached Exists as false, so a new one reports the created
                // file.
                file = new FileInfo(filePath);
            }

            return file;
        }

        /// <summary>
        /// Writes the Listener's properties to the config.ini file.
        /// </summary>
        public void Save()
        {
            // Writes the same sections and keys that the constructor reads, replacing the whole
            // file and creating it first if needed. A logging flag that is on is written as
            // "Enabled=True", which bool.TryParse reads back.
            StringBuilder inifile = new StringBuilder();
            inifile.AppendLine("[Logging]");
            inifile.AppendFormat("Enabled={1}", Environment.NewLine, Log.IsEnabled);
            inifile.AppendLine();
            inifile.AppendLine();
            inifile.AppendLine("[Configuration]");
            inifile.AppendFormat("Title={1}", Environment.NewLine, Title);
            inifile.AppendFormat("{0}Port={1}", Environment.NewLine, Port);
            inifile.AppendFormat("{0}Height={1}", Environment.NewLine, Height);
            inifile.AppendFormat("{0}Width={1}", Environment.NewLine, Width);

            File.WriteAllText(GetIniFile(true).FullName, inifile.ToString());
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Renders every public instance property except those in skipProperties as Name:Value
            // pairs joined by ", ", for example "Title:Agnostic Payment Listener, Port:80,
            // Height:700, Width:500"; the order follows reflection.
            StringBuilder result = new StringBuilder();

            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToList()
                     .ForEach(prop => {
                                          if (skipProperties.Contains(prop.Name)) { return; }
                                          lock (result)
                                          {
                                              if (result.Length > 0)
                                              {
                                                  result.Append(", ");
                                              }

                                              result.AppendFormat("{0}:{1}", prop.Name, prop.GetValue(this, null));
                                          }
                                      }
                     );
            return result.ToString();
        }
    }
}
