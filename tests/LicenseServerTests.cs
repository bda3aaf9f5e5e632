/*
 * Tests the library's online calls against a local HTTP listener from LicenseServer.Program, which
 * answers every request with IsValid false and a message naming the form's "f" field. Each test
 * gets its own instance, so the constructor starts a listener on a free loopback port and points
 * LICENSE_SERVER_URL at it, and Dispose clears the variable and closes the listener. The
 * "LocalCache" collection keeps these tests from running in parallel with LocalCacheTests, because
 * both change process-wide state.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace DORRENO.CALTANOR.Common.Licensing.Tests
{
    /// <summary>
    /// Online activation and the vendor's calls against the licence server's stand-in, which refuses
    /// </summary>
    [Collection("LocalCache")]
    public class LicenseServerTests : IDisposable
    {
        /// <summary>
        /// The listener for this test; closing it in Dispose stops it from accepting requests.
        /// </summary>
        private readonly HttpListener _server;

        public LicenseServerTests()
        {
            _server = LicenseServer.Program.Start(LoopbackAddress());
            // Prefixes.Single() holds because Start added exactly one prefix, so the variable gets
            // the same address, with its trailing slash.
            Environment.SetEnvironmentVariable("LICENSE_SERVER_URL", _server.Prefixes.Single());
        }

        public void Dispose()
        {
            // Clearing the variable stops a later test from reaching a listener that is already
            // closed.
            Environment.SetEnvironmentVariable("LICENSE_SERVER_URL", null);
            _server.Close();
        }

        private static string LoopbackAddress()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void OnlineActivationShowsTheServersRefusal()
        {
            var licensing = new LicenseInterface();
            // The cache is emptied first, so the Null check below reflects this activation alone.
            licensing.DeleteAllLocal();
            var vm = new ActivationDialogVM(licensing)
            {
                Email = "user@example.com",
                Id = "MACHINE-1",
                SoftwareCode = "SW1",
                SoftwareVersion = "1.0.0",
                ParentSoftwareVersion = ""
            };
            // ShowManualActivation is left unset, so this is the online path; the feedback must
            // carry the server's refusal of "activate".
            vm.Activate();

            Assert.Contains("refuses 'activate'", vm.Feedback);
            Assert.False(vm.HasActivated);
            Assert.Null(LocalCacheInterface.GetLicense("MACHINE-1", "SW1"));
        }

        [Fact]
        public async Task VendorCallsGetTheServersRefusal()
        {
            var licensing = new LicenseInterface();
            var license = LocalCacheTests.NewLicense();

            // Two emails give two results, and the count is checked. Each result must carry the
            // refusal of "createlicense".
            var generated = await licensing.GenerateLicensesAsync(1, new[] { "SW1" }, new[] { "a@example.com", "b@example.com" }, license.Expiration);
            Assert.Equal(2, generated.Count);
            Assert.All(generated, r => Assert.Contains("refuses 'createlicense'", r.ValidationMessage));
            Assert.Contains("refuses 'getall'", licensing.GetAllLicensesFromServer().ValidationMessage);
            Assert.Contains("refuses 'getlicense'", licensing.GetLicenseFromServer(license.Email).ValidationMessage);
            var updated = licensing.UpdateLicenseOnServer(license);
            Assert.False(updated.IsValid);
            Assert.Contains("refuses 'update'", updated.ValidationMessage);
            // A refused update must leave the licence's Dirty flag false.
            Assert.False(license.Dirty);
            Assert.Contains("refuses 'delete'", licensing.DeleteLicenseOnServer(license).ValidationMessage);
        }

        [Fact]
        public void UnreachableServerGivesAnError()
        {
            // Nothing listens on a freshly probed port, so the connection fails. Dispose still
            // resets the variable afterwards.
            Environment.SetEnvironmentVariable("LICENSE_SERVER_URL", LoopbackAddress());
            var result = new LicenseInterface().GetLicenseFromServer("user@example.com");

            Assert.False(result.IsValid);
            Assert.Equal("There was an error contacting the license server, no license could be obtained.", result.ValidationMessage);
        }

        [Fact]
        public async Task InvalidArgumentsAreRefusedBeforeTheServer()
        {
            var licensing = new LicenseInterface();

            // Null, empty and negative arguments must throw before any request is sent.
            Assert.Throws<ArgumentNullException>(() => licensing.UpdateLicenseOnServer(null));
            Assert.Throws<ArgumentNullException>(() => licensing.GetLicenseFromServer(""));
            await Assert.ThrowsAsync<ArgumentException>(() => licensing.GenerateLicensesAsync(-1, new[] { "SW1" }, new[] { "a@example.com" }, DateTime.Today));
        }
    }
}
