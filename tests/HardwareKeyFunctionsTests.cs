/*
 * Checks the static key-to-function table: an unmapped key gives None, setting a key again
 * replaces its function, and other keys stay unmapped.
 */
using System.Windows.Forms;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class HardwareKeyFunctionsTests
    {
        [Fact]
        public void KeyMappingFromDeviceSettingsIsReadBackAndReplaced()
        {
            // Holds only while nothing else in the process has mapped F9 before this test.
            Assert.Equal(PelroZoKeyFunction.None, HardwareKeyFunctions.GetKeyFunction(Keys.F9));

            HardwareKeyFunctions.SetKeyFunction(Keys.F9, PelroZoKeyFunction.ZoomIn);
            Assert.Equal(PelroZoKeyFunction.ZoomIn, HardwareKeyFunctions.GetKeyFunction(Keys.F9));

            HardwareKeyFunctions.SetKeyFunction(Keys.F9, PelroZoKeyFunction.DirectTo);
            Assert.Equal(PelroZoKeyFunction.DirectTo, HardwareKeyFunctions.GetKeyFunction(Keys.F9));
            Assert.Equal(PelroZoKeyFunction.None, HardwareKeyFunctions.GetKeyFunction(Keys.F10));
        }
    }
}
