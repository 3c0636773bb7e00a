using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.iwindows;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Graph window: the graph page of the program's own server, shown in an embedded browser. The
    /// page talks to its CGraphWindow through the "_GRAPH_" web socket.
    /// </summary>
    public class VGraphWindow : MyDockContent, IVGraphWindow
    {
        private CGraphWindow _controller;
        private string _forDevice;
        private IWebBrowser _webBrowser;
        private bool _loaded;

        public VGraphWindow()
        {
            Name = "VGraphWindow";
            Text = TranslationManager.Default.t("VGraphWindow_Title");
            Icon = Icon.FromHandle(Properties.Resources.ekp.GetHicon());
            ClientSize = new Size(800, 600);
            AllowDrop = true;

            _webBrowser = WebBrowserManager.newBrowser(this);
            _webBrowser.Terminated += terminated;
            _webBrowser.Control.Dock = DockStyle.Fill;
            _webBrowser.Control.Name = "browser";
            _webBrowser.Control.BackColor = Color.White;
            Controls.Add(_webBrowser.Control);

            // Elements of the device list and measure files dropped on the window go to the graph.
            DragEnter += delegate (object s, DragEventArgs e)
            {
                e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text))
                    ? DragDropEffects.Copy : DragDropEffects.None;
            };
            DragDrop += VGraphWindow_DragDrop;
        }

        public void setController(CGraphWindow controller)
        {
            _controller = controller;
            load();
        }

        public CGraphWindow getController()
        {
            return _controller;
        }

        public string ForDevice
        {
            get { return _forDevice; }
        }

        public void setForDevice(string deviceUniqueId)
        {
            _forDevice = deviceUniqueId;
        }

        /// <summary>
        /// True while the window is placed in the dock panel and not hidden.
        /// </summary>
        public bool Active
        {
            get { return DockPanel != null && !IsHidden; }
        }

        private string getUrl()
        {
            return Avelour.BaseConfigUrl + "graph?confId=_GRAPH_" + _controller.GraphId
                + (ControllerServices.getInstance().getApplication().isSuperSuperExpert() ? "&debug=1" : "");
        }

        /// <summary>
        /// Loads the page once the window has loaded and a controller is set, in either order.
        /// </summary>
        private void load()
        {
            if (_loaded && _controller != null && _webBrowser != null)
            {
                _webBrowser.Load(getUrl());
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _loaded = true;
            load();
        }

        /// <summary>
        /// The browser can end off the UI thread; the page is shown again from the controller's URL.
        /// </summary>
        private void terminated()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act(terminated));
                return;
            }
            if (_webBrowser == null) return;
            WebBrowserCrashHelper.ShowCrashMessage(this, _webBrowser.Address);
            if (_controller != null)
            {
                _webBrowser.Load(WebBrowserCrashHelper.StripOomFlag(getUrl()));
            }
        }

        private void VGraphWindow_DragDrop(object sender, DragEventArgs e)
        {
            if (_controller == null) return;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                _controller.AddProvidersFromDropEventFiles(new List<string>((string[])e.Data.GetData(DataFormats.FileDrop)));
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                _controller.AddProvidersFromDropEventText((string)e.Data.GetData(DataFormats.Text));
            }
        }

        /// <summary>
        /// Shows messages from the graph; isError picks the warning icon.
        /// </summary>
        public void ShowMessages(string title, List<string> messages, bool isError)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<string, List<string>, bool>(ShowMessages), title, messages, isError);
                return;
            }
            MessageBox.Show(this, string.Join(Environment.NewLine, messages.ToArray()), title,
                MessageBoxButtons.OK, isError ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        /// <summary>
        /// Hides the window while the old graph stands in for it; ShowView shows it again.
        /// </summary>
        public void HideGraph()
        {
            if (InvokeRequired)
            {
                Invoke(new Act(HideGraph));
                return;
            }
            Hide();
        }

        /// <summary>
        /// Title made of the graph title and the devices shown, e.g. "Graph - IJM01, IJM02".
        /// </summary>
        public void UpdateTitleFromDeviceList(List<string> devices)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<List<string>>(UpdateTitleFromDeviceList), devices);
                return;
            }
            string title = TranslationManager.Default.t("VGraphWindow_Title");
            if (devices != null && devices.Count > 0)
            {
                title += " - " + string.Join(", ", devices.ToArray());
            }
            Text = title;
        }

        /// <summary>
        /// Opens the export of the data shown in the graph; asked by the page (EXPORT_OPEN).
        /// </summary>
        public bool OpenExportView()
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new Fun<bool>(OpenExportView));
            }
            if (_controller == null) return false;
            VExportNew export = new VExportNew(_controller.GraphId);
            export.ShowDialog(ViewServices.getMainForm());
            return true;
        }

        /// <summary>
        /// Activating the window makes its device the active one, as for the measures window.
        /// </summary>
        public void OnDocumentActive(object sender, EventArgs e)
        {
            if (_forDevice != null)
            {
                CDevice cd = ControllerServices.getInstance().getDevice(_forDevice, false);
                if (cd != null)
                {
                    ControllerServices.getInstance().setActiveDevice(cd.getUniqueViewId(), false);
                    CDeviceState.Instance.setDevice(cd);
                    return;
                }
            }
            ControllerServices.getInstance().setActiveDevice(null);
        }

        /// <summary>
        /// The controller lets go of its view and web socket once the window has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_webBrowser != null)
            {
                _webBrowser.Terminated -= terminated;
                _webBrowser.Dispose();
                _webBrowser = null;
            }
            if (_controller != null)
            {
                _controller.Close();
            }
        }
    }
}
