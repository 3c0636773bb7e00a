using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The firmware dialog offered on connect gives the main window back when it is closed.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class FirmwareDialogTests : IDisposable
    {
        private readonly AvelourMain _main;

        public FirmwareDialogTests()
        {
            TestHost.UseTestFolder();
            _main = ViewServices.getInstance().createApp();
        }

        public void Dispose()
        {
            for (int i = 0; i < 10; i++)
                DevicePasswordManager.PasswordRequested -= _main.OnPasswordRequested;
            _main.Dispose();
        }

        [Fact]
        public void TheFirmwareDialogClosedByItsButtonGivesTheMainWindowBack()
        {
            string zone = Settings.Instance.DefaultTimeZone;
            Settings.Instance.DefaultTimeZone = "Etc/UTC"; // no time zone chooser over the main window
            try
            {
                _main.Show();
                Application.DoEvents();
                // shown as CommunicationServices.AskUpdateFirmware shows it
                using (VProgress offer = new VProgress().setValues("IJA0102-00012345", "Firmware update", "v22.00", "Start", null, new List<VProgress.ProgressInfos>()))
                {
                    Button close = (Button)typeof(VProgress).GetField("_btnValidate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(offer);
                    offer.Shown += (s, e) => close.PerformClick();
                    offer.ShowDialog(ViewServices.getMainForm());
                    Assert.False(offer.Visible);
                    Assert.True(_main.Enabled);
                }
            }
            finally
            {
                Settings.Instance.DefaultTimeZone = zone;
            }
        }
    }
}
