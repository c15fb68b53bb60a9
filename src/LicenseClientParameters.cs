using System;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.IO;

namespace Rendario.Applications.Licensing {
    /// <summary>
    /// This object is used when checking the license of a client application.  The
    /// default parameters should be adequate for all clients and generally
    ///  should not need to be changed.  If there are special circumstances then these
    ///  default values in this object allow foir optoonal modification in an
    ///  application specific configuration file.
    /// </summary>
    public class LicenseClientParameters {
        private const string ServiceHostnameDefault       = "licprimary.example:8075";
        private const string ServiceHostnameBackupDefault = "licbackup.example:8075";
        private const string SupportPcHostnameDefault     = "192.168.0.2:8075";
        private const string ProductIdUnknown             = "Unknown";
        private const string ApplicationNameUnknown       = "Unknown";

        public bool          Enforce               { get; set; }

        public bool          AssumeDomainAccess    { get; set; }
        public string        ServiceHostname       { get; set; } = ServiceHostnameDefault;
        public string        ServiceHostnameBackup { get; set; } = ServiceHostnameBackupDefault;
        public string        SupportPcHostname     { get; set; } = SupportPcHostnameDefault;
        public TimeSpan      ConnectionTimeout     { get; set; } = TimeSpan.FromSeconds(30);
        public string        ProductId             { get; set; } = ProductIdUnknown;
        public string        ApplicationName       { get; set; } = ApplicationNameUnknown;

        /// <summary>
        /// This constructor is where we check if any application specific parameters
        /// are being used/specified.  It won't fail if no configuration file or
        ///  does not include entries. Those parameters will just have default values.
        /// </summary>
        public LicenseClientParameters() {
            // A setting replaces its default only when the key is present and non-empty. A missing
            // config file or key leaves the default in place.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["License.ServiceHostname"])) {
                ServiceHostname = ConfigurationManager.AppSettings["License.ServiceHostname"];
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["License.ServiceHostnameBackup"])) {
                ServiceHostnameBackup = ConfigurationManager.AppSettings["License.ServiceHostnameBackup"];
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["License.SupportPcHostname"])) {
                SupportPcHostname = ConfigurationManager.AppSettings["License.SupportPcHostname"];
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["License.ConnectionTimeoutSeconds"])) {
                // Whole seconds only. A non-integer value throws from the constructor instead of
                // falling back to 30 seconds.
                ConnectionTimeout = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["License.ConnectionTimeoutSeconds"]));
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["License.Enforce"])) {
                // bool.Parse accepts only "true" or "false" in any case. Any other text throws
                // from the constructor.
                Enforce = bool.Parse(ConfigurationManager.AppSettings["License.Enforce"]);
            }

            // The marker file is checked before the setting, so an explicit
            // License.AssumeDomainAccess of false overrides an existing file.
            if (File.Exists(AssumeDomainAccessFilePath)) {
                AssumeDomainAccess = true;
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["License.AssumeDomainAccess"])) {
                AssumeDomainAccess = bool.Parse(ConfigurationManager.AppSettings["License.AssumeDomainAccess"]);
            }

            // This always replaces the "Unknown" default with the name of the assembly holding
            // this class. An object initializer runs after the constructor, so an ApplicationName
            // set there still wins.
            ApplicationName       = Assembly.GetExecutingAssembly().GetName().Name;
        }

        /// <summary>
        /// If this marker file exists, domain access is assumed.
        /// </summary>
        static readonly string AssumeDomainAccessFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RENDARIO", "AssumeDomainAccess");
    }
}
