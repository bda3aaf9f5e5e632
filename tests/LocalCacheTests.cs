/*
 * Tests offline activation and the local licence cache through LicenseInterface,
 * LocalCacheInterface and ActivationDialogVM. xUnit creates a new instance per test, so the
 * constructor empties the cache before each one. Offline activation is driven by giving the dialog
 * an activation string made by GetEncryptedData for a chosen machine and software code. The shared
 * "LocalCache" collection keeps these tests apart from LicenseServerTests, which also clears the
 * cache.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DORRENO.CALTANOR.Common.Licensing.Tests
{
    /// <summary>
    /// Offline activation and the local licence cache, which share one cache folder
    /// </summary>
    [Collection("LocalCache")]
    public class LocalCacheTests
    {
        private readonly LicenseInterface _interface = new LicenseInterface();

        public LocalCacheTests()
        {
            _interface.DeleteAllLocal();
        }

        /// <summary>
        /// Internal and static so that LicenseServerTests can reuse the same licence data. The two
        /// software codes let the cache hold two entries for one licence.
        /// </summary>
        internal static CaltanorLicense NewLicense()
        {
            return new CaltanorLicense
            {
                Email = "user@example.com",
                Quantity = 3,
                Expiration = new DateTime(2030, 5, 17),
                SoftwareCodes = new List<string> { "SW1", "SW2" }
            };
        }

        /// <summary>
        /// Setting ShowManualActivation to true takes the manual path, which reads
        /// ActivationString. Id is the machine the string must match.
        /// </summary>
        private ActivationDialogVM ActivateOffline(string activationString)
        {
            var vm = new ActivationDialogVM(_interface)
            {
                ShowManualActivation = true,
                Email = "user@example.com",
                Id = "MACHINE-1",
                SoftwareCode = "SW1",
                ActivationString = activationString
            };
            vm.Activate();
            return vm;
        }

        [Fact]
        public void OfflineActivationStoresTheLicenseOfTheActivationString()
        {
            var license = NewLicense();
            // The string is made for MACHINE-1 and SW1, matching the dialog's Id and SoftwareCode,
            // so activation succeeds.
            var vm = ActivateOffline(_interface.GetEncryptedData(license, "MACHINE-1", "SW1"));

            Assert.True(vm.HasActivated);
            Assert.Equal("Congratulations!  Your license was successfully activated.", vm.Feedback);
            Assert.Equal(license.Email, vm.License.Email);
            Assert.Equal(license.Quantity, vm.License.Quantity);
            // Only the date parts of the expiration are compared.
            Assert.Equal(license.Expiration.Date, vm.License.Expiration.Date);
            Assert.Equal(license.SoftwareCodes, vm.License.SoftwareCodes);
        }

        [Fact]
        public void OfflineActivationRefusesAStringForAnotherMachine()
        {
            // The string is made for MACHINE-2 while the dialog's Id is MACHINE-1. Activation must
            // fail with the storing error and leave License null.
            var vm = ActivateOffline(_interface.GetEncryptedData(NewLicense(), "MACHINE-2", "SW1"));

            Assert.False(vm.HasActivated);
            Assert.Contains("error storing the license", vm.Feedback);
            Assert.Null(vm.License);
        }

        [Fact]
        public void LocalLicensesAreStoredAndDeleted()
        {
            var license = NewLicense();
            _interface.StoreLicenseLocal(license, "MACHINE-1", "SW1");
            Assert.Equal(license.Email, LocalCacheInterface.GetLicense("MACHINE-1", "SW1").Email);
            // Entries are keyed by machine and software code, so the same software on another
            // machine finds nothing.
            Assert.Null(LocalCacheInterface.GetLicense("MACHINE-2", "SW1"));

            // Deletion takes the licence and a software code but no machine id, yet the MACHINE-1
            // entry must be gone.
            _interface.DeleteLocalLicense(license, "SW1");
            Assert.Null(LocalCacheInterface.GetLicense("MACHINE-1", "SW1"));

            _interface.StoreLicenseLocal(license, "MACHINE-1", "SW1");
            _interface.StoreLicenseLocal(license, "MACHINE-1", "SW2");
            // Stores two entries first, so clearing is shown to remove every software code.
            _interface.DeleteAllLocal();
            Assert.Null(LocalCacheInterface.GetLicense("MACHINE-1", "SW1"));
            Assert.Null(LocalCacheInterface.GetLicense("MACHINE-1", "SW2"));
        }
    }
}
