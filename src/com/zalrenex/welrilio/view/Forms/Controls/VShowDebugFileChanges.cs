/*
 * Dockable window that checks saved configurations for changes on a background thread and shows
 * the results as HTML. Launch creates a new SavedFilesManager.TestEventChangeInfos, subscribes to
 * TestConfigChanged and starts AsyncLaunch, which passes that shared object and _toParse to
 * doTestConfigChanges. Each event stores the reported ConfigFileInfo by path and refreshes the
 * label and HTML on the UI thread. Cancel and closing set the shared _ended flag, and Launch is
 * re-enabled once the worker clears th.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using System.Threading;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using System.IO;

namespace com.zalrenex.welrilio.view.Forms.Controls
{
    public partial class VShowDebugFileChanges : MyDockContent, SavedFilesManager.IShowDeviceHelper
    {
        /// <summary>
        /// Progress object shared with the worker; its _ended flag gates relaunching and the Cancel
        /// button.
        /// </summary>
        private SavedFilesManager.TestEventChangeInfos infos;

        /// <summary>
        /// Worker thread; null means no run is active, which re-enables Launch.
        /// </summary>
        private Thread th;
        protected IEnumerable<ISavedInfos> _toParse;
        /// <summary>
        /// Configs reported by events, keyed by file path, so config: links can reopen them; the
        /// dictionary is not cleared between runs.
        /// </summary>
        Dictionary<string, ConfigFileInfo> _dicConfigs = new Dictionary<string, ConfigFileInfo>();

        public override WeifenLuo.WinFormsUI.Docking.DockState DefaultDockState
        {
            get
            {
                return WeifenLuo.WinFormsUI.Docking.DockState.Float;
            }
        }
        public VShowDebugFileChanges()
        {
            InitializeComponent();

            htmlPanel1.Text = "";
        }

        /// <summary>
        /// Handles three link schemes in the report: winmerge: runs the WinMerge binary with /r and
        /// the rest of the link, config: shows a stored config, file: selects the path in Explorer.
        /// Other links are left with Handled unset.
        /// </summary>
        private void htmlPanel1_LinkClicked(object sender, HtmlLinkClickedEventArgs e)
        {
            if (e.Link.StartsWith("winmerge:"))
            {
                string bin = SpecificControls.showValues.getWinMergePath();
                // When no WinMerge path is found, nothing starts but the link is still marked
                // handled.
                if (bin != null)
                {
                    System.Diagnostics.Process.Start(bin, "/r " + e.Link.Substring("winmerge:".Length));
                }
                e.Handled = true;
                return;
            }
            else if (e.Link.StartsWith("config:"))
            {
                ConfigFileInfo cfi;
                if (_dicConfigs.TryGetValue(e.Link.Substring("config:".Length), out cfi))
                {
                    SavedList.showSavedConfig(cfi, false, false);
                }
                e.Handled = true;
                return;
            }
            else if (e.Link.StartsWith("file:"))
            {
                Process.Start("explorer.exe", "/select, \"" + e.Link.Substring("file:".Length) + "\"");
                e.Handled = true;
            }


        }

        /// <summary>
        /// Marks any running check as ended and unsubscribes, so no further events reach the closed
        /// window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _btnCancel_Click(null, EventArgs.Empty);
            SavedFilesManager.DEFAULT.TestConfigChanged -= DEFAULT_TestConfigChanged;
            base.OnClosed(e);
        }

        private void _btnLaunch_Click(object sender, EventArgs e)
        {
            this.Launch();
        }


        public void Launch()
        {
            // Callable from any thread; reruns itself synchronously on the UI thread.
            if (InvokeRequired)
            {
                this.Invoke(new Act(this.Launch));
                return;
            }

            // While the current run's infos._ended is still false, a new launch is refused.
            if (infos != null)
            {
                if (!infos._ended)
                    return;
            }
            _btnLaunch.Enabled = false;

            // Each run gets its own progress object, so counters from a previous run are not
            // reused.
            infos = new SavedFilesManager.TestEventChangeInfos();
            // The handler is removed before being added so repeated launches keep a single one.
            SavedFilesManager.DEFAULT.TestConfigChanged -= DEFAULT_TestConfigChanged;
            SavedFilesManager.DEFAULT.TestConfigChanged += DEFAULT_TestConfigChanged;

            th = new Thread(this.AsyncLaunch);
            th.Name = "ShowDebug launch";
            th.IsBackground = true;
            th.Start();

            updateButtons();

        }

        private void DEFAULT_TestConfigChanged(object sender, MessageEventArgs e)
        {
            // The event's sender is a pair of the shared progress object and the ConfigFileInfo
            // just tested; Value may be null.
            Doublet<SavedFilesManager.TestEventChangeInfos, ConfigFileInfo> args = (Doublet<SavedFilesManager.TestEventChangeInfos, ConfigFileInfo>)sender;
            if (args.Value!=null)
            {
                _dicConfigs[args.Value.getFilePath()] = args.Value;
            }
            this.update(e.Message);
        }


        /// <summary>
        /// Reached from event handlers on the worker thread; BeginInvoke keeps the worker from
        /// waiting on the UI.
        /// </summary>
        public void update(string text)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Act<string>(this.update), text);
                return;
            }

            if (infos == null)
            {
                htmlPanel1.Text = "";
                _lblInfo.Text = "";
                return;
            }

            _lblInfo.Text = string.Format("{0}/{1} done ({2} different, {3} can't read)",
                infos._testConfigDones,
                infos._testConfigAll,
                infos._testConfigChanges,
                infos._testConfigNotLoaded);

            // The HTML is rebuilt from the whole accumulated _testConfigInfos only when the event
            // carried a message; an empty message refreshes just the counters.
            if (!string.IsNullOrEmpty(text))
            {
                htmlPanel1.Text = infos._testConfigInfos.ToString();
            }
        }



        /// <summary>
        /// Runs on th; exceptions are logged as warnings, and th is then cleared either way.
        /// </summary>
        public void AsyncLaunch()
        {
            updateButtons();

            try
            {
                SavedFilesManager.DEFAULT.doTestConfigChanges(infos, _toParse, null);
            }
            catch (Exception er)
            {
                Trace.TraceWarning("doTestConfigChanges ERROR {0}", er);
            }

            th = null;
            updateButtons();
        }

        private void updateButtons()
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Act(this.updateButtons));
                return;
            }


            // Cancel is enabled only while a run's infos has not ended; Launch only while no
            // worker thread exists.
            _btnCancel.Enabled = infos != null && !infos._ended;

            _btnLaunch.Enabled = th == null;
        }


        /// <summary>
        /// Only sets the shared _ended flag and does not interrupt the worker; OnClosed also calls
        /// it with a null sender.
        /// </summary>
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            if (infos!=null)
                infos._ended = true;
            updateButtons();
        }

        private void _btnDir_Click(object sender, EventArgs e)
        {
            FormsUtilities.OpenWithShell(Path.Combine(Path.GetTempPath(), "iji_changed"));
        }

        public void Launch(ISavedInfos savedInfo)
        {
            setWhatToParse(savedInfo);
            this.Launch();
        }

        /// <summary>
        /// Wraps one item in a one-element array; both overloads just set the input for the next
        /// Launch.
        /// </summary>
        public void setWhatToParse(ISavedInfos savedInfo)
        {
            _toParse = new ISavedInfos[] { savedInfo };
        }
        public void setWhatToParse(IEnumerable<ISavedInfos> savedInfo)
        {
            _toParse = savedInfo;
        }

        public void Launch(IEnumerable<ISavedInfos> savedInfo)
        {
            setWhatToParse(savedInfo);
            this.Launch();
        }

        /// <summary>
        /// Blocks the calling thread for at least two seconds: reuses or creates the device's
        /// CDeviceWeb, makes it active, waits for its web UI to be replaced, switches it to
        /// editing, then removes the device and its websocket.
        /// </summary>
        public void ShowAndCloseDevice(IJIDevice device)
        {
            if (device != null)
            {
                var uniqueId = device.getUniqueViewId();
                CDeviceWeb deviceWeb;
                if ((deviceWeb = ControllerServices.getInstance().getDevice(uniqueId, false) as CDeviceWeb) == null)
                {
                    deviceWeb = new CDeviceWeb(device);
                    deviceWeb.ShowView();
                    deviceWeb.setIsLoading(false);
                }

                // Polls every 500 ms for up to 20 s until the web service reports a UI replacement
                // later than start; on timeout it carries on anyway.
                DateTime start = DateTime.Now;
                DateTime stop = start.AddSeconds(20);

                ControllerServices.getInstance().setActiveDevice(uniqueId);

                while (DateTime.Now < stop)
                {
                    if (deviceWeb.getWebService() != null && deviceWeb.getWebService().uiReplaced > start)
                        break;

                    Thread.Sleep(500);
                }

                Thread.Sleep(1000);

                deviceWeb.setIsEditing(true);

                Thread.Sleep(1000);

                ControllerServices.getInstance().removeAvailableDevice(uniqueId);

                ControllerServices.getInstance().removeWebSocket(uniqueId);
            }
        }

    }
}
