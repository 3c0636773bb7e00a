using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex.binary.export;
using com.zalrenex.binary.export.exporter.excel;
using com.zalrenex.units;
using com.zalrenex.wijilib.comport;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using WebSockets.Server;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Start of the program: the steps in the order the splash screen names them.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(Start());
        }

        /// <summary>
        /// Everything before the message loop: settings, translations, web server, device
        /// descriptions, exporters, then the main window, whose showing starts the device search.
        /// </summary>
        internal static AvelourMain Start()
        {
            // the language chosen in Configuration: texts and formats (the lookups read the thread's culture)
            FormsUtilities.ChangeLocalization(new CultureInfo(Settings.Instance.CurrentCulture));
            // the settings hold the user's units and time zone
            UnitHelper.DefaultUnitsProvider = Settings.Instance;
            UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            SplashScreen.ShowSplash();
            SplashScreen.UpdateProgressSafe(10, "Step_ConfiguringLanguages");
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            SplashScreen.UpdateProgressSafe(20, "Step_StartingWebServices");
            // the pages and their sockets, for the embedded browsers (Avelour.BaseUrl)
            WebSocketLogger webLogger = new WebSocketLogger();
            WebServer webServer = new WebServer(new ServiceFactory(Application.StartupPath, webLogger), webLogger);
            webServer.Listen(Avelour.Port);
            SplashScreen.UpdateProgressSafe(30, "Step_ReadingBoardInfo");
            JsonConfigReader.Instance.ReadBoardsInfos(false);
            SplashScreen.UpdateProgressSafe(40, "Step_ReadingStateInfo");
            JsonConfigReader.Instance.ReadStateInfos(false);
            SplashScreen.UpdateProgressSafe(60, "Step_LoadingConfigTemplates");
            JsonConfigReader.Instance.ReadConfigTemplates(false);
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            // the template editor's server (TemplateHttpServer: the *.iji pages, POST /Save, /Refresh
            // re-reading the descriptions as above), on a free loopback port
            Avelour.TemplateBaseUrl = "http://127.0.0.1:" + new TemplateHttpServer(Application.StartupPath).Port + "/";
            SplashScreen.UpdateProgressSafe(80, "Step_InitializingComponents");
            // the Excel exporter (part 005) beside the CSV one that ExporterServices holds
            ExporterServices.AddExporter(new ExcelExporterInformations());
            SplashScreen.UpdateProgressSafe(90, "Step_InitializingCommunication");
            AvelourMain main = ViewServices.getInstance().createApp();
            // the device search starts once the main window is shown: a locked device's password is
            // asked through the window, which takes the requests from its showing on (OnVisibleChanged)
            main.Shown += delegate
            {
                FTDICom.StartSearchingWiji(true, Settings.Instance.BackgroundSearchWiji);
                SerialCom.StartSearchingWiji(true, false);
            };
            SplashScreen.UpdateProgressSafe(100, "Step_Ready");
            SplashScreen.CloseSplash();
            return main;
        }
    }
}
