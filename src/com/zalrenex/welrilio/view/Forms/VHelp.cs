/*
 * Shows context-sensitive help pages in a tool window by resolving a help name to a localized
 * markdown document under the executable's Docs/user folder and loading it into a browser built by
 * WebBrowserManager. Callers pass either a control, whose focus chain getHelpPage turns into a
 * semicolon-separated list of candidate names, or a page name with an optional "#anchor". showHelp
 * tries each candidate through getLocalizedUrl and falls back to the general page. In auto-show
 * mode a panel offers a "don't show again" box, and hiding the window with it checked records the
 * page in Settings so showAutoHelp skips it later.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using com.zalrenex.iwindows;
using com.zalrenex.internet;
using System.Threading;

namespace com.zalrenex.welrilio.view.Forms {
	public partial class VHelp : Form, IVHelp {
		/// <summary>
		/// Page used when no candidate in the chain has a document.
		/// </summary>
		private const string MAIN_HELP_PAGE = "avelour";

		private bool _loaded;
		private IWebBrowser _webBrowser;
		private string _currentHelpPage;


		/// <summary>
		/// Set when the window should refit to its content after the next document load;
		/// webBrowser1_DocumentCompleted runs the fit and clears the flag.
		/// </summary>
		private bool _updateWidthOnCompleted = false;
		private bool _updateHeightOnCompleted = false;

		#region Constructors

		public VHelp() {
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
			HelpButton = true;

			// Pages are loaded into this browser, which docks to fill the client area.
			_webBrowser = com.zalrenex.iwindows.WebBrowserManager.newBrowser(this);
			_webBrowser.Control.Dock = DockStyle.Fill;
			_webBrowser.Control.Name = "browser";
			_webBrowser.Control.BackColor = Color.White;
			Controls.Add(_webBrowser.Control);
			// Keeps opacity in step with the setting while the form exists.
			Settings.Instance.HelpOpacityLevelChanged += (a, b) => updateOpacity();
		}

		#endregion

		#region IVHelp Membres

		public void showHelp(Control c) {
			showHelp(getHelpPage(c, true));
		}

		public void showHelp(string helpPage) {
			showHelp(helpPage, false);
		}

		/// <summary>
		/// Displays help page only if we did not already setted this help page to not be displayed anymore.
		/// This is intended for displaying help on new features on the first use only.
		/// </summary>
		/// <param name="helpPage"></param>
		/// <returns>True if help page is displayed, false otherwise.</returns>
		public bool showAutoHelp(string helpPage) {
			if (String.IsNullOrEmpty(helpPage)) return false;
			// A page stays suppressed once the user hid it with the checkbox ticked, see
			// OnVisibleChanged.
			if (Settings.Instance.HelpCancelAutoShow.Contains(helpPage)) return false;
			showHelp(helpPage, true);
			return true;
		}

		#endregion Membres

		private void updateOpacity() {
			Opacity = Settings.Instance.Color_HelpOpacityLevel;
		}

		public void showHelp(string helpPage, bool autoShow) {
		    // Calls from other threads are posted to the main form's UI thread and return at once,
		    // so for them the page loads later.
		    if (ViewServices.getMainForm().InvokeRequired) {
		        ViewServices.getMainForm().BeginInvoke(new Act<string,bool>(showHelp), helpPage, autoShow);
		        return;
		    }
		    updateOpacity();
		    string hash = "";
		    // For "VSensorList#alarms", helpPage becomes "VSensorList" and hash becomes
		    // "?id=alarms", appended to the resolved URL as "...#/fr/VSensorList?id=alarms".
		    string[] parts = helpPage.Split('#');

		    if (parts.Length >= 0) {
		        helpPage = parts[0];
		    }

		    if (parts.Length >= 2) {
		        hash = "?id=" + parts[1];
		    }

		    // The page is a chain of control names, innermost first ("_lstDevice;VSensorList;...;
		    // AvelourMain"): the first name with a document in the culture chain is shown. With
		    // none, fall back to the general page.
		    string url = null;
		    foreach (string name in helpPage.Split(';')) {
		        url = getLocalizedUrl(name, false);
		        if (url != null) {
		            helpPage = name;
		            break;
		        }
		    }
            if (url == null) {
                // fall back on general help
                helpPage = MAIN_HELP_PAGE;
                url = getLocalizedUrl(helpPage, false);
            }

		    _chkDontShow.Checked = false;
			if (autoShow) {
				if (String.IsNullOrEmpty(helpPage)) return;
				// This check uses the resolved name, the same name that is stored in
				// _currentHelpPage and recorded by OnVisibleChanged.
				if (Settings.Instance.HelpCancelAutoShow.Contains(helpPage)) return;
				_updateWidthOnCompleted = true;
			}
			if (_pnlAutoShow.Visible != autoShow) {
				// The panel holding the checkbox and close button appears only for auto-shown
				// help.
				_pnlAutoShow.Visible = autoShow;
				this.webBrowser1.Invalidate();
			}
			// With no document found, the help viewer opens on its own start page.
			if (url == null) url = Avelour.HelpBaseUrl;
			_webBrowser.Load(url+hash);
			_currentHelpPage = helpPage;
			// Owning the help window by the main form keeps it above that form.
			Owner = ViewServices.getMainForm();
		    if (this.Visible) {
		        this.Visible = true;
		    } else
		    {
                _updateWidthOnCompleted = true;
                Show(ViewServices.getMainForm());
		    }
		}

		/// <summary>
		/// Runs deferred fits; a loaded URL with a fragment is re-navigated to that fragment within
		/// the same document.
		/// </summary>
		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
			if (_updateWidthOnCompleted) {
				adjustWidth();
				_updateWidthOnCompleted = false;
				if (e.Url != null && !string.IsNullOrEmpty(e.Url.OriginalString))
				{
					if (e.Url.OriginalString.IndexOf('#') > 0)
						webBrowser1.Url = new Uri(e.Url, e.Url.OriginalString.Substring(e.Url.OriginalString.IndexOf('#')));
				}
			}
			if (_updateHeightOnCompleted) {
				adjustHeight();
				_updateHeightOnCompleted = false;
			}
		}

		/// <summary>
		/// Widens the form so the page fits without horizontal scrolling. Example: Width 934,
		/// browser 918 (frame 16), scrollbar 17, content 1000 &gt; 901, so wp = 1000+17+10+16 =
		/// 1043; on a 1920-wide screen at X = 1000 the form moves to X = 877.
		/// </summary>
		public void adjustWidth() {
			if (!Visible) return;
			if (this.InvokeRequired) {
				BeginInvoke(new Act(adjustWidth));
				return;
			}
            if (webBrowser1.Document != null && webBrowser1.Document.Body != null) {
				try {
					int wp = webBrowser1.Document.Body.ScrollRectangle.Width;
					if (Width - (Width - webBrowser1.Width) - SystemInformation.VerticalScrollBarWidth < wp) {
						wp = wp + SystemInformation.VerticalScrollBarWidth+10 + (Width - webBrowser1.Width);
						Screen screen = Screen.FromControl(this);
						if (screen.WorkingArea.Width < Location.X+wp) {
							// A page wider than the screen pins the form to the left edge at full
							// screen width.
							if (screen.WorkingArea.Width < wp) {
								Location = new Point(0, Location.Y);
								wp = screen.WorkingArea.Width;
							} else {
								Location = new Point(screen.WorkingArea.Width-wp, Location.Y);
							}
						}
						Width = wp;
					}
				} catch {}
			} else {
				// No document yet, so the fit waits for DocumentCompleted.
				_updateWidthOnCompleted = true;
			}
		}

		/// <summary>
		/// Same fit for height, using the horizontal scrollbar height and no extra margin; a page
		/// taller than the screen pins the form to the top.
		/// </summary>
		public void adjustHeight() {
			if (!Visible) return;
			if (this.InvokeRequired) {
				BeginInvoke(new Act(adjustHeight));
				return;
			}
            if (webBrowser1.Document != null && webBrowser1.Document.Body != null) {
				try {
					int hp = webBrowser1.Document.Body.ScrollRectangle.Height;
					if (Height - (Height - webBrowser1.Height) - SystemInformation.HorizontalScrollBarHeight < hp) {
						hp = hp + SystemInformation.HorizontalScrollBarHeight  + (Height - webBrowser1.Height);
						Screen screen = Screen.FromControl(this);
						if (screen.WorkingArea.Height < Location.Y + hp) {
							if (screen.WorkingArea.Height < hp) {
								Location = new Point(Location.X, 0);
								hp = screen.WorkingArea.Height;
							} else {
								Location = new Point(Location.X, screen.WorkingArea.Height - hp);
							}
						}
						Height = hp;
					}
				} catch { }
			} else {
				_updateHeightOnCompleted = true;
			}
		}

		/// <summary>
		/// Walks the culture chain from the current culture up, e.g. fr-CA, fr, invariant, and
		/// returns the first match, such as HelpBaseUrl + "#/fr/VSensorList"; returns null if no
		/// folder has the file.
		/// </summary>
		public static string getLocalizedUrl(string helpPage, bool hideSidebar) {

			CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
			
			while (ci != null) {
				string url = Avelour.HelpBaseUrl + (hideSidebar ? "?hideSidebar=true" : "") + "#/";
				string langCode =
ci.Name.Equals("") ? "en" : ci.Name;
				string path = Path.Combine(Path.Combine(_docPath, langCode), helpPage + ".md");
				Console.WriteLine("test if exist '" + path);
				if (File.Exists(path)) {
					string ret = url + langCode + "/" + helpPage;
					Console.WriteLine("getLocalizedUrl returning: " + ret);
					return ret;
				}
				// The invariant culture is its own parent, which ends the walk.
				if (ci.Parent == ci)
					break;
				ci = ci.Parent;
			}
		    return null;
		}

        static string _docPath;
	    static VHelp() {
	        _docPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Docs/user");
	    }

		/// <summary>
		/// Example: a form "main" of type VMain whose active ListBox "_lstDevice" sits in Panel
		/// "_pnl" yields "_lstDevice;_pnl;main;VMain".
		/// </summary>
		public static string getHelpPage(Control c, bool recurse) {
			if (c == null) return String.Empty;
			string ret;
			// A string Tag replaces the control's name as its help name.
			if (c.Tag is string) {
				ret = (string)c.Tag;
			} else if (c.GetType().AssemblyQualifiedName.Contains("Windows.Forms")) {
				ret = c.Name;
			} else {
				// Types outside Windows Forms add their type name as a second candidate, e.g.
				// "sensors;VSensorList".
				ret = c.Name + ";" + c.GetType().Name;
			}
			if (c is ContainerControl && ((ContainerControl)c).ActiveControl != null) {
				string parents = getParents(((ContainerControl)c).ActiveControl, c);
				if (!String.IsNullOrEmpty(parents)) ret = parents+";" + ret;
				string sub = getHelpPage(((ContainerControl)c).ActiveControl, true);
				if (!String.IsNullOrEmpty(sub)) {
					ret = sub + ";" + ret;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Lists the help names of the ancestors between c and endAt, excluding both, outermost
		/// first: for c in p1 in p2 in endAt it returns "p2;p1".
		/// </summary>
		public static string getParents(Control c, Control endAt) {
			if (c == endAt || c.Parent == endAt || c.Parent == null) return String.Empty;
			string name = getHelpPage(c.Parent, false);
			string ret = getParents(c.Parent, endAt);
			if (String.IsNullOrEmpty(ret)) return name;
			if (String.IsNullOrEmpty(name)) return ret;
			return ret + ";" + name;
		}

		/// <summary>
		/// Closing only hides the form unless it is disposing, and queues a refit for the next
		/// document.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
            if (!Disposing) {
            	e.Cancel = true;
            	Hide();
				_updateHeightOnCompleted = true;
				_updateWidthOnCompleted = true;
            }
		}

		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus(e);
			foreach (Form f in System.Windows.Forms.Application.OpenForms) {
				if (f.ContainsFocus) {
					getHelpPage(f, true);
				}
			}
		}

		private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
			// While online, non-file links open outside this window through the system and the
			// help window stays on its page.
			if (!e.Url.IsFile && InternetCS.IsConnectedToInternet()) {
				e.Cancel = true;
				new Process() { StartInfo = { FileName = e.Url.AbsoluteUri } }.Start();
			}
		}

		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			if (!Visible) {
				// Hiding with the box ticked stores the current page once in HelpCancelAutoShow
				// and saves settings.
				bool checkedChecked = _chkDontShow.Checked;
				if (checkedChecked && !Settings.Instance.HelpCancelAutoShow.Contains(_currentHelpPage)) {
					Settings.Instance.HelpCancelAutoShow.Add(_currentHelpPage);
					Settings.Instance.Save();
				}
			}
		}

		/// <summary>
		/// Hides the form like closing does, queuing a refit for the next show.
		/// </summary>
		private void button1_Click(object sender, EventArgs e) {
			Hide();
			_updateHeightOnCompleted = true;
			_updateWidthOnCompleted = true;
		}
	}
}
