using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.iwindows;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The main window's menus and windows open with their texts and without a crash or
    /// a lock-up; the time zone and the language survive Configuration > OK and a start.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class WindowsTests : IDisposable
    {
        private readonly AvelourMain _main;

        public WindowsTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // keys an earlier test asked for before the translations were in are remembered as missing
            foreach (string misses in new[] { "_neverExistsTranslations", "_neverExistsTranslationsAdded" })
            {
                ((HashSet<string>)typeof(TranslationManager).GetField(misses, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TranslationManager.Default)).Clear();
            }
            _main = ViewServices.getInstance().createApp();
        }

        public void Dispose()
        {
            // the window answers the password requests of the later tests' loggers otherwise
            for (int i = 0; i < 10; i++)
                DevicePasswordManager.PasswordRequested -= _main.OnPasswordRequested;
            _main.Dispose();
        }

        private static T field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private void call(string handler, object sender)
        {
            typeof(AvelourMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_main, new object[] { sender, EventArgs.Empty });
        }

        private static IEnumerable<ToolStripMenuItem> items(ToolStripItemCollection c)
        {
            foreach (ToolStripItem i in c)
            {
                ToolStripMenuItem m = i as ToolStripMenuItem;
                if (m == null) continue;
                yield return m;
                foreach (ToolStripMenuItem s in items(m.DropDownItems)) yield return s;
            }
        }

        [Fact]
        public void EveryMenuHasItsTextAndTheActionsMenuOpens()
        {
            foreach (ToolStripMenuItem m in items(field<MenuStrip>(_main, "menuStrip1").Items))
            {
                Assert.False(string.IsNullOrEmpty(m.Text), m.Name);
            }
            // the Actions menu formats the count of queued SMS into its delete item
            call("menuStripActions_DropDownOpening", null);
            Assert.Equal("Delete the SMS (0 queued)", field<ToolStripMenuItem>(_main, "supprimerLesSMSToolStripMenuItem").Text);
        }

        [Fact]
        public void ExpertItemsOpenTheirWindows()
        {
            // behind the password: the level is set on the controller, as a good password would
            ApplicationController controller = ControllerServices.getInstance().getApplication();
            typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, ApplicationController.SUPER_SUPER_EXPERT);
            try
            {
                call("modeExpertToolStripMenuItem_DropDownOpening", null);
                ToolStripMenuItem port = field<ToolStripMenuItem>(_main, "fermerLePortComToolStripMenuItem");
                Assert.True(port.Available || port.Visible);
                Assert.False(string.IsNullOrEmpty(port.Text));
                int before = count(_main.getDocuments());
                foreach (string item in new[] { "vwebMenuItem", "vwebMemoryMenuItem", "vwebConfigMenuItem", "vwebCacheMenuItem", "vwebDebugMenuItem", "webViewToolStripMenuItem" })
                {
                    field<ToolStripMenuItem>(_main, item).PerformClick();
                }
                Assert.Equal(before + 6, count(_main.getDocuments()));
            }
            finally
            {
                typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, 0);
            }
        }

        private static int count(System.Collections.IEnumerable e)
        {
            int n = 0;
            foreach (object o in e) n++;
            return n;
        }

        [Fact]
        public void TheDockPanelThemeTakesTheMainWindowsSkin()
        {
            DockPanelSkin skin = field<DockPanel>(_main, "_dockPanel").Theme.Skin;
            Assert.Equal(System.Drawing.SystemColors.ControlDarkDark, skin.AutoHideStripSkin.TabGradient.TextColor);
            Assert.Equal(System.Drawing.SystemColors.ControlLight, skin.DockPaneStripSkin.ToolWindowGradient.DockStripGradient.StartColor);
        }

        [Fact]
        public void TheTimeZoneChooserListsTheCitiesOfARegion()
        {
            Dictionary<string, string> zones = TimeZoneUtilities.getTimezones("Europe", null);
            Assert.Equal("France (Paris)", zones["Europe/Paris"]);
            Assert.Equal("United Kingdom (London)", zones["Europe/London"]);
        }

        [Fact]
        public void ConfigurationOkKeepsTheStoredTimeZone()
        {
            string zone = Settings.Instance.DefaultTimeZone;
            // on Linux the program takes Etc/UTC for the machine's zone: a zone chosen equal to it
            Settings.Instance.DefaultTimeZone = TimeZoneUtilities.getCurrentTimezone();
            try
            {
                using (VApplicationConfig config = new VApplicationConfig())
                {
                    config.Show();
                    field<Button>(config, "_btnOk").PerformClick();
                }
                Assert.Equal(TimeZoneUtilities.getCurrentTimezone(), Settings.Instance.DefaultTimeZone);
            }
            finally
            {
                Settings.Instance.DefaultTimeZone = zone;
            }
        }

        /// <summary>The dialog's own showing is run; its button is pressed once it is shown.</summary>
        private void answer(Form dialog, string button, Action show)
        {
            dialog.Shown += (s, e) => field<Button>(dialog, button).PerformClick();
            show();
            Assert.False(dialog.Visible);
            Assert.True(_main.Enabled);
        }

        [Fact]
        public void DialogsEndedByTheirButtonsGiveTheMainWindowBack()
        {
            string zone = Settings.Instance.DefaultTimeZone;
            Settings.Instance.DefaultTimeZone = "Etc/UTC"; // no time zone chooser over the main window
            try
            {
                _main.Show();
                Application.DoEvents();
                using (VSensorTroubleShoot diagnostics = new VSensorTroubleShoot())
                {
                    answer(diagnostics, "_btnClose", diagnostics.Show);
                }
                using (VAskGetMeasures measures = new VAskGetMeasures())
                {
                    AskGetMeasuresResponses choice = AskGetMeasuresResponses.Nothing;
                    answer(measures, "_btnGetBack", () => choice = measures.askGetMeasures(3, 0, 0, false));
                    Assert.Equal(AskGetMeasuresResponses.GetBack, choice);
                }
            }
            finally
            {
                Settings.Instance.DefaultTimeZone = zone;
            }
        }

        [Fact]
        public void PasswordAndNameAskedFromAnotherThreadShowOnTheWindowsThread()
        {
            string zone = Settings.Instance.DefaultTimeZone;
            Settings.Instance.DefaultTimeZone = "Etc/UTC"; // no time zone chooser over the main window
            // each dialog shown is cancelled as soon as it shows
            System.Windows.Forms.Timer cancel = new System.Windows.Forms.Timer { Interval = 50 };
            cancel.Tick += (s, e) =>
            {
                foreach (string dialog in new[] { "_aexpert", "_askConfigName" })
                {
                    Form f = field<Form>(ViewServices.getInstance(), dialog);
                    if (f != null && f.Visible) f.DialogResult = DialogResult.Cancel;
                }
            };
            try
            {
                _main.Show();
                Application.DoEvents();
                cancel.Start();
                foreach (KeyValuePair<string, Func<string>> ask in new Dictionary<string, Func<string>> {
                    { "_aexpert", ViewServices.getInstance().AskExpertPassword },
                    { "_askConfigName", ViewServices.getInstance().AskConfigName } })
                {
                    ask.Value(); // the dialog is built, from the window's thread
                    Thread shownOn = null;
                    field<Form>(ViewServices.getInstance(), ask.Key).Shown += (s, e) => shownOn = Thread.CurrentThread;
                    // asked again from another thread, as a device's job asks
                    Thread job = new Thread(() => ask.Value()) { IsBackground = true };
                    job.Start();
                    for (int i = 0; i < 500 && job.IsAlive; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    Assert.False(job.IsAlive, ask.Key);
                    Assert.Same(Thread.CurrentThread, shownOn);
                }
            }
            finally
            {
                cancel.Dispose();
                Settings.Instance.DefaultTimeZone = zone;
            }
        }

        [Fact]
        public void HelpShowsThePageOfTheFirstControlOfTheChainThatHasOne()
        {
            FieldInfo docPath = typeof(VHelp).GetField("_docPath", BindingFlags.NonPublic | BindingFlags.Static);
            string old = (string)docPath.GetValue(null);
            string dir = Path.Combine(Path.GetTempPath(), "h22help" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "en"));
            File.WriteAllText(Path.Combine(dir, "en", "VSensorList.md"), "# Device list");
            docPath.SetValue(null, dir);
            try
            {
                using (VHelp help = new VHelp())
                {
                    help.showHelp("_lstDevice;VSensorList;AvelourMain");
                    Assert.EndsWith("#/en/VSensorList", field<IWebBrowser>(help, "_webBrowser").Address);
                    // no page for any name of the chain nor the general one: the viewer still opens
                    help.showHelp("_lstOther;AvelourMain");
                    Assert.Equal(com.zalrenex.welrilio.view.Avelour.HelpBaseUrl, field<IWebBrowser>(help, "_webBrowser").Address);
                }
            }
            finally
            {
                docPath.SetValue(null, old);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheStartAppliesTheChosenLanguageToTextsAndFormats()
        {
            string culture = Settings.Instance.CurrentCulture;
            CultureInfo c = Thread.CurrentThread.CurrentCulture, ui = Thread.CurrentThread.CurrentUICulture;
            MethodInfo start = typeof(AvelourMain).Assembly.GetType("com.zalrenex.welrilio.view.Program").GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static);
            TcpListener port = null;
            try
            {
                // the program's port is held, so the start stops at its server, after the language
                try
                {
                    port = new TcpListener(IPAddress.Loopback, com.zalrenex.welrilio.view.Avelour.Port);
                    port.Start();
                }
                catch (SocketException)
                {
                    port = null; // already held by an earlier start
                }
                Settings.Instance.CurrentCulture = "fr";
                Assert.ThrowsAny<Exception>(() => start.Invoke(null, null));
                Assert.Equal("fr", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("fr", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                SplashScreen.CloseSplash();
                if (port != null) port.Stop();
                Settings.Instance.CurrentCulture = culture;
                Thread.CurrentThread.CurrentCulture = c;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }
    }
}
