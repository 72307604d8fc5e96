using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using Microsoft.Win32;
using Brimeto.GNSSDirectUIInvoker.Properties;
using Vernacular;

namespace Brimeto.GNSSDirectUIInvoker
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the named mutex for the life of the process. Keeping it in a static field keeps
        /// the handle alive, so a second "operation" or "config" instance can see the first.
        /// </summary>
        private static Mutex _mutex = null;
        private static string _mutexGuid = "0151B6D1-BC83-4BB1-B16C-132A02C40A75";
        private static readonly String LogFileName = "GNSSDirectPermissions.txt";
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Six means the command word plus AppName, receiverName, allowId, denyId and receiverOp.
        /// Any extra arguments are ignored.
        /// </summary>
        private const Int32 _requiredOperationArgsCount = 6;            // The total number of arguments required to show the Operation Permission form
        /// <summary>
        /// Six means the command word plus four fixed values and at least one AffectedApplication.
        /// More than six adds more affected applications.
        /// </summary>
        private const Int32 _requiredConfigurationArgsCount = 6;        // The total number of arguments required to show the Configuration Permission form
        private Window _mainWindow;
        private string _logDirectoryPath;
        private string CompanyName;
        private string ProductName;

        protected override void OnStartup(StartupEventArgs startupArgs)
        {
            // Logging is set up before the arguments are checked, so runs with bad or missing
            // arguments still reach the log setup.
            ConfigureLogging();

            if (startupArgs.Args.Length < 1)
            {
                MessageBox.Show("Required command line parameters have not been supplied");
                Application.Current.Shutdown();
                return;
            }

            // Install the Vernacular language translations implementation
            Catalog.Implementation = VernacularImplementation;

            // Commands are compared after lower-casing, so "Operation", "CONFIG" and "config" are
            // all accepted.
            switch (startupArgs.Args[0].ToLower())
            {
                // Argument formatting for the "operation" command.  All arguments are required:
                //      Operation AppName receiverName allowId denyId receiverOp
                //
                case "operation":
                    PerformOperation(startupArgs);
                    break;

                // Argument formatting for the "config" command.  All arguments are required.  There can be multiple
                // occurrences of the AffectedApplication key:
                //      Config AppName receiverName allowId denyId AffectedApplication
                //
                case "config":
                    PerformConfiguration(startupArgs);
                    break;

                // Argument formatting for the "registerlegacyinfo" command.  Arguments are required.
                //      RegisterLegacyInfo ServerURL
                //
                case "registerlegacyinfo":
                    PerformRegisterLegacyInfo(startupArgs);
                    break;

                // An unknown command shuts down first and then shows the message. Shutdown is only
                // queued, so the box still appears before the process exits.
                default:
                    Application.Current.Shutdown();
                    MessageBox.Show("Invalid command line parameters have been supplied:\n\n" + String.Join(" ", startupArgs.Args));
                    break;
            }
        }

        /// <summary>
        /// Performs an operation per calling parameters:
        ///     Operation RequestingAppName ReceiverName allowId denyId ReceiverOperationType
        /// </summary>
        /// <param name="e"></param>
        private void PerformOperation(StartupEventArgs e)
        {
            // Check the mutex to see whether another operation is in effect
            if (IsAnotherInstanceRunning(_mutexGuid))
            {
                MessageBox.Show("Another instance is already running");
                Application.Current.Shutdown();
                return;
            }

            // Check the command-line for required arguments for an operation
            if (e.Args.Length < _requiredOperationArgsCount)
            {
                MessageBox.Show("Not enough command line parameters have been supplied for the \"operation\" command:\n\n" + String.Join(" ", e.Args));
                Application.Current.Shutdown();
                return;
            }

            _mainWindow = CreateOperationForm(e.Args);
            _mainWindow.Show();
        }

        /// <summary>
        /// Performs an configuration operation per calling parameters:
        ///     Config RequestingAppName ReceiverName allowId denyId AffectedApplication [ AffectedApplication ... ]
        /// </summary>
        /// <param name="e"></param>
        private void PerformConfiguration(StartupEventArgs e)
        {
            // Check the mutex to see whether another operation is in effect
            if (IsAnotherInstanceRunning(_mutexGuid))
            {
                MessageBox.Show("Another instance is already running");
                Application.Current.Shutdown();
                return;
            }

            // Check the command-line for required arguments for a configuration
            if (e.Args.Length < _requiredConfigurationArgsCount)
            {
                MessageBox.Show("Not enough command line parameters have been supplied for the \"config\" command:\n\n" + String.Join(" ", e.Args));
                Application.Current.Shutdown();
                return;
            }

            _mainWindow = CreateConfigurationForm(e.Args);
            _mainWindow.Show();
        }

        /// <summary>
        /// Register the legacy URI in the registry value "GNSSDirectServerUri".
        /// </summary>
        /// <param name="e"></param>
        private void PerformRegisterLegacyInfo(StartupEventArgs e)
        {
            // With no server address the app exits silently and the registry is not touched.
            if (e.Args.Length < 2)
            {
                Application.Current.Shutdown();
                return;
            }

            // Open/Create the registry key for the status application
            RegistryKey rootKey = Registry.CurrentUser.CreateSubKey(@"Software\Brimeto\GNSSStatus");

            // Update the registry entry
            rootKey.SetValue("GNSSDirectServerUri", e.Args[1]);
            rootKey.Close();
            rootKey = null;

            // Can't let the user see this, so just close the app
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Requests initial ownership of the named mutex. createdNew is false when another process
        /// already holds a mutex of that name. That is the only test made; the mutex is never
        /// waited on.
        /// </summary>
        private static bool IsAnotherInstanceRunning(string identifier)
        {
            bool createdNew = true;

            _mutex = new Mutex(true, identifier, out createdNew);

            return !createdNew;
        }

        /// <summary>
        /// Create the Operation Permission UI form dependant upon an array of parameters dervied from a passed in string array
        /// </summary>
        /// <param name="args"></param>
        /// <returns>Window object</returns>
        private Window CreateOperationForm( string[] args )
        {
            // Pre-increment reads args[1] through args[5] in order, skipping the command word at
            // args[0]. Reordering these reads would shift every field.
            int ndx = 0;

            OperationRequestInfo requestInfo = new OperationRequestInfo();
            requestInfo.RequestingAppName = args[++ndx];
            requestInfo.ReceiverName = args[++ndx];


            // Guid.Parse throws on text that is not a GUID. The result is normalised to lowercase
            // "D" format, so the event name is the same whatever case or braces the caller used.
            String allowIdEvtName = @"Global\" + Guid.Parse(args[++ndx]).ToString();
            String denyIdEvtName = @"Global\" + Guid.Parse(args[++ndx]).ToString();
            // If either event is missing or access is denied, the exception is swallowed. AllowId,
            // and possibly DenyId, then stay unset and the form is still created.
            try
            {
                requestInfo.AllowId = System.Threading.EventWaitHandle.OpenExisting(allowIdEvtName);
                requestInfo.DenyId = System.Threading.EventWaitHandle.OpenExisting(denyIdEvtName);
            }
            catch (Exception)
            {

            }

            // Switch over the type of operation to perform.
            switch (args[++ndx].ToLower())
            {
                case "installoption":
                    requestInfo.ReceiverOperation = ReceiverOperationType.InstallOption;
                    break;

                case "powerdown":
                    requestInfo.ReceiverOperation = ReceiverOperationType.PowerDown;
                    break;

                case "reset":
                    requestInfo.ReceiverOperation = ReceiverOperationType.Reset;
                    break;

                case "nmea":
                    requestInfo.ReceiverOperation = ReceiverOperationType.NMEA;
                    break;

                case "nmeaonconnectedport":
                    requestInfo.ReceiverOperation = ReceiverOperationType.NMEAOnConnectedPort;
                    break;

                default:
                    break;
            }

            return new OperationUserPermissionForm(requestInfo);
        }

        /// <summary>
        /// Create the Configuration Permission UI form dependant upon an array of parameters dervied from a passed in string array
        /// </summary>
        /// <param name="args"></param>
        /// <returns>Window object</returns>
        private Window CreateConfigurationForm( string[] args )
        {
            int ndx = 0;

            ConfigurationRequestInfo requestInfo = new ConfigurationRequestInfo();
            requestInfo.RequestingAppName = args[++ndx];
            requestInfo.ReceiverName = args[++ndx];

            String allowIdEvtName = @"Global\" + Guid.Parse(args[++ndx]).ToString();
            String denyIdEvtName = @"Global\" + Guid.Parse(args[++ndx]).ToString();
            try
            {
                requestInfo.AllowId = System.Threading.EventWaitHandle.OpenExisting(allowIdEvtName);
                requestInfo.DenyId = System.Threading.EventWaitHandle.OpenExisting(denyIdEvtName);
            }
            catch (Exception)
            {

            }

            // gather up the applications that are affected by this operation
            for (int i = 5; i < args.Length; i++)
            {
                requestInfo.AffectedApplications.Add(args[i]);
            }

            return new ConfigurationUserPermissionForm(requestInfo);
        }

        /// <summary>
        /// A new ResourceManager and catalog are built on each read. OnStartup reads this once.
        /// </summary>
        private Catalog VernacularImplementation
        {
            get
            {
                ResourceManager resourceManager = new ResourceManager(GetResourceStringName("Strings"),
                                                  Assembly.GetExecutingAssembly());
                return new ResourceCatalog { GetResourceById = resourceManager.GetString };
            }
        }

        /// <summary>
        /// Matches a defined type by name, ignoring case, and returns its namespace joined to the
        /// lower-cased name. For "Strings" in namespace N this gives "N.strings". Returns an empty
        /// string when no type matches.
        /// </summary>
        private string GetResourceStringName(string typename)
        {
            typename = typename.ToLower();
            var assembly = GetType().Assembly;
            IEnumerable<TypeInfo> types = assembly.DefinedTypes;
            foreach (TypeInfo typeInfo in types)
            {
                if (typeInfo.Name.ToLower() == typename)
                    return typeInfo.Namespace + "." + typename;
            }
            return "";
        }

        private void ConfigureLogging()
        {
            CompanyName = "Brimeto";
            // Throws a null reference if the assembly has no AssemblyProduct attribute.
            ProductName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute))).Product;

            // Configure where the log files shall reside
            _logDirectoryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName);
            _logDirectoryPath = System.IO.Path.Combine(_logDirectoryPath, ProductName);
            _logDirectoryPath = System.IO.Path.Combine(_logDirectoryPath, @"Logs");

            // Check to ensure the 'Logs' sub folder exists...if not, create it.
            if (!System.IO.Directory.Exists(_logDirectoryPath))
                System.IO.Directory.CreateDirectory(_logDirectoryPath);

            // Configure to listen for log4net repository configuration change events in order to attach
            // the disk file appender once configuration has completed.
            foreach (ILoggerRepository repository in log4net.LogManager.GetAllRepositories())
            {
                repository.ConfigurationChanged += ConfigureDiskFileLogger;
            }

            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            // CodeBase is a file URI. AbsolutePath escapes spaces as %20, so the path is unescaped
            // before the directory is taken.
            string executingAssemblyPath = new Uri(codeBase).AbsolutePath;
            string executingDirectoryPath = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(executingAssemblyPath));
            string configFilePath = System.IO.Path.Combine(executingDirectoryPath, "log4net.config.xml");
            // The config file must sit beside the executable. ConfigureAndWatch re-raises
            // ConfigurationChanged whenever the file is edited.
            XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(configFilePath));
        }

        // Callback used when log4net completes initialization
        private void ConfigureDiskFileLogger(object sender, EventArgs args)
        {
            // Runs only once every repository reports itself configured. Each later
            // reconfiguration passes this check again and adds another DiskFile appender.
            if (LogManager.GetAllRepositories().All(r => r.Configured))
            {
                // Enumerate all repositories looking for the "FileHook" buffering appender and attach a
                // rolling file appender to it that writes the logged elements to a file on disk.
                foreach (ILoggerRepository repository in LogManager.GetAllRepositories())
                {
                    foreach (IAppender appender in repository.GetAppenders())
                    {
                        // The match is exact and case-sensitive. Only an appender named "FileHook"
                        // gets the disk file.
                        if (String.Equals(appender.Name, "FileHook", StringComparison.InvariantCulture))
                        {
                            // If "FileHook" is not a BufferingForwardingAppender, the cast yields
                            // null and AddAppender below throws.
                            BufferingForwardingAppender bufferingFileAppender = appender as BufferingForwardingAppender;

                            RollingFileAppender diskFileAppender = new RollingFileAppender();
                            diskFileAppender.File = System.IO.Path.Combine(_logDirectoryPath, LogFileName);
                            // Keeps the current file plus up to 10 rolled backups of 1 MB each,
                            // about 11 MB at most.
                            diskFileAppender.MaxSizeRollBackups = 10;
                            diskFileAppender.MaximumFileSize = "1MB";
                            diskFileAppender.Name = "DiskFile";
                            diskFileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
                            diskFileAppender.StaticLogFileName = true;
                            // MinimalLock opens the file only for each write, so several helper
                            // instances can append to the same log.
                            diskFileAppender.LockingModel = new RollingFileAppender.MinimalLock();
                            diskFileAppender.AppendToFile = true;
                            log4net.Util.PatternString startLogHeader = new log4net.Util.PatternString(@"[Starting Log...]%newline");
                            log4net.Util.PatternString endLogFooter = new log4net.Util.PatternString(@"[Ending Log...]%newline");
                            // PatternString must be activated before Format is called, or the
                            // pattern is not parsed.
                            startLogHeader.ActivateOptions();
                            endLogFooter.ActivateOptions();
                            PatternLayout typicalLoggingLayoutPattern = new PatternLayout(@"%date [%thread] %-5level %logger: %message%newline%exception")
                            {
                                Header = startLogHeader.Format(),
                                Footer = endLogFooter.Format()
                            };
                            typicalLoggingLayoutPattern.ActivateOptions();
                            diskFileAppender.Layout = typicalLoggingLayoutPattern;
                            // Options take effect only after ActivateOptions. The appender must be
                            // activated before it is attached, or it has no open file.
                            diskFileAppender.ActivateOptions();

                            bufferingFileAppender.AddAppender(diskFileAppender);
                        }
                    }
                }
            }
        }
    }
}
