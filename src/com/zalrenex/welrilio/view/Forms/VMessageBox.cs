/*
 * Shows a message as HTML in an HtmlPanel, with an optional system icon docked on the left and up
 * to three buttons along the bottom. Callers use showMessage for a modal box that returns the
 * clicked DialogResult, or displayMessage for a modeless window that returns at once; both move to
 * the UI thread when needed and then call updateMessage. updateMessage wraps the text in an HTML
 * page, sets up the buttons, icon and default button, adjusts the window frame, and calls
 * onChanged, which sizes the window to the measured HTML. Image sources written as
 * "property:Namespace.Type.Property" are resolved by onResolveImage, which reads static properties
 * by reflection. GetHtmlFromList builds its status markers from the properties in the Image
 * region.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Manage a message display
    /// </summary>
    public partial class VMessageBox : Form,IVMessageBox
    {
        // Handler specific to this message
        protected EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> myImageHandler;

        public VMessageBox( )
        {
            // Once the panel can resolve "property:" images itself, every instance can show the
            // markup built by GetHtmlFromList.
            InitializeComponent();
            // Intercept the uri from data: to load them internally
            _label.ImageLoad += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs>(onResolveImage);
        }

        /// <summary>
        /// Constructor with no tag an handler which is going to be used by the creator
        /// </summary>
        /// <param name="withTag"></param>
        /// <param name="imageEvent"></param>
        /// <param name="clickHandler"></param>
        public VMessageBox(Object withTag, EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> imageEvent , EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs> clickHandler) : this()
        {
            // onResolveImage passes _label as the sender to the external handler, so that handler
            // can read this tag.
            _label.Tag = withTag;
            // Store the handler externally to the winform but still add it (for dynamic image like graph)
            myImageHandler = imageEvent;
            // this() has already attached onResolveImage, so this adds a second subscription:
            // either onResolveImage again or the external handler itself. myImageHandler is also
            // called from inside onResolveImage.
            if (imageEvent == null)
                _label.ImageLoad += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs>(onResolveImage);
            else 
                _label.ImageLoad += imageEvent ;
            // Links react to clicks only when the creator supplies a handler.
            if(clickHandler != null )
                _label.LinkClicked += clickHandler;
        }

        #region IVMessageBox Members

        public DialogResult showMessage(string title, string text)
        {
            // The defaults are a single OK button, no icon and the first button as the Enter key
            // target.
            return showMessage(title,text,MessageBoxButtons.OK ,MessageBoxIcon.None ,MessageBoxDefaultButton.Button1 );
        }
        public DialogResult showMessage(string title, string text, MessageBoxButtons buttons)
        {
            return showMessage(title, text, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public void setButtons(MessageBoxButtons ? buttons)
        {
            // With null the whole button row is hidden, so the user can only close the window from
            // its frame.
            if (buttons == null)
            {
                // Without button
                _layout.Visible = false;
                return;
            }
            _layout.Visible = true;
            // Each case sets the text, the DialogResult and the visibility of the three fixed
            // buttons. A button that has a DialogResult closes a modal form and makes ShowDialog
            // return that value. An enum value missing from the switch leaves the buttons as they
            // were.
            switch (buttons.Value )
            {
                case MessageBoxButtons.YesNo :
                case MessageBoxButtons.YesNoCancel :
                    _btn1.Text = TranslationManager.Default.t("Base_Button_Yes");
                    _btn2.Text = TranslationManager.Default.t("Base_Button_No");
                    _btn3.Text = TranslationManager.Default.t("Base_CancelButtonText");
                    _btn1.DialogResult = DialogResult.Yes;
                    _btn2.DialogResult = DialogResult.No;
                    _btn3.DialogResult = DialogResult.Cancel;
                    _btn1.Visible = _btn2.Visible = true;
                    // For YesNo the third button gets a Cancel text and result but stays hidden.
                    _btn3.Visible = buttons.Value == MessageBoxButtons.YesNoCancel;
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    _btn1.Text = TranslationManager.Default.t("Base_Button_Abort");
                    _btn2.Text = TranslationManager.Default.t("Base_Button_Retry");
                    _btn3.Text = TranslationManager.Default.t("Base_Button_Ignore");
                    _btn1.DialogResult = DialogResult.Abort;
                    _btn2.DialogResult = DialogResult.Retry;
                    _btn3.DialogResult = DialogResult.Ignore;
                    _btn1.Visible = _btn2.Visible = _btn3.Visible = true;
                    break;
                case MessageBoxButtons.OK:
                case MessageBoxButtons.OKCancel:
                    _btn1.Text = TranslationManager.Default.t("Base_Ok");
                    _btn2.Text = TranslationManager.Default.t("Base_CancelButtonText");
                    _btn1.DialogResult = DialogResult.OK;
                    _btn2.DialogResult = DialogResult.Cancel;
                    _btn1.Visible =  true;
                    // For OK only the first button is visible. The second is prepared as Cancel
                    // and is shown only for OKCancel.
                    _btn2.Visible = buttons.Value == MessageBoxButtons.OKCancel;
                    _btn3.Visible = false;
                    break;
                case MessageBoxButtons.RetryCancel:
                    _btn1.Text = TranslationManager.Default.t("Base_Button_Retry");
                    _btn2.Text = TranslationManager.Default.t("Base_CancelButtonText");
                    _btn1.DialogResult = DialogResult.Retry;
                    _btn2.DialogResult = DialogResult.Cancel;
                    _btn1.Visible = _btn2.Visible =  true;
                    _btn3.Visible = false;
                    break;
            }
        }
        public DialogResult showMessage(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return showMessage(title, text, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        // Return an image for a standard icon
        public static Image getIcon(MessageBoxIcon icon)
        {
            Icon imageIcon = null;
            // In System.Windows.Forms, Hand and Stop share Error's value, Warning shares
            // Exclamation's, and Information shares Asterisk's, so those names reach the same
            // cases. None, or any other value, leaves imageIcon null.
            switch (icon)
            {
                case MessageBoxIcon.Error :
                    imageIcon = SystemIcons.Error;
                    break;
                case MessageBoxIcon.Exclamation :
                    imageIcon = SystemIcons.Exclamation;
                    break;
                case MessageBoxIcon.Asterisk:
                    imageIcon = SystemIcons.Information ;
                    break;
                case MessageBoxIcon.Question :
                    imageIcon = SystemIcons.Question;
                    break;
            }
            if (imageIcon == null)
                return null;
            // ToBitmap makes a new Bitmap on each call, so each caller gets its own image.
            return imageIcon.ToBitmap(); 
        }
        public void setIcon(MessageBoxIcon icon)
        {
            _picture.Image = getIcon(icon);
            // The picture is docked left and auto-sized. With no image, its width drops to 0 so
            // the HTML panel takes the full width.
            if (_picture.Image == null)
                _picture.Width = 0;
        }
        #endregion

        #region Image

        /// <summary>
        /// These static properties are the targets of the "property:" image sources. onResolveImage
        /// finds them by type and property name, so renaming one breaks the markup that refers to
        /// it.
        /// </summary>
        public static Image ImageError
        {
            get
            {
                return getIcon(MessageBoxIcon.Error);
            }
        }

        public static Image ImageProblem
        {
            get
            {
                return getIcon(MessageBoxIcon.Exclamation) ; 
            }
        }

        public static Image ImageBigError
        {
            get
            {
                return Properties.Resources.error32X32;
            }
        }

        public static Image ImageOk
        {
            get
            {
                return Properties.Resources.saved16X16;
            }
        }

        public static Image ImageBigOk
        {
            get
            {
                return Properties.Resources.saved32X32 ;
            }
        }
        #endregion

        /// <summary>
        /// Return an html string to represnt the message from an array of integer and string where integer is 
        /// 0 (nothing) 1 (Problem) -1 (Ok ) 2 (an error)
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public static string GetHtmlFromList(List<KeyValuePair<int, string>> l)
        {
            // Both a null list and an empty one give null rather than an empty table.
            if (l == null)
                return null;

            if (l.Count == 0 )
                return null;

            StringBuilder builder = new StringBuilder("<table border=0 style=\"border=0\">");
            string importantFont = " font-size:12px;";
            // This starting value is always overwritten before it is written out.
            string color = "B4011E";
            string errorimage = "property: com.zalrenex.welrilio.view.Forms.VMessageBox.ImageError",
                problemImage = "property:com.zalrenex.welrilio.view.Forms.VMessageBox.ImageProblem",
                okImage = "property:com.zalrenex.welrilio.view.Forms.VMessageBox.ImageOk",
                bigerrorImage = "property:com.zalrenex.welrilio.view.Forms.VMessageBox.ImageBigError",
                bigokImage = "property:com.zalrenex.welrilio.view.Forms.VMessageBox.ImageBigOk";
            for (int i = 0; i < l.Count; i++)
            {
                builder.Append("<tr><td valign=middle align=center>");
                // Only the first row uses the big images, and there any positive key gives the
                // error image. In later rows, a key of 2 or more gives the error image, 1 gives
                // the problem image and a negative key gives the ok image. A key of 0 gets no
                // image in any row.
                if (i == 0)
                {
                    // Big Image
                    if (l[i].Key >  0)
                    {
                        builder.Append("<img src=\"").Append(bigerrorImage ).Append("\" />");
                    }
                    else if (l[i].Key < 0)
                    {
                        builder.Append("<img src=\"").Append(bigokImage).Append("\" />");
                    }
                }
                else 
                {
                    if (l[i].Key > 1)
                    {
                        builder.Append("<img src=\"").Append(errorimage).Append("\" />");
                    }
                    else if (l[i].Key > 0)
                    {
                        builder.Append("<img src=\"").Append(problemImage).Append("\" />");
                    }
                    else if (l[i].Key < 0)
                    {
                        builder.Append("<img src=\"").Append(okImage).Append("\" />");
                    }
                }
                // Example list [(2,"Failed"),(1,"Check"),(-1,"Saved"),(0,"Note")]. Row 0 gets the
                // big error image and the red color. Row 1 gets the problem image and the color
                // for key 1. Rows 2 and 3 share the color for keys of 0 or less, but only row 2
                // gets an image.
                if (l[i].Key <= 0)
                {
                    color = "4DA949";
                }
                else if (l[i].Key == 1)
                {
                    color = "000044";
                }
                else
                {
                    color = "FF0000";
                }
                builder.Append("</td><td valign=middle><span color=#").Append(color).Append(" ").Append("style=\"").Append(importantFont).Append("\">");
                builder.Append(l[i].Value);
                builder.Append("</span></td></tr>");
                // Clearing the font style after the first row gives only that row the 12px size.
                importantFont = String.Empty;
            }
            builder.Append("</table>");
            return builder.ToString();
        }
        #region private method

        protected void updateMessage(string title, string text, MessageBoxButtons ? buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton , bool forDialog)
        {
            this.Text = title;
            // Compose the string to display
            // css for elements in HtmlRenderer
            string cssData = @"body { font:8.25pt system ; line-height:15pt;}"; 
            // Line feeds become <br /> because HTML would otherwise merge them into spaces. A null
            // text throws here.
            string t = text.Replace("\n", "<br />");
            _label.Text = "<html><head><style >" + cssData + "</style></head><body style='margin:5px' color=black>" + t + "</body></html>";
            setButtons(buttons);
            setIcon(icon);
            setDefaultButton(defaultButton);
            // A dialog gets a fixed tool-window frame with no control box. A modeless message gets
            // a resizable frame, a taskbar entry and a control box. A MaximumSize of 0 by 0
            // removes the upper size limit.
            if (forDialog)
            {
                this.ShowInTaskbar = false;
                this.ControlBox = false;
                this.FormBorderStyle = FormBorderStyle.FixedToolWindow ;
                this.AutoSize = false;
            }
            else
            {
                this.ShowInTaskbar = true;
                this.ControlBox = true;
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.MaximumSize = new Size(0, 0);
                this.AutoSize = false ;
            }
            this.MinimumSize = new Size(400, 200);
            // VisibleChanged fires only when visibility changes, so this direct call resizes a
            // window that is already shown. Before the first show, Visible is false and the call
            // does nothing; the VisibleChanged event does the sizing when the window appears.
            onChanged(this, EventArgs.Empty);
        }
        public DialogResult showMessage(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (!InvokeRequired)
            {
                // We show the dialog box
                updateMessage(title, text, buttons, icon, defaultButton, true);
                // ShowDialog blocks until a button with a DialogResult, or the frame, closes the
                // form. The main form is the owner, so StartPosition CenterParent centers the box
                // on it.
                return ShowDialog(ViewServices.getMainForm());
            }
            else
            {
                // Off the UI thread, Invoke runs this same overload on the UI thread and blocks
                // the caller until the dialog closes, then unboxes the result.
                return (DialogResult)this.Invoke(new showMessageDelegate(showMessage), title, text, buttons, icon, defaultButton);
            }
        }

        /// <summary>
        /// The signature matches the five-argument showMessage, so the method group binds to that
        /// overload.
        /// </summary>
        public delegate DialogResult showMessageDelegate(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton); 

        /// <summary>
        /// Same as show message but display a message without setting the diaplyDialog
        /// and displays the message without waiting for its close
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        public void displayMessage(string title, string text)
        {
            // Passing null for the buttons hides the button row, so the message shows text only.
            displayMessage(title, text,null, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public void displayMessage(string title, string text, MessageBoxButtons ? buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (!InvokeRequired)
            {
                updateMessage(title, text, buttons, icon, defaultButton, false);
                // No dialog, no need
                Show(ViewServices.getMainForm());
            }
            else
            {
                // BeginInvoke queues the call on the UI thread and returns at once, which matches
                // this method's modeless, no-wait behavior.
                this.BeginInvoke(new displayMessageDelegate(displayMessage), title, text, buttons, icon, defaultButton);
            }
        }

        public delegate void displayMessageDelegate(string title, string text, MessageBoxButtons ? buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton); 

        public void setDefaultButton(MessageBoxDefaultButton defaultButton)
        {
            // AcceptButton makes the Enter key click that button. Any value outside the three
            // cases keeps the previous AcceptButton.
            switch(defaultButton )
            {
                case MessageBoxDefaultButton.Button1 :
                    this.AcceptButton = _btn1;
                    break;
                case MessageBoxDefaultButton.Button2 :
                    this.AcceptButton = _btn2;
                    break;
                case MessageBoxDefaultButton.Button3 :
                    this.AcceptButton = _btn3;
                    break;
            }
        }

        #endregion

        #region Handler
        /// <summary>
        /// Manage the link to load embeded element 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void onResolveImage(object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs e)
        {
            // Call external handler
            if( myImageHandler != null )
            {
                // The external handler runs first. If it sets Handled, the reflection lookup below
                // is skipped.
                myImageHandler(_label,e);
            }

            // If handled, don't do anything
            if (e.Handled)
                return;
            try
            {
                object objImage = null;
                // expect uri like property:com.zalrenex.welrilio.model.whatever
                // Extract the class
                // 9 is the size of string property:
                string find = e.Src.Substring(9);
                int pos = find.LastIndexOf('.');
                // The text before the last dot is the type name and the rest is the property name.
                // GetValue(null, null) reads it as a static property. A source with no dot, or
                // with a dot only at the start, leaves objImage null.
                if (pos > 0)
                {
                    // Type.GetType with a name that is not assembly-qualified searches only the
                    // calling assembly and the core library. An unknown type or property leads to
                    // an exception here, which the empty catch swallows, and the image is then
                    // left unresolved.
                    objImage = Type.GetType(find.Substring(0, pos)).
                    GetProperty(find.Substring(pos + 1)).GetValue(null, null);
                }
                // We accept image
                if(objImage is Image  )
                {
                    // Passing the image to the callback and setting Handled gives it to the
                    // renderer. A property that returns something other than an Image is ignored.
                    e.Callback(objImage);
                    e.Handled = true ;
                }
            }
            catch { }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components holds designer-created components that need disposing. The controls
                // themselves are disposed by base.Dispose.
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion



        /// <summary>
        /// Resize the object if it is visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void onChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // Starts at MinimumSize (400x200), which Windows clamps to and Mono does not.
                int height = 200, width = 400;
                // The size is reset to 400 by 200 so that each measurement starts from the minimum
                // and not from the previous message's size.
                this.Size = new System.Drawing.Size(width, height);
                // The HTML is measured at the current client width with onResolveImage as the
                // image loader, so the images it resolves are counted in the size.
                SizeF size = TheArtOfDev.HtmlRenderer.WinForms.HtmlRender.Measure(_label.CreateGraphics(), _label.Text, this.ClientSize.Width, null , null , onResolveImage);
                _label.AutoScroll = false;
                // 10 pixels of slack are added in each direction, and the label is capped at that
                // size.
                size = new SizeF(size.Width + 10, size.Height + 10);
                _label.MaximumSize = new Size((int)size.Width, (int)size.Height);
                // The icon sits beside the text, so its width is added to the needed width only
                // when it is visible.
                if (_picture.Visible)
                    size = new SizeF((size.Width + _picture.Width), size.Height);
                if (size.Height > this.ClientSize.Height - _layout.Height)
                {
                    // The required window height is content plus button row plus frame and title
                    // bar. Example: 510 high content, a 29 px button row and 20 px of frame give
                    // 559. On a 1080 px working area that is under the 720 px cap, so 559 is used.
                    height = (int)size.Height + _layout.Height + (this.Height - this.ClientSize.Height);
                    if (height  > (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 2) / 3)
                    {
                        height = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 2) / 3;
                    }
                    if (height < 200 )
                        height = 200;
                }
                // Same for width
                if (size.Width > this.ClientSize.Width)
                {
                    // The width works the same way but without the button row. The result is
                    // capped at two thirds of the primary screen's working width and never goes
                    // below 400.
                    width = (int)size.Width + (this.Width - this.ClientSize.Width);
                    if (width > (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * 2) / 3)
                    {
                        width = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * 2) / 3;
                    }
                    if (width < 400)
                        width = 400;
                }
                // If the content fits in neither direction, this applies the 400 by 200 starting
                // size again.
                this.Size = new System.Drawing.Size(width, height);
            }
        }





    }
}
