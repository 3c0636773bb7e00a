using com.zalrenex;
using Xunit;

namespace Avelour.Tests
{
    public class DevicePasswordTests
    {
        [Fact]
        public void OnlyPrintableAsciiWithoutSpacesIsAValidDevicePassword()
        {
            Assert.True(DevicePasswordValidator.IsValid("Abc!~09"));
            Assert.False(DevicePasswordValidator.IsValid(""));
            Assert.False(DevicePasswordValidator.IsValid(null));
            Assert.False(DevicePasswordValidator.IsValid("ab cd"));
            Assert.False(DevicePasswordValidator.IsValid("caf\u00e9"));
            Assert.Equal("abcd", DevicePasswordValidator.Sanitize("a b\tc\u00e9d"));
            Assert.Equal("", DevicePasswordValidator.Sanitize(null));
        }
    }
}
