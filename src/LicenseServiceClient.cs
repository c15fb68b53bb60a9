using System;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.ServiceModel;


namespace Rendario.Applications.Licensing {
    /// <summary>
    /// This appilication client class is designed to be as self-contained as possible.
    /// It should require no external/unique references.
    /// </summary>
    public class LicenseServiceClient {
        static readonly string BrimerelDomainSuffix = ".corp.example";
        static readonly string  RendarioDomainSuffix    = "w2k.domain.example";
        /// <summary>
        /// Determine if this app job is properly licensed.  This is not typically the
        /// way this is called.  There are multiple queries here that probably don't
        /// need executed.  This query does not provide the reason that it failed.  Since
        /// the assumption is that the caller should not be shutting this app down anyway
        /// any messaging about why it is being shut down should be on the server.  This
        /// becomes hypothetically important later if outside access is needed.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public static bool IsLicensed(string productId, string applicationName) {
            TraceMemento memento = new TraceMemento();
            return IsLicensed(productId, applicationName, ref memento);
        }

        /// <summary>
        /// This is the typical use case for client systems to call for a license.  Check the
        /// boolean state for simply wanting to know if a license was granted.  The trace memento
        /// can be traced or ignored based on what information you want.  If you know you are going
        /// to a child service/computer then you only need to check that trace memento value.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="applicationName"></param>
        /// <param name="memento"></param>
        /// <returns>True if properly licensed, false otherwise</returns>
        public static bool IsLicensed(string productId, string applicationName, ref TraceMemento memento) {
            return IsLicensed(new LicenseClientParameters {
                ProductId          = productId,
                ApplicationName    = applicationName,
            }, ref memento);
        }

        /// <summary>
        /// The network check runs only when Enforce is false. Otherwise this returns false and
        /// leaves the memento untouched.
        /// </summary>
        public static bool IsLicensed(LicenseClientParameters clientParams, ref TraceMemento memento) {
            var isLicensed = false;
            if (clientParams.Enforce == false) {
                var machineName = Environment.MachineName;
                // Domain access picks the hosts. Inside the network it tries the primary, then the
                // backup. Outside it tries only the support PC.
                memento.IsOnRendarioNetwork = HasDomainAccess(clientParams);
        
                if (memento.IsOnRendarioNetwork.Value) {
                    /// This is on the internal network so we can use the primary or failover license servers. Try the primary license server first.
                    isLicensed = IsLicensed(ref memento, TraceMemento.PrimaryHostMementoIndex, clientParams.ServiceHostname,  clientParams.ProductId, clientParams.ApplicationName, machineName, clientParams.ConnectionTimeout);
        
                    // The backup is tried after any false result. That includes a primary that was
                    // reached but denied the license or failed verification.
                    if (isLicensed == false) {
                        /// We were not licensed probably because we could not connect to the primary license server, but we will
                        ///   try the backup, too.  Who knows how inaccurate this test is?
                        isLicensed = IsLicensed(ref memento, TraceMemento.BackupHostMementoIndex, clientParams.ServiceHostnameBackup, clientParams.ProductId, clientParams.ApplicationName, machineName, clientParams.ConnectionTimeout);
                    }
                } else {
                    /// If we are not on the internal network, then we need the use the configed license server
                    isLicensed = IsLicensed(ref memento, TraceMemento.SupportPcMementoIndex, clientParams.SupportPcHostname, clientParams.ProductId, clientParams.ApplicationName, machineName, clientParams.ConnectionTimeout);
                }
            }
            return isLicensed;
        }

        private static bool IsLicensed(ref TraceMemento memento, int hostIndex, string serviceHostname, string productId, string applicationName, string machineName, TimeSpan connectionTimeout, bool throwError = false) {
            bool              isLicensed    = false;
            LicenseResult     licenseResult = CheckLicense(ref memento, hostIndex, serviceHostname, productId, applicationName, machineName, connectionTimeout);
            if (licenseResult.IsLicensed) {
                // A "licensed" answer counts only if its verification code matches the locally
                // computed one. Verified is written only here, so it stays null when the server
                // says not licensed.
                bool verified            = VerifyResult(licenseResult, productId, applicationName, machineName);
                memento.HostMementos[hostIndex].Verified = verified;
                isLicensed = verified;
            }
            return isLicensed;
        }

        /// <summary>
        /// If licensed, the typical client has to call this function and verify the response
        /// code this function returns.  Here is where I really question whether the license
        /// service call should just do the handshake/verification there instead.  The
        /// client side DLL is usually a better choice.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="hostIndex"></param>
        /// <param name="serviceHostname"></param>
        /// <param name="productId"></param>
        /// <param name="applicationName"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static LicenseResult CheckLicense(ref TraceMemento memento, int hostIndex, string serviceHostname, string productId, string applicationName, string machineName, TimeSpan connectionTimeout) {
            // Starts as NotLicensed, so any failure before or during the call returns false with
            // an empty code.
            LicenseResult licenseResult = LicenseResult.NotLicensed;
            try {
                TimeSpan timeout                           = connectionTimeout;
                memento.HostMementos[hostIndex].Hostname = serviceHostname;
                /// Yes, not a good comlicated client.  This should be injected/configurable to prevent this
                ///   from failing.
                BasicHttpBinding binding       = new BasicHttpBinding { OpenTimeout = timeout };
                // The support PC gets only OpenTimeout. Send, receive and close keep the binding
                // defaults there.
                if (hostIndex != TraceMemento.SupportPcMementoIndex) {
                    ///Specific to RENDARIO domains. No support for security options.
                    binding.SendTimeout  =  timeout;
                    binding.ReceiveTimeout = timeout;
                    binding.CloseTimeout = timeout;
                }
                ChannelFactory<ILicenseService> factory   = new ChannelFactory<ILicenseService>(binding, new EndpointAddress(string.Format("http://{0}/LicenseService", serviceHostname)));
                // Through ref, the deserialized memento from the server replaces the caller's
                // object. Later slot writes go to that object, so it must still carry a three-slot
                // array. The Hostname set above can also be overwritten.
                licenseResult                  = factory.CreateChannel().IsLicensed(ref memento, productId, applicationName, machineName);
                memento.HostMementos[hostIndex].Connected = true;
            } catch (Exception excp) {
                /// We don't really care why, while this user can't check a license, maybe the next one can.
                memento.HostMementos[hostIndex].Connected = false;
                memento.HostMementos[hostIndex].ExceptionText = excp.ToString();
            }
            return licenseResult;
        }

        private static bool VerifyResult(LicenseResult licenseResult, string productId, string applicationName, string machineName) {
            byte[]           verificationResult = Encryption.Encrypt(productId, applicationName, machineName);
            // The null check covers a result deserialized without a code. The comparison is byte
            // by byte, so the lengths must match too.
            return licenseResult.IsLicensed && licenseResult.VerificationCode != null && verificationResult.SequenceEqual(licenseResult.VerificationCode);
        }

        /// <summary>
        /// Do a check to see if this user is internal or not.  There are few different ways
        /// we can check this, most of which are not totally conclusive.  This app assumes
        /// it is typically used internally or on a display PC.  For our application we have
        /// defined internal as connected to one of our domains or having an IP address in the
        /// range for an internal IP range.  These IP address ranges have not changed in
        /// twenty years, although there are ranges that we are not using anymore.  It is
        /// unclear what range a display PC would be running under as there are newer
        /// versions of displays.  If this test fails badly, you can bypass it by setting
        /// the license client AssumeDomainAccess configuration.
        /// </summary>
        /// <returns></returns>
        public static bool HasDomainAccess(LicenseClientParameters clientParams) {
            // Short-circuits, so a true AssumeDomainAccess skips both environment probes.
            return clientParams.AssumeDomainAccess || IsUserDnsDomainBrimerelOrRendario() || HasBrimerelOrRendarioDnsSuffix();
        }

        /// <summary>
        /// An internal user connected to our Windows domain.
        /// </summary>
        /// <returns></returns>
        private static bool IsUserDnsDomainBrimerelOrRendario() {
            try {
                // If USERDNSDOMAIN is unset, ToLower throws on null and the catch turns that into
                // false.
                string userDnsDomain = Environment.GetEnvironmentVariable("USERDNSDOMAIN").ToLower();

                // Both domains match as endings. For example, "sales.corp.example" matches, but
                // "corp.example" alone does not because of the leading dot.
                if (userDnsDomain.EndsWith(BrimerelDomainSuffix) || userDnsDomain.EndsWith(RendarioDomainSuffix)) {
                    return true;
                }
            } catch {
            }
            return false;
        }

        /// <summary>
        /// An internal user with one of our DNS suffixes or a network set in the IP range we use for internal IP addresses.
        /// </summary>
        /// <returns></returns>
        private static bool HasBrimerelOrRendarioDnsSuffix() {
            try {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces()) {
                    // Only adapters that are up count. An exception on any adapter ends the whole
                    // scan with false, even if a later adapter would match.
                    if (adapter.OperationalStatus == OperationalStatus.Up) {
                        IPInterfaceProperties ipProperties = adapter.GetIPProperties();
                        string                dnsSuffix    = ipProperties.DnsSuffix.ToLower();
                        // Unlike the user-domain check, the Rendario suffix must equal the adapter
                        // suffix exactly here.
                        if (dnsSuffix.EndsWith(BrimerelDomainSuffix) || dnsSuffix == RendarioDomainSuffix) {
                            return true;
                        }

                        foreach (UnicastIPAddressInformation ipaddress in ipProperties.UnicastAddresses) {
                            if (ipaddress.Address.AddressFamily == AddressFamily.InterNetwork) {
                                if (ipaddress.Address.ToString().StartsWith("10.150") || ipaddress.Address.ToString().StartsWith("10.180")) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            } catch {
            }
            return false;
        }
    }
}
