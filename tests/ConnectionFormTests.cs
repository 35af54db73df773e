using Xunit;

namespace SantaKey.Tests
{
    // IsValidDevice through the WMI stand-in, on the devices that the start command uses.
    public class ConnectionFormTests
    {
        public ConnectionFormTests()
        {
            // Device lookup reads this list beside the test assembly. ttyUSB0 and ttyUSB1 must be
            // on it; ttyUSB9 must not.
            Environment.SetEnvironmentVariable("WMI_PNP_DEVICES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pnp-devices.txt"));
        }

        [Fact]
        public void DeviceOnTheListIsAccepted()
        {
            Assert.True(ConnectionForm.IsValidDevice("/dev/ttyUSB0", out string deviceName));
            Assert.Equal("iMarcone MC-3003HRB", deviceName);
        }

        [Fact]
        public void DeviceNotOnTheListOrMissingIsRefusedWithTheReason()
        {
            Assert.False(ConnectionForm.IsValidDevice("/dev/ttyUSB1", out string deviceName));
            // On refusal the out value carries the reason text rather than a device name.
            Assert.Equal("Thiết bị VID_0403 PID_6001 không được hỗ trợ", deviceName);

            Assert.False(ConnectionForm.IsValidDevice("/dev/ttyUSB9", out deviceName));
            Assert.Equal("Không tìm thấy thiết bị trên cổng /dev/ttyUSB9", deviceName);
        }
    }
}
