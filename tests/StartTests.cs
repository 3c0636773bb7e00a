using System;
using System.Net;
using System.Reflection;
using com.zalrenex.binary.export;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.comport;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Issue 13: the program's start (Program.Start, all of Main before the message loop) runs
    /// up to the main window.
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
            }
            finally
            {
                FTDICom.CancelSearching();
                SerialCom.CancelSearching();
                // The start's background search ends before the next test starts its own.
                for (int i = 0; i < 50 && !FTDICom.HasFinishedSearchingWiji(); i++)
                    System.Threading.Thread.Sleep(100);
                if (main != null)
                {
                    main.Dispose();
                }
            }
        }
    }
}
