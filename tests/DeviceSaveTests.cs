using System.Diagnostics;
using System.IO;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The device page's Save (CDeviceWeb.saveViewParameters -> GetAction_SetWijiBoxParams): the
    /// few small changed files go by the checked send (crc -c FILE; File_Crc), each stored and
    /// confirmed by the logger's CRC, with no retry nor YModem fallback.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class DeviceSaveTests
    {
        public DeviceSaveTests()
        {
            new ConfigurationTests();
        }

        [Fact]
        public void SavedFilesAreTakenByTheCheckedSendAtOnce()
        {
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                ConfigurationTests.withLogger((logger, com, device) =>
                {
                    ConfigurationTests.reload(com, device);
                    ConfigurationTests.change(device, "Box.period", "45");
                    ConfigurationTests.change(device, "Box.tz", "Europe/London");
                    com.runExtendedAction(device.getDeviceId(), CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, device));
                    listener.Flush();
                    Assert.DoesNotContain("Retry SendFile", trace.ToString());
                    Assert.DoesNotContain("Final SendFile", trace.ToString());
                    Assert.Contains("period=45\n", File.ReadAllText(Path.Combine(logger.Root, "conf")));
                    // the binary configuration file (gzip) arrived byte for byte
                    Assert.Equal(45d, (double)JsonUtilities.decompressJson(File.ReadAllBytes(Path.Combine(logger.Root, "sys.ijsz")))["Box"]["o"]["period"]);
                });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
