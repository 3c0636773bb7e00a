/*
 * Shows one device in a dockable document window. It holds a CDevice controller, passes the
 * controller and its state to the sensor bar docked at the top, and builds the window caption from
 * the device id, name and load date. setController must run before setState, because setState
 * reads the controller without a null check. Calls from other threads are re-posted to the UI
 * thread: setState and showInformations return at once, while setEnabled and showComponent wait.
 * Unless ForceClose ran first, closing goes through ViewServices save and recording checks, and
 * once the window is closed the device is removed from ControllerServices by its view id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using com.zalrenex.welrilio.view.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Description of VDevice.
    /// </summary>
    public class VDevice : MyDockContent, IVDevice
    {
        #region Members & Lifecycle

        /// <summary>
        /// ForceClose sets this so OnClosing skips the save and recording prompts.
        /// </summary>
        protected bool _isForcingClosing = false; // used to force window closing from quit command
        /// <summary>
        /// Once set, a later OnClosing returns at once, without calling base or prompting.
        /// </summary>
        private bool _alreadyClosed = false;
        private CDevice _controller;

        public VDevice()
        {
            //
            // The InitializeComponent() call is required for Windows Form Designer support.
            //
            this.InitializeComponent();
            // Lets the window dock only in the document area.
            this.DockAreas = DockAreas.Document;
        }

        #endregion


        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
        }

        public void OnDocumentActive(object sender, EventArgs e)
        {
            // Nothing becomes active if no controller is set or the controller has no device.
            if (this._controller != null)
                if (this._controller.hasDevice())
                {
                    // Marks this device active in both the controller services and the shared
                    // device state.
                    ControllerServices.getInstance().setActiveDevice(this._controller.getUniqueViewId());
                    CDeviceState.Instance.setDevice(this._controller);
                }
        }

        public void ForceClose()
        {
            this._isForcingClosing = true; this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (this._alreadyClosed) return;
            base.OnClosing(e);
            if (this._isForcingClosing == true)
            {
                // A forced close is never cancelled.
                e.Cancel = false; return;
            }
            // else we want to ask the user
            if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(this._controller as CBridgeBox))
            {
                // The close is cancelled when the save check returns false.
                e.Cancel = true; return;
            }
            // The close is also cancelled when the recording test returns true. A controller that
            // is not a CBridgeBox reaches both checks as null.
            if (ViewServices.getInstance().TestBridgeBoxRecording(this._controller as CBridgeBox, true))
            { e.Cancel = true; return; }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before base runs, so any closing raised afterwards is ignored.
            this._alreadyClosed = true;
            base.OnClosed(e);

            if (this._controller == null) return;
            // Any exception from the removal is swallowed so the close still completes.
            try
            {
                var key = this._controller.getUniqueViewId();
                ControllerServices.getInstance().removeAvailableDevice(key);
            }
            catch
            {
            }
        }




        #region mvc

        public void setController(CDevice controller)
        {
            this._controller = controller;
            this.vSensorBar1.setController(controller);
            // With id "D1" and an empty name on a device that is not loaded, the caption is "D1".
            // With name "N" on a loaded device, it is "D1 - N - " followed by the load date.
            this.Text = controller.getDeviceId()+(string.IsNullOrEmpty(controller.getDeviceName())?"":" - "+controller.getDeviceName()) + (controller.isLoadedDevice() ? " - " + controller.getDeviceModel().getDeviceLoadedDate().ToString() : "");
            // The icon shows whether the device is a loaded one.
            this.Icon= Icon.FromHandle((controller.isLoadedDevice() ? Properties.Resources.eqz : Properties.Resources.etp).GetHicon());

        }

        public CDevice getController()
        {
            return this._controller;
        }


        /// <summary>
        /// the state is a set of key/value that can be seen like a vector of variables
        /// </summary>
        /// <param name="value"></param>
        public void setState(IDictionary<string, object> value)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Act<IDictionary<string, object>>(this.setState), value); return;
            }
            this.vSensorBar1.setState(value);
            // The caption is rebuilt after every state update, in the same format as in
            // setController.
            this.Text = _controller.getDeviceId() + (string.IsNullOrEmpty(_controller.getDeviceName()) ? "" : " - " + _controller.getDeviceName()) + (_controller.isLoadedDevice() ? " - " + _controller.getDeviceModel().getDeviceLoadedDate().ToString() : "");
        }


        public void showInformations(string infos, string title, bool error)
        {
            if (this.InvokeRequired)
            { this.BeginInvoke(new Act<string, string, bool>(this.showInformations), infos, title, error); return; }
            // Errors show the Hand icon; everything else shows Asterisk.
            MessageBoxIcon msgIcon = MessageBoxIcon.Asterisk; if (error == true) msgIcon = MessageBoxIcon.Hand;
            MessageBox.Show(ViewServices.getMainForm(), infos, title, MessageBoxButtons.OK, msgIcon);
        }



        public void setEnabled(bool p)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<bool>(this.setEnabled), p); return;
            }
            // This applies to the direct children only, which include the sensor bar and any
            // control added by showComponent.
            foreach (var item in this.Controls) ((System.Windows.Forms.Control)item).Enabled = p;
        }
        #endregion

        #region IControlRenderer implementation
        public virtual void showComponent(object component)
        {
            if (this.InvokeRequired)
            { this.Invoke(new Act<object>(this.showComponent), component); return; }

            // Objects that are not Controls are ignored.
            if (component is System.Windows.Forms.Control)
            {
                var c = (Control)component;
                c.Dock = DockStyle.Fill;
                this.Controls.Add(c);
                // Being frontmost, the control is docked last, so it fills the space left below
                // the top bar.
                c.BringToFront();
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private VDeviceBar vSensorBar1;

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.vSensorBar1 = new com.zalrenex.welrilio.view.VDeviceBar();
            this.SuspendLayout();
            // 
            // vSensorBar1
            // 
            this.vSensorBar1.AutoSize = true;
            this.vSensorBar1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.vSensorBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.vSensorBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.vSensorBar1.Location = new System.Drawing.Point(0, 0);
            this.vSensorBar1.MinimumSize = new System.Drawing.Size(2, 31);
            this.vSensorBar1.Name = "vSensorBar1";
            this.vSensorBar1.Size = new System.Drawing.Size(756, 31);
            this.vSensorBar1.TabIndex = 0;
            this.vSensorBar1.Tag = "#state";
            // 
            // VSensor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vSensorBar1);
            this.Name = "VSensor";
            this.Size = new System.Drawing.Size(756, 458);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
