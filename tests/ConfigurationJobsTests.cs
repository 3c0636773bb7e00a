using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib.actions;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Issue 19: the send of the changed parameters asked for before another device is connected
    /// (ViewServices.SaveIfParamsDifferentsOnBridgeBox) waits in the action's waiting box.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ConfigurationJobsTests : IDisposable
    {
        private readonly AvelourMain _main;
        private readonly object _application, _box, _boxView;
        private static readonly FieldInfo Application_ = typeof(ViewServices).GetField("_application", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo Box = typeof(ViewServices).GetField("_swb", BindingFlags.NonPublic | BindingFlags.Instance);

        public ConfigurationJobsTests()
        {
            TestHost.UseTestFolder();
            // the main window and the waiting box of the earlier tests, put back at the end
            ICSimpleWaitingBox controller = ControllerServices.getInstance().GetSimpleWaitingBox();
            FieldInfo view = controller.GetType().GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance);
            _application = Application_.GetValue(ViewServices.getInstance());
            _box = Box.GetValue(ViewServices.getInstance());
            _boxView = view.GetValue(controller);
            _main = ViewServices.getInstance().createApp();
            // the box on this test's thread, as the program has it on the main window's (Mono's windows
            // hang when shown from another thread than theirs)
            if (((Control)ViewServices.getInstance().GetSimpleWaitingBox()).InvokeRequired)
            {
                Box.SetValue(ViewServices.getInstance(), null);
                IVSimpleWaitingBox box = ViewServices.getInstance().GetSimpleWaitingBox();
                view.SetValue(controller, box);
                box.setController(controller);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < 10; i++)
                DevicePasswordManager.PasswordRequested -= _main.OnPasswordRequested;
            _main.Dispose();
            Application_.SetValue(ViewServices.getInstance(), _application);
            Box.SetValue(ViewServices.getInstance(), _box);
            ICSimpleWaitingBox controller = ControllerServices.getInstance().GetSimpleWaitingBox();
            controller.GetType().GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, _boxView);
            ((IVSimpleWaitingBox)_boxView)?.setController(controller);
        }

        /// <summary>
        /// As the handler runs it: LaunchAction shows the box, the send ends, wait() holds the box
        /// modal until its Close is pressed (under Mono the box stayed disabled: nothing went on).
        /// </summary>
        [Fact]
        public void TheWaitingBoxOfTheSendIsClosedByItsButton()
        {
            string zone = Settings.Instance.DefaultTimeZone;
            Settings.Instance.DefaultTimeZone = "Etc/UTC"; // no time zone chooser over the main window
            Timer timer = new Timer { Interval = 200 };
            try
            {
                _main.Show();
                Application.DoEvents();
                ICSimpleWaitingBox box = ControllerServices.getInstance().GetSimpleWaitingBox();
                box.setAction(V3GetConfig.instance);
                box.StateChanged(null, null, V3GetConfig.instance, ActionState.Finished, null);

                bool enabled = false, clicked = false;
                int ticks = 0;
                timer.Tick += (s, e) =>
                {
                    VSimpleWaitingBox view = Application.OpenForms.OfType<VSimpleWaitingBox>().FirstOrDefault(f => f.Modal);
                    if (view == null) return;
                    Button close = (Button)typeof(VSimpleWaitingBox).GetField("_btnClose", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                    if (ticks++ == 0)
                    {
                        enabled = view.Enabled;
                        close.Click += (s2, e2) => clicked = true;
                    }
                    close.PerformClick();
                    if (!clicked && ticks > 5) view.Hide(); // a disabled box: end the test's wait
                };
                timer.Start();
                Assert.True(box.wait());
                Assert.True(enabled);
                Assert.True(clicked);
                Assert.DoesNotContain(Application.OpenForms.OfType<VSimpleWaitingBox>(), f => f.Visible);
                Assert.True(_main.Enabled);
            }
            finally
            {
                timer.Dispose();
                Settings.Instance.DefaultTimeZone = zone;
            }
        }
    }
}
