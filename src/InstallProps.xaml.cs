using System;
using System.IO;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using IWshRuntimeLibrary;


namespace AgnosticPaymentListener
{
    /// <summary>
    /// Interaction logic for InstallProps.xaml
    /// </summary>
    public partial class InstallProps : Window
    {
        /// <summary>
        /// Port Number Dependency Property
        /// </summary>
        public static readonly DependencyProperty PortNumberProperty =
            DependencyProperty.Register("PortNumber", typeof(string), typeof(InstallProps), new PropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Screen title dependency property. 
        /// </summary>
        public static readonly DependencyProperty ScreenTitleProperty =
            DependencyProperty.Register("ScreenTitle", typeof(string), typeof(InstallProps), new PropertyMetadata("Installer"));

        /// <summary>
        /// IsValidPortNumber dependency property
        /// </summary>
        public static readonly DependencyProperty IsValidPortNumberProperty =
            DependencyProperty.Register("IsValidPortNumber", typeof(bool), typeof(InstallProps), new PropertyMetadata(true));



        /// <summary>
        /// Gets or sets the port number.
        /// </summary>
        public string PortNumber
        {
            // Held as text for the textbox binding. Every change reruns IsPortNumberValid through
            // OnDependencyPropertyChanged.
            get { return (string)GetValue(PortNumberProperty); }
            set { SetValue(PortNumberProperty, value); }
        }

        /// <summary>
        /// Gets or sets the screen title
        /// </summary>
        public string ScreenTitle
        {
            get { return (string)GetValue(ScreenTitleProperty); }
            set { SetValue(ScreenTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the port number is valid
        /// </summary>
        public bool IsValidPortNumber
        {
            get { return (bool)GetValue(IsValidPortNumberProperty); }
            set { SetValue(IsValidPortNumberProperty, value); }
        }

        /// <summary>
        /// The maximum allowed port number.
        /// </summary>
        private int MaxPortNumber = 65535;


        /// <summary>
        /// Initializes a new instance of the <see cref="InstallProps" /> class.
        /// </summary>
        public InstallProps()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's dependency properties.
            DataContext = this;
            ScreenTitle = Listener.Configuration.Title + " Installer";
            PortNumber = Listener.Configuration.Port.ToString();
            // Sets the flag for the configured port before the user edits it.
            IsPortNumberValid();
            // Moves focus into the first focusable control once the window is shown.
            Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Checks whether the port number textbox is valid.
        /// </summary>
        private bool IsPortNumberValid()
        {
            int number = 0;
            // The valid range is 1 to 65535, so 0, 65536 and empty text are all invalid.
            IsValidPortNumber = (int.TryParse(PortNumber, out number) && number > 0) && (!(number > MaxPortNumber));
            return IsValidPortNumber;
        }

        /// <summary>
        /// Handles the Clicked event of the OnInstallClicked control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OnInstallClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                int portnumber = 0;
                // The parsed value is used only when IsValidPortNumber holds.
                int.TryParse(PortNumber, out portnumber);

                if (IsValidPortNumber)
                {
                    var programFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    var targetFolder = Path.Combine(programFilesDirectory, "ZenlaVel Public Sector", "Agnostic Payment Listener");
                    // The access rule is added only when the folder is created here. An existing
                    // folder keeps its current rules.
                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                        Thread.Sleep(500);
                        DirectorySecurity folderSecurity = Directory.GetAccessControl(targetFolder);
                        // With no inheritance flags, the rule applies to the folder itself and is
                        // not inherited by the files inside it.
                        folderSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.CreateFiles, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                        Directory.SetAccessControl(targetFolder, folderSecurity);
                    }

                    string sourceExeFile = Path.Combine(Listener.Configuration.ExeFolder, Listener.Configuration.ExeProgram);
                    string targetExeFile = Path.Combine(targetFolder, Listener.Configuration.ExeProgram);
                    // Skips the copy when the program is already running from the target folder.
                    if (sourceExeFile != targetExeFile)
                    {
                        System.IO.File.Copy(sourceExeFile, targetExeFile, true);
                    }

                    // The shortcut in the all-users Startup folder launches the copied program
                    // with run, which OverrideConfig ignores.
                    var commonStartupFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                    var shortcutFileName = Path.GetFileNameWithoutExtension(Listener.Configuration.ExeProgram) + ".lnk";
                    var shortcutFile = Path.Combine(commonStartupFolder, shortcutFileName);

                    var shell = new WshShell();
                    var runtimeShortcut = shell.CreateShortcut(shortcutFile) as IWshShortcut;
                    runtimeShortcut.TargetPath = Path.Combine(targetFolder, Listener.Configuration.ExeProgram);
                    runtimeShortcut.Arguments = "run";
                    runtimeShortcut.WorkingDirectory = targetFolder;
                    runtimeShortcut.Save();

                    // ExeFolder must change before Save so config.ini is written to the target
                    // folder.
                    Listener.Configuration.ExeFolder = targetFolder;
                    Listener.Configuration.Port = portnumber;
                    Listener.Configuration.Save();

                    Listener.Start();
                }
            }
            catch (Exception ex)
            {
                // Shows the message, then the stack trace on the next line.
                MessageBox.Show(string.Format("{1}{0}{2}", Environment.NewLine, ex.Message, ex.StackTrace), "Error Installing");
            }
        }

        /// <summary>
        /// Determines whether [is text allowed] [the specified text].
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        private static bool IsTextAllowed(string text)
        {
            // Matches any character outside 0-9, so only ASCII digits pass. Empty text also
            // passes.
            Regex regex = new Regex("[^0-9]"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Called when [numeric text box pasting].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DataObjectPastingEventArgs"/> instance containing the event data.</param>
        private void OnNumericTextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Cancels pastes that carry no text.
            if (!e.DataObject.GetDataPresent(typeof(string)))
            {
                e.CancelCommand();
            }
            else
            {
                string text = (string)e.DataObject.GetData(typeof(string));

                int number = 0;
                // Only the pasted text is checked, not the text it forms with what is already in
                // the box. IsPortNumberValid still judges the result.
                if ((int.TryParse(text, out number)) && !(number > MaxPortNumber))
                {
                    return;
                }
                else
                {
                    e.CancelCommand();
                }
            }
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the OnNumericTextBoxPreviewTextInput control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        private void OnNumericTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Non-digit input is rejected before the range check.
            e.Handled = !IsTextAllowed(e.Text);
            if (!e.Handled)
            {
                int number = 0;
                // The candidate is the current text with the new character appended. For example,
                // 6553 plus 6 gives 65536 and is blocked, and a value too large for int fails the
                // parse and is blocked too.
                e.Handled = (!int.TryParse(PortNumber + e.Text, out number) || (number > MaxPortNumber));
            }
        }

        /// <summary>
        /// Handles changes of the window's dependency properties.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only PortNumber registers this callback, and the check limits it to that property.
            if (e.Property == PortNumberProperty)
            {
                (sender as InstallProps).IsPortNumberValid();
            }
        }
    }
}
