using System;
using System.Net;
using System.Net.Sockets;
using Rendario.Applications.Licensing.Stubs;
using Xunit;

namespace Rendario.Applications.Licensing.Tests {
    // One class, so that the checks reading USERDNSDOMAIN run one after the other.
    public class LicenseServiceClientTests {
        const string StandIn = "localhost:18075";

        /// <summary>
        /// Runs once before the first test of the class uses it. The port must match StandIn, and
        /// the server thread is a background thread, so it does not keep the test run alive.
        /// </summary>
        static LicenseServiceClientTests() {
            LicenseServer.Start(18075);
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a free loopback port; stopping the listener
        /// right after leaves that port with nothing listening, so connecting to it fails.
        /// </summary>
        static string HostWhereNothingListens() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "localhost:" + port;
        }

        [Fact]
        public void CheckFromTheCallersSettingsAsksTheSupportPcOffTheNetwork() {
            var memento = new TraceMemento();

            // With default parameters, AssumeDomainAccess is false, so this expects the
            // off-network path. The machine running it must not count as having domain access, or
            // the primary host would be asked instead.
            Assert.False(LicenseServiceClient.IsLicensed("PRODUCT", "APPLICATION", ref memento));
            Assert.False(memento.IsOnRendarioNetwork);
            Assert.Equal(StandIn, memento.SupportPcMemento.Hostname);
            Assert.True(memento.SupportPcMemento.Connected);
            Assert.Null(memento.SupportPcMemento.Verified);
        }

        [Fact]
        public void CheckOnTheNetworkFallsBackFromThePrimaryToTheBackup() {
            var memento = new TraceMemento();
            // The primary has no listener, so the client must record that failure and then reach
            // the backup. The 5-second timeout bounds the failed attempt.
            var clientParams = new LicenseClientParameters {
                AssumeDomainAccess    = true,
                ServiceHostname       = HostWhereNothingListens(),
                ServiceHostnameBackup = StandIn,
                ConnectionTimeout     = TimeSpan.FromSeconds(5),
                ProductId             = "PRODUCT",
                ApplicationName       = "APPLICATION",
            };

            Assert.False(LicenseServiceClient.IsLicensed(clientParams, ref memento));
            Assert.True(memento.IsOnRendarioNetwork);
            Assert.False(memento.PrimaryHostMemento.Connected);
            Assert.NotEmpty(memento.PrimaryHostMemento.ExceptionText);
            Assert.True(memento.BackupHostMemento.Connected);
            Assert.Equal(StandIn, memento.BackupHostMemento.Hostname);
            // On the network, the support PC is not asked, so its hostname stays null.
            Assert.Null(memento.SupportPcMemento.Hostname);
        }

        [Fact]
        public void CheckWithEnforceSetAsksNoServer() {
            var memento = new TraceMemento();

            // Enforce alone gives false before any host is contacted, so every host memento keeps
            // a null hostname.
            Assert.False(LicenseServiceClient.IsLicensed(new LicenseClientParameters { Enforce = true }, ref memento));
            Assert.All(memento.HostMementos, host => Assert.Null(host.Hostname));
        }

        [Fact]
        public void CheckLicenseRecordsAHostThatCannotBeReached() {
            var memento = new TraceMemento();

            // The index picks which host memento of the trace records this attempt; here it is the
            // primary.
            var result = LicenseServiceClient.CheckLicense(ref memento, TraceMemento.PrimaryHostMementoIndex, HostWhereNothingListens(), "PRODUCT", "APPLICATION", "MACHINE", TimeSpan.FromSeconds(5));

            Assert.False(result.IsLicensed);
            Assert.False(memento.PrimaryHostMemento.Connected);
            Assert.NotEmpty(memento.PrimaryHostMemento.ExceptionText);
        }

        [Fact]
        public void DomainAccessIsAssumedOrTakenFromTheUserDnsDomain() {
            Assert.True(LicenseServiceClient.HasDomainAccess(new LicenseClientParameters { AssumeDomainAccess = true }));

            // The variable is process-wide, so it is restored in finally, even if an assertion
            // throws.
            var saved = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            try {
                Environment.SetEnvironmentVariable("USERDNSDOMAIN", "SALES.CORP.EXAMPLE");
                Assert.True(LicenseServiceClient.HasDomainAccess(new LicenseClientParameters()));
            } finally {
                Environment.SetEnvironmentVariable("USERDNSDOMAIN", saved);
            }
        }

        [Fact]
        public void ParametersTakeTheConfigFileAndKeepDefaultsForEmptyValues() {
            // Built with no arguments, the parameters take their hostnames from the configuration
            // file and keep a 30-second connection timeout.
            var clientParams = new LicenseClientParameters();

            Assert.Equal(StandIn, clientParams.ServiceHostname);
            Assert.Equal(StandIn, clientParams.ServiceHostnameBackup);
            Assert.Equal(StandIn, clientParams.SupportPcHostname);
            Assert.False(clientParams.AssumeDomainAccess);
            Assert.Equal(TimeSpan.FromSeconds(30), clientParams.ConnectionTimeout);
        }
    }
}
