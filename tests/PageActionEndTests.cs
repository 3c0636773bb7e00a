using System.IO;
using System.Linq;
using System.Text;
using com.zalrenex.welrilio.view;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The device page's jobs at their end: a Save over 4500 bytes, which goes as one zip by YModem
    /// that the logger unzips into its files.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class PageActionEndTests
    {
        public PageActionEndTests()
        {
            new ConfigurationTests();
        }

        [Fact]
        public void ASaveOver4500BytesGoesZippedAndLandsInTheLoggersFiles()
        {
            ConfigurationTests.withLogger((logger, com, device) =>
            {
                ConfigurationTests.reload(com, device);
                // the report table at every 2 minutes of the day: 720 rows, some 5 KB
                string table = string.Join("\r\n", Enumerable.Range(0, 720).Select(i => (i / 30) + "\t" + (i % 30 * 2)));
                ConfigurationTests.change(device, "GsmBox.reportTable", table);
                ConfigurationTests.change(device, "Box.period", "45");
                // the page's #SAVE (CDeviceWeb.saveViewParameters)
                com.runExtendedAction(device.getDeviceId(), CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, device));
                Assert.Equal(table, File.ReadAllText(Path.Combine(logger.Root, "system", "conf", "report.tab")));
                Assert.Contains("period=45\n", File.ReadAllText(Path.Combine(logger.Root, "conf")));
            });
        }
    }
}
