/*
 * Shows HTML in a document tab through an HtmlPanel, reading pages from a Doc folder beside the
 * executable with a per-culture lookup. setContent takes raw HTML or a prefixed reference. "doc:"
 * sets the base directory and then continues as "file:", which resolves the name with
 * getLocalizedPath, remembers the path for F5 reload and shows the file's text. Link clicks and
 * image loads use the same lookup, so names inside a page resolve against the culture folders
 * under the base directory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Properties;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using WeifenLuo.WinFormsUI.Docking;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class VHtmlForm : MyDockContent
    {
        protected string _currentPath;
        /// <summary>
        /// Null until the first "doc:" content. While it is null, getLocalizedPath returns null, so
        /// "file:" content is shown as its literal text and links load nothing.
        /// </summary>
        private string _baseDirectory;

        public VHtmlForm()
        {
            InitializeComponent();

            panel1.LinkClicked += ClickCallback;
            panel1.ImageLoad += ImgLoad;

            // F5 reloads the remembered file. Its rooted path passes through getLocalizedPath
            // unchanged because Path.Combine returns a rooted second argument as it is. The key
            // counts as handled even when nothing was loaded.
            this.KeyDown += (sender, e) =>
            {
                Keys key = e.KeyData;
                if (key == Keys.F5)
                {
                    if (_currentPath != null)
                    {
                        setContent("file:" + _currentPath);
                    }
                    e.Handled = true;
                }
            };
            
            // Same F5 handling, so the reload also works when key events reach the panel rather
            // than the form.
            this.panel1.KeyDown += (sender, e) =>
            {
                Keys key = e.KeyData;

                if (key == Keys.F5)
                {
                    if (_currentPath != null)
                    {
                        setContent("file:" + _currentPath);
                    }
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// "res:" sources are looked up by their trimmed name in the application resources, and
        /// only an Image result is delivered; if the lookup throws, the image stays unloaded. Other
        /// sources go through the culture lookup, and the result, possibly null, is passed to the
        /// callback.
        /// </summary>
        private void ImgLoad(object sender, HtmlImageLoadEventArgs e)
        {
            if (e.Src.StartsWith("res:"))
            {
                try
                {
                    object resource = Resources.ResourceManager.GetObject(e.Src.Substring(4).Trim());
                    if (resource is Image)
                    {
                        e.Callback(resource as Image);
                        e.Handled = true;
                    }
                }
                catch { }

            }
            else
            {
                string path = getLocalizedPath(e.Src);
                e.Callback(path);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The link "close()" closes the tab. Any other link is treated as a file name under the
        /// culture folders and is shown only if it resolves to an existing file.
        /// </summary>
        private void ClickCallback(object sender, HtmlLinkClickedEventArgs e)
        {
            if (e.Link == "close()")
            {
                Close();
            }
            else
            {
                string path = getLocalizedPath(e.Link);
                if (path != null)
                {
                    if (File.Exists(path))
                    {
                        setContent("file:" + path);
                    }
                }
            }

            e.Handled = true;
        }

        public override DockState DefaultDockState => DockState.Document;

        /// <summary>
        /// Off the UI thread the change is queued with BeginInvoke, so the method returns before it
        /// happens; the instance is returned for chaining.
        /// </summary>
        public VHtmlForm setTitle(string title)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Fun<string, VHtmlForm>(setTitle), title);
            }
            else
            {
                Text = title;
            }
            return this;
        }

        public VHtmlForm setContent(string content)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Fun<string, VHtmlForm>(setContent), content);
            }
            else
            {
                // For example, "doc:help.html" becomes "file:help.html", resolved under the
                // executable's Doc folder.
                if (content.StartsWith("doc:"))
                {
                    _baseDirectory = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),"Doc");
                    content = "file:" + content.Substring(4);
                }

                if (content.StartsWith("file:"))
                {
                    string path = getLocalizedPath(content.Substring(5));

                    if (path != null && File.Exists(path))
                    {
                        this._currentPath = path;
                        content = File.ReadAllText(path);
                    }
                }
                
                panel1.Text = content;

            }
            return this;
        }

        public string getLocalizedPath(string file)
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            if (_baseDirectory == null)
            {
                return null;
            }

            // Tries base/culture name/file, starting from the current culture and moving through
            // each parent; for fr-FR that is Doc/fr-FR/help.html, then Doc/fr/help.html. The first
            // existing path wins, and the walk stops when a culture's Parent is the same object as
            // itself.
            while(culture != null)
            {
                string localizedFile = Path.Combine(Path.Combine(_baseDirectory, culture.Name), file);
                if (File.Exists(localizedFile))
                {
                    return localizedFile;
                }

                if (culture.Parent != culture)
                {
                    culture = culture.Parent;
                }
                else
                {
                    break;
                }
            }
            return null;
        }


    }
}
