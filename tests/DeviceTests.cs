/*
 * xUnit tests for the Device wrapper that cover open and close rules, range and state checks,
 * driver error codes, diodes, options, logging and Version formatting. Two tests change
 * process-wide state, an environment variable and the static BaseInterface, and restore it in
 * finally blocks. The Sdk alias brings in a second assembly with the same namespace, so its Device
 * can be run against the same driver.
 */
extern alias Sdk;

using System;
using ScanAPIHelper;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// The finger test expects the driver to report a finger while this variable is "1" and no
        /// finger while it is unset.
        /// </summary>
        private const string FingerVariable = "FTR_FINGER_PRESENT";

        [Fact]
        public void OpenOpensTheScannerOnce()
        {
            using (Device device = new Device())
            {
                device.Open();

                // A second Open on an open device throws, with or without an interface number.
                Assert.Throws<InvalidOperationException>(() => device.Open());
                Assert.Throws<InvalidOperationException>(() => device.Open(0));
            }
            // The first device was disposed, so the scanner is free for a new device on the base
            // interface.
            using (Device device = new Device())
            {
                device.Open(Device.BaseInterface);
            }
        }

        [Fact]
        public void CloseReleasesTheScannerForTheNextOpen()
        {
            using (Device device = new Device())
            {
                device.Open();

                device.Close();

                // After Close the device counts as not open, yet the same object can be opened
                // again, unlike after Dispose.
                Assert.Throws<InvalidOperationException>(() => device.IsFingerPresent);
                using (Device other = new Device())
                {
                    other.Open();
                }
                device.Open();
            }
        }

        [Fact]
        public void OpenOnAnInterfaceChecksItsRange()
        {
            using (Device device = new Device())
            {
                // Interface numbers from 0 to 127 pass the range check, and the exception names
                // the parameter.
                Assert.Equal("interfaceNumber", Assert.Throws<ArgumentOutOfRangeException>(() => device.Open(-1)).ParamName);
                Assert.Equal("interfaceNumber", Assert.Throws<ArgumentOutOfRangeException>(() => device.Open(128)).ParamName);
            }
        }

        [Fact]
        public void OpenFailureCarriesTheDriversErrorCode()
        {
            using (Device device = new Device())
            {
                // Open fails here with the driver's nonzero code and leaves the device not open,
                // which is why LastErrorCode then throws.
                ScanAPIException e = Assert.Throws<ScanAPIException>(() => device.Open(Device.BaseInterface + 1));

                Assert.NotEqual(0, e.ErrorCode);
                Assert.Throws<InvalidOperationException>(() => device.LastErrorCode);
            }
        }

        [Fact]
        public void CallsOnADeviceThatIsNotOpenThrow()
        {
            using (Device device = new Device())
            {
                // Every member below needs an open device, Close and the option setters included.
                Assert.Throws<InvalidOperationException>(() => device.Close());
                Assert.Throws<InvalidOperationException>(() => device.DetectFakeFinger = true);
                Assert.Throws<InvalidOperationException>(() => device.FastFingerDetectMethod = true);
                Assert.Throws<InvalidOperationException>(() => device.ReceiveLongImage = true);
                Assert.Throws<InvalidOperationException>(() => device.IsFingerPresent);
                Assert.Throws<InvalidOperationException>(() => device.LastErrorCode);
                Assert.Throws<InvalidOperationException>(() => device.SetDiodesStatus(DiodesStatus.turn_on_permanent, DiodesStatus.turn_off));
            }
        }

        [Fact]
        public void DisposeClosesTheScannerAndEndsTheDevice()
        {
            Device device = new Device();
            device.Open();

            // Dispose closes the open scanner. After that, any use of this object throws
            // ObjectDisposedException, while a new Device can still open the scanner.
            device.Dispose();

            Assert.Throws<ObjectDisposedException>(() => device.Open());
            Assert.Throws<ObjectDisposedException>(() => device.IsFingerPresent);
            using (Device other = new Device())
            {
                other.Open();
            }
        }

        [Fact]
        public void ScanningOptionsAreSetOnAnOpenDevice()
        {
            using (Device device = new Device())
            {
                device.Open();

                device.DetectFakeFinger = true;
                device.FastFingerDetectMethod = true;
                device.ReceiveLongImage = false;

                Assert.Equal(0, device.LastErrorCode);
            }
        }

        [Fact]
        public void IsFingerPresentSaysWhyNot()
        {
            try
            {
                using (Device device = new Device())
                {
                    device.Open();

                    // The variable is cleared first so the false result does not depend on what
                    // the environment left set.
                    Environment.SetEnvironmentVariable(FingerVariable, null);
                    Assert.False(device.IsFingerPresent);
                    // A false answer comes with a nonzero LastErrorCode, and a true one brings it
                    // back to 0.
                    Assert.NotEqual(0, device.LastErrorCode);

                    Environment.SetEnvironmentVariable(FingerVariable, "1");
                    Assert.True(device.IsFingerPresent);
                    Assert.Equal(0, device.LastErrorCode);
                }
            }
            finally
            {
                // Environment variables are process-wide, so this clears the value even when an
                // assertion fails.
                Environment.SetEnvironmentVariable(FingerVariable, null);
            }
        }

        [Fact]
        public void SetDiodesStatusLightsAnOpenDevice()
        {
            using (Device device = new Device())
            {
                device.Open();

                device.SetDiodesStatus(DiodesStatus.turn_on_permanent, DiodesStatus.turn_on_period);

                Assert.Equal(0, device.LastErrorCode);
            }
        }

        [Fact]
        public void BaseInterfaceIsKeptAndChecked()
        {
            try
            {
                // BaseInterface is static and shared by every Device, so the finally block puts it
                // back to 0.
                Device.BaseInterface = 3;

                Assert.Equal(3, Device.BaseInterface);
                using (Device device = new Device())
                {
                    // With the base at 3, the driver rejects interface 0 and accepts 3.
                    Assert.Throws<ScanAPIException>(() => device.Open(0));
                    device.Open(3);
                }
                // Out-of-range values throw and leave the stored 3 in place.
                Assert.Throws<ArgumentOutOfRangeException>(() => Device.BaseInterface = -1);
                Assert.Throws<ArgumentOutOfRangeException>(() => Device.BaseInterface = 128);
                Assert.Equal(3, Device.BaseInterface);
            }
            finally
            {
                Device.BaseInterface = 0;
            }
        }

        [Fact]
        public void SetLoggingFacilityLevelRefusesALevelBeyondFull()
        {
            Assert.True(Device.SetLoggingFacilityLevel(LogMask.to_file | LogMask.timestamp, LogLevel.full, "ftrScanAPI.log"));
            // A level past full returns false instead of throwing.
            Assert.False(Device.SetLoggingFacilityLevel(LogMask.to_file, LogLevel.full + 1, "ftrScanAPI.log"));
        }

        [Fact]
        public void VersionShowsThePartsUpToTheFirstMinusOne()
        {
            // Fields left unset are 0 and still print. Printing stops at the first -1, so 1, 2,
            // -1, 4 gives "1.2" although 4 follows, and a leading -1 gives an empty string.
            Assert.Equal("3.0.0.7", new ScanAPIHelper.Version { wMajorVersionHi = 3, wMinorVersionLo = 7 }.ToString());
            Assert.Equal("1.2", new ScanAPIHelper.Version { wMajorVersionHi = 1, wMajorVersionLo = 2, wMinorVersionHi = -1, wMinorVersionLo = 4 }.ToString());
            Assert.Equal("", new ScanAPIHelper.Version { wMajorVersionHi = -1, wMajorVersionLo = 2 }.ToString());
        }

        [Fact]
        public void TheSdkCopyRunsOnTheSameDriver()
        {
            using (Sdk::ScanAPIHelper.Device device = new Sdk::ScanAPIHelper.Device())
            {
                // This Device is a distinct type from the one above, so it shares no static fields
                // with it. Here interface 1 fails and the default Open succeeds.
                Assert.Throws<Sdk::ScanAPIHelper.ScanAPIException>(() => device.Open(1));
                device.Open();
                device.DetectFakeFinger = true;
                device.SetDiodesStatus(Sdk::ScanAPIHelper.DiodesStatus.turn_off, Sdk::ScanAPIHelper.DiodesStatus.turn_on_permanent);

                // This expects the finger variable to be unset, as the finger test leaves it, so
                // the driver reports no finger with a nonzero code.
                Assert.False(device.IsFingerPresent);
                Assert.NotEqual(0, device.LastErrorCode);
                device.Close();
                device.Open();
            }
            // The Sdk Version formats the same way and stops at the first -1.
            Assert.Equal("2.5", new Sdk::ScanAPIHelper.Version { wMajorVersionHi = 2, wMajorVersionLo = 5, wMinorVersionHi = -1 }.ToString());
        }
    }
}
