using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.binary.export;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.comport;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The program's start (Program.Start, all of Main before the message loop) runs
    /// up to the main window. A logger locked by its password, already on its line, is
    /// asked for through the main window once it shows (one start per run: the program's port).
    /// </summary>
    [Collection("JsonConfigReader")]
    public class StartTests
    {
        [Fact]
        public void TheStartRunsUpToTheMainWindow()
        {
            TestHost.UseTestFolder();
            MethodInfo start = typeof(AvelourMain).Assembly.GetType("com.zalrenex.welrilio.view.Program").GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static);
            AvelourMain main = null;
            string zone = Settings.Instance.DefaultTimeZone;
            Settings.Instance.DefaultTimeZone = "Etc/UTC"; // no time zone chooser over the main window
            LoggerHost logger = LoggerHost.Start("--port", "0", "--password", "secret");
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT31=" + logger.Port);
            for (int i = 0; i < 300 && !FTDICom.HasFinishedSearchingWiji(); i++)
                Thread.Sleep(100);
            try
            {
                main = (AvelourMain)start.Invoke(null, null);
                Assert.Same(main, ViewServices.getMainForm());
                // the device descriptions are read, the Excel exporter is registered
                Assert.NotNull(DeviceInformations.getBoardInfosReader());
                Assert.NotNull(ExporterServices.getExporterInformations("xls"));
                // the program's own server answers (no page: the web pages are not shipped)
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + com.zalrenex.welrilio.view.Avelour.Port + "/none.html");
                HttpStatusCode status;
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        status = response.StatusCode;
                    }
                }
                catch (WebException e) when (e.Response != null)
                {
                    status = ((HttpWebResponse)e.Response).StatusCode;
                }
                Assert.Equal(HttpStatusCode.NotFound, status);

                // the window's password dialog answered as its page does: a wrong password, then the right one
                var asked = new List<RequestType>();
                Form answered = null;
                using (var answer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    answer.Tick += (s, e) =>
                    {
                        Form page = Application.OpenForms.OfType<VGenericPage>().FirstOrDefault(f => f.Visible && f != answered);
                        if (page == null) return;
                        answered = page;
                        var dialog = (DevicePasswordController)ControllerServices.getInstance().GetGenericPageController("_DEVICE_PASSWORD_");
                        asked.Add(dialog.Mode);
                        dialog.handleActionBase(new IJIWebSocketProtocol { Id = "passwordEntered", Data = "{\"password\":\"" + (asked.Count == 1 ? "wrong" : "secret") + "\",\"remember\":false}" }, null);
                        dialog.handleActionBase(new IJIWebSocketProtocol { Id = "close" }, null);
                    };
                    answer.Start();
                    main.Show();
                    WijiCom com = null;
                    for (int i = 0; i < 600 && com == null; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                        com = WijiManager.Instance.getCommunications().FirstOrDefault(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT31" && c.GetCurrentAccessPointState() != null);
                    }
                    Assert.Equal("Invite,Retry", string.Join(",", asked));
                    Assert.Equal(logger.Serial, com.GetCurrentAccessPointState().SerialNumber);
                }
            }
            finally
            {
                FTDICom.CancelSearching();
                SerialCom.CancelSearching();
                // The start's background search ends before the next test starts its own.
                for (int i = 0; i < 50 && !FTDICom.HasFinishedSearchingWiji(); i++)
                    System.Threading.Thread.Sleep(100);
                foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT31").ToList())
                    c.Dispose();
                logger.Dispose();
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                DevicePasswordManager.RemovePassword(logger.Serial);
                Settings.Instance.DefaultTimeZone = zone;
                if (main != null)
                {
                    // the window answers the password requests of the later tests' loggers otherwise
                    for (int i = 0; i < 10; i++)
                        DevicePasswordManager.PasswordRequested -= main.OnPasswordRequested;
                    main.Dispose();
                }
            }
        }
    }
}
