/*
 * Tests of the IEyeTrackerMaintenance operations: licenses, firmware compatibility, firmware
 * update and the diagnostics package. In these tests, firmware packages are ASCII text of the form
 * model, colon, version, built by Package. The firmware update test restores the original version
 * in finally by building a package from the saved FirmwareVersion string. Maintenance calls go
 * through a cast to IEyeTrackerMaintenance, while license application and clearing are called on
 * the tracker directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tobii.Research;
using Xunit;

namespace EyeTrackerClient.Tests
{
    public class MaintenanceTests
    {
        /// <summary>
        /// For example, Package("SIM-SCREEN:2.5.0") yields the ASCII bytes of that text.
        /// </summary>
        static byte[] Package(string text) => Encoding.ASCII.GetBytes(text);

        [Fact]
        public void AppliedLicensesAreAllRefusedAndCanBeCleared()
        {
            using (var tracker = StandIn.Screen())
            {
                // Starts from an empty list, and Add then appends the raw key bytes.
                var keys = new LicenseCollection(new List<LicenseKey>());
                keys.Add(new byte[] { 1, 2, 3 });
                keys.Add(new byte[] { 4, 5 });
                Assert.False(tracker.TryApplyLicenses(keys, out FailedLicenseCollection failed));
                // Every key comes back as a failure, in the order it was added, each carrying its
                // own LicenseKey.
                Assert.Equal(keys, failed.Select(f => f.LicenseKey));
                Assert.All(failed, f => Assert.Equal(LicenseValidationResult.Tampered, f.ValidationResult));
                tracker.ClearAppliedLicenses();
            }
        }

        [Fact]
        public void NoLicenseIsSavedOnTheDevice()
        {
            using (var tracker = StandIn.Screen())
            using (var hmd = StandIn.Hmd())
            {
                var maintenance = (IEyeTrackerMaintenance)tracker;
                // Saving a license fails, and the validation result it reports is anything but Ok.
                Assert.False(maintenance.TrySaveLicenseOnDevice(new LicenseKey(new byte[] { 9, 9, 9 }), out LicenseValidationResult result));
                Assert.NotEqual(LicenseValidationResult.Ok, result);
                // With nothing saved, reading fails and the out key is null.
                Assert.False(maintenance.TryReadLicenseFromDevice(out LicenseKey saved));
                Assert.Null(saved);
                maintenance.ClearSavedLicenseFromDevice();
                // The two devices report different license levels.
                Assert.Equal(LicenseLevel.Professional, maintenance.GetLicenseLevel());
                Assert.Equal(LicenseLevel.Consumer, ((IEyeTrackerMaintenance)hmd).GetLicenseLevel());
            }
        }

        [Fact]
        public void FirmwarePackageCompatibilityComparesModelAndVersions()
        {
            using (var tracker = StandIn.Screen())
            {
                var maintenance = (IEyeTrackerMaintenance)tracker;
                // The device runs 2.4.1 and the package holds 2.5.0 for the same model, so the
                // comparison is Upgrade.
                var compatibility = maintenance.CheckFirmwarePackageCompatibility(Package("SIM-SCREEN:2.5.0"));
                Assert.True(compatibility.MatchModel);
                Assert.Equal(new Version(2, 4, 1), compatibility.FirmwareVersionOnDevice);
                Assert.Equal(new Version(2, 5, 0), compatibility.FirmwareVersionInPackage);
                Assert.Equal(VersionComparison.Upgrade, compatibility.VersionComparison);
                // Text that does not parse as a package throws UnknownFirmwareVersionException.
                Assert.Throws<UnknownFirmwareVersionException>(() => maintenance.CheckFirmwarePackageCompatibility(Package("not a package")));
            }
        }

        [Fact]
        public async Task UpdateFirmwareChangesTheFirmwareVersionInEveryForm()
        {
            using (var tracker = StandIn.Screen())
            {
                var maintenance = (IEyeTrackerMaintenance)tracker;
                var original = tracker.FirmwareVersion;
                var changed = new List<string>();
                tracker.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                try
                {
                    maintenance.UpdateFirmware(Package("SIM-SCREEN:2.5.0"));
                    Assert.Equal("2.5.0", tracker.FirmwareVersion);
                    // Distinct allows FirmwareVersion to be raised more than once, but no other
                    // property may change.
                    Assert.Equal(new[] { "FirmwareVersion" }, changed.Distinct());
                    // Each of the four overloads (byte array or stream, sync or async) is used
                    // once, with a rising version each time.
                    maintenance.UpdateFirmware(new MemoryStream(Package("SIM-SCREEN:2.5.1")));
                    Assert.Equal("2.5.1", tracker.FirmwareVersion);
                    await maintenance.UpdateFirmwareAsync(Package("SIM-SCREEN:2.6.0"));
                    Assert.Equal("2.6.0", tracker.FirmwareVersion);
                    await maintenance.UpdateFirmwareAsync(new MemoryStream(Package("SIM-SCREEN:2.6.1")));
                    Assert.Equal("2.6.1", tracker.FirmwareVersion);
                    // A package for another model is refused with
                    // IncompatibleFirmwarePackageException.
                    Assert.Throws<IncompatibleFirmwarePackageException>(() => maintenance.UpdateFirmware(Package("SIM-HMD:9.0.0")));
                }
                finally
                {
                    maintenance.UpdateFirmware(Package("SIM-SCREEN:" + original));
                }
                Assert.Equal(original, tracker.FirmwareVersion);
            }
            using (var hmd = StandIn.Hmd())
            {
                // The HMD rejects any update with FirmwareUpgradeNotSupportedException, even a
                // package for its own model.
                Assert.Throws<FirmwareUpgradeNotSupportedException>(() => ((IEyeTrackerMaintenance)hmd).UpdateFirmware(Package("SIM-HMD:2.0.0")));
            }
        }

        [Fact]
        public async Task DiagnosticsPackageReportsWhatWasAskedFor()
        {
            using (var tracker = StandIn.Screen())
            {
                var maintenance = (IEyeTrackerMaintenance)tracker;
                // The arguments are image count 3, frequency 60 and images included. The report is
                // ASCII text that echoes them on consecutive lines in that order.
                var report = Encoding.ASCII.GetString(maintenance.GetDiagnosticsPackage(3, 60, true));
                Assert.Contains("serial number: SIM-SCR-0001", report);
                Assert.Contains("requested image count: 3\nrequested frequency: 60\nimages included: yes", report);
                var asyncReport = Encoding.ASCII.GetString(await maintenance.GetDiagnosticsPackageAsync(0, 30, false));
                Assert.Contains("requested image count: 0\nrequested frequency: 30\nimages included: no", asyncReport);
            }
        }
    }
}
