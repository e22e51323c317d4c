/*
 * Main connects to the remote configuration through DropBoxAccess, then hands the BelneLia service
 * to ServiceBase.Run. ConnectToDropBox uses the SMS connection's account name to fetch the config
 * into C. It throws out of Main only when that config loads and its status is not "Active". The
 * installer class registers the service under the name BelneLia and starts it as soon as
 * installation finishes.
 */
#region directives
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.Windows.Forms;
using System.ServiceProcess;
using SyraVioCommunication.Generic.Business;
using SyraVioCommunication.Generic.DataBase;
using System.ComponentModel;
using System.Timers;
using ServiceDebuggerHelper;
using DropBoxAccess;
using SyraVioCommunication;
using SyraVioCommunication.Cruiser;
#endregion
namespace BelneLia
{
    /// <summary>
    /// Holds the remote config C and the access object DAccess. BelneLia passes both to SMPPManager.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Assigned in ConnectToDropBox from the loaded config; stays null if any step there fails.
        /// </summary>
        public static DropBoxAccess.Config C;
        public static DropBoxAccess.DropBoxAccess DAccess;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Must run before ServiceBase.Run: a disabled account throws here, so the service is
            // never started.
            ConnectToDropBox();

                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new BelneLia()
                };
                ServiceBase.Run(ServicesToRun);
        }
        public static void ConnectToDropBox()
        {
            bool accountDisabled = false;
            try
            {
                var _DBConnectionString = ServiceSettings.Default.dbConnectionString;
                // Throws if there is no SMS connection row; the empty catch below then leaves the
                // account treated as enabled.
                string ShortCode = SyraVioCommunication.Generic.DataBase.Comm_SMS_Connection.GetSMSConnectionInformation(_DBConnectionString).AccountName;
 DropBoxAccess.DropBoxAccess _DAccess = new DropBoxAccess.DropBoxAccess(ShortCode);
            // Blocks until the connection task completes; a failed task surfaces as an exception
            // caught by the empty catch.
            _DAccess.ConnectToDropBoxService().Wait();
            C = new Config(_DAccess.FileName);
            // Replaces the instance built from the file name with the one returned by GetConfig.
            C = C.GetConfig();

            // Any value other than exactly "Active", including a different letter case, marks the
            // account disabled.
            if (C.accountStatus != "Active")
            {
                accountDisabled = true;
            }
            }
            catch
            {
            }

            // Only an explicit non-Active status reaches this branch; errors while loading the
            // config do not.
            if (accountDisabled)
            {
                MessageBox.Show("Account is disabled");
                throw new Exception("Account is Disabled");
            }
           
        }
    }



    /// <summary>
    /// Lets installation tools find and run this installer class.
    /// </summary>
    [RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        private IContainer components = null;
        public ServiceProcessInstaller serviceProcessInstaller1;
        public global::System.ServiceProcess.ServiceInstaller serviceInstaller1;
        public ServiceInstaller()
        {
            this.InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (this.components != null)))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new global::System.ServiceProcess.ServiceInstaller();
            this.serviceInstaller1.AfterInstall += new InstallEventHandler(serviceInstaller1_AfterInstall);
            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;

            this.serviceInstaller1.ServiceName = "BelneLia";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1 });
        }
        /// <summary>
        /// Starts the service as soon as it has been installed, without waiting for a reboot.
        /// </summary>
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            ServiceController Controller = new ServiceController("BelneLia");
            Controller.Start();
        }

        /// <summary>
        /// Opens the config file of this assembly's executable and returns the value for key,
        /// throwing IndexOutOfRangeException when the key is missing.
        /// </summary>
        private string GetConfigurationValue(string key)
        {
            Assembly service = Assembly.GetAssembly(typeof(ServiceInstaller));
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(service.Location);

            if (config.AppSettings.Settings[key] != null)
            {
                return config.AppSettings.Settings[key].Value;
            }
            else
            {
                throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            }
        }
    }

}
