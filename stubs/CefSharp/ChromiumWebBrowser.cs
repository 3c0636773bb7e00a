// Stand-in for CefSharp and CefSharp.WinForms (the embedded Chromium browser), which cannot run under Mono.
//
// ChromiumWebBrowser is a plain panel: it keeps the address it is given and shows it as a link
// that opens the page in the machine's own browser (the pages come from the program's own server).
// Nothing is rendered, so PrintToPdfAsync prints nothing and reports false.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public enum CefPdfPrintMarginType
    {
        Default = 0,
        Custom = 3
    }

    /// <summary>
    /// Page size (micrometres) and margins (millimetres) of a PDF print.
    /// </summary>
    public class PdfPrintSettings
    {
        public CefPdfPrintMarginType MarginType { get; set; }
        public int MarginTop { get; set; }
        public int MarginBottom { get; set; }
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Panel
    {
        private readonly LinkLabel _link = new LinkLabel();
        private string _address;

        public ChromiumWebBrowser(string address)
        {
            _link.Dock = DockStyle.Top;
            _link.AutoSize = true;
            _link.UseMnemonic = false;
            _link.Padding = new Padding(8);
            _link.LinkClicked += OnLinkClicked;
            Controls.Add(_link);
            Load(address);
        }

        /// <summary>
        /// The address of the page shown.
        /// </summary>
        public string Address
        {
            get { return _address; }
        }

        /// <summary>
        /// Shows another address.
        /// </summary>
        public void Load(string url)
        {
            _address = url;
            _link.Text = url ?? string.Empty;
        }

        private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_address))
            {
                // Mono's shell start finds no opener: the desktop's opener is started by name there.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("xdg-open", "\"" + _address + "\"");
                else
                    Process.Start(_address);
            }
        }

        /// <summary>
        /// Prints the page to a PDF file: there is no renderer, so no file is written and the result is false.
        /// </summary>
        public Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings)
        {
            return Task.FromResult(false);
        }
    }
}
