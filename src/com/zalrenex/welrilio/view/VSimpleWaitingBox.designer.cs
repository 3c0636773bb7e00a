using System;

namespace com.zalrenex.welrilio.view
{
	partial class VSimpleWaitingBox
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		private System.Windows.Forms.TableLayoutPanel _layout;
		private System.Windows.Forms.Label _lblMessage;
		private System.Windows.Forms.ProgressBar _pgProgress;
		private System.Windows.Forms.Button _btnClose;
		private System.Windows.Forms.Button _btnRetry;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.PictureBox _picture;
		private System.Windows.Forms.ProgressBar _pgStep;
		private System.Windows.Forms.Label _lblStep;
		private Localizer.Localizer localizer1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label _lblActivity;
		private System.Windows.Forms.PictureBox _imgActivity;
		private System.Windows.Forms.Panel _pnlAllActivity;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.PictureBox _btnActivityPrevious;
		private System.Windows.Forms.RichTextBox _txtActivityAll;
		private System.Windows.Forms.PictureBox _btnActivityNext;
		private System.Windows.Forms.PictureBox _btnActivityAllClose;
		private System.Windows.Forms.Splitter _splActivityAll;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._layout = new System.Windows.Forms.TableLayoutPanel();
			this._lblMessage = new System.Windows.Forms.Label();
			this._picture = new System.Windows.Forms.PictureBox();
			this._pgProgress = new System.Windows.Forms.ProgressBar();
			this._btnRetry = new System.Windows.Forms.Button();
			this._btnClose = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._pgStep = new System.Windows.Forms.ProgressBar();
			this._lblStep = new System.Windows.Forms.Label();
			this.localizer1 = new Localizer.Localizer(this.components);
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this._lblActivity = new System.Windows.Forms.Label();
			this._imgActivity = new System.Windows.Forms.PictureBox();
			this._pnlAllActivity = new System.Windows.Forms.Panel();
			this._txtActivityAll = new System.Windows.Forms.RichTextBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this._btnActivityNext = new System.Windows.Forms.PictureBox();
			this._btnActivityAllClose = new System.Windows.Forms.PictureBox();
			this._btnActivityPrevious = new System.Windows.Forms.PictureBox();
			this._splActivityAll = new System.Windows.Forms.Splitter();
			((System.ComponentModel.ISupportInitialize)(this._picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._imgActivity)).BeginInit();
			this._pnlAllActivity.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._btnActivityNext)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._btnActivityAllClose)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._btnActivityPrevious)).BeginInit();
			this.SuspendLayout();
			// 
			// _layout
			// 
			this._layout.ColumnCount = 2;
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 0F));
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this._layout.Location = new System.Drawing.Point(0, 0);
			this._layout.Name = "_layout";
			this.localizer1.SetProperty(this._layout, null);
			this.localizer1.SetResourceID(this._layout, null);
			this._layout.RowCount = 1;
			this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 56F));
			this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 56F));
			this._layout.Size = new System.Drawing.Size(23, 56);
			this._layout.TabIndex = 0;
			this._layout.Visible = false;
			// 
			// _lblMessage
			// 
			this._lblMessage.AutoEllipsis = true;
			this._lblMessage.AutoSize = true;
			this._lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this._lblMessage.Location = new System.Drawing.Point(48, 0);
			this._lblMessage.Margin = new System.Windows.Forms.Padding(3);
			this._lblMessage.MinimumSize = new System.Drawing.Size(0, 60);
			this._lblMessage.Name = "_lblMessage";
			this.localizer1.SetProperty(this._lblMessage, "Text");
			this.localizer1.SetResourceID(this._lblMessage, null);
			this._lblMessage.Size = new System.Drawing.Size(0, 60);
			this._lblMessage.TabIndex = 0;
			// 
			// _picture
			// 
			this._picture.Dock = System.Windows.Forms.DockStyle.Left;
			this._picture.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ege;
			this._picture.InitialImage = null;
			this._picture.Location = new System.Drawing.Point(0, 0);
			this._picture.Name = "_picture";
			this.localizer1.SetProperty(this._picture, null);
			this.localizer1.SetResourceID(this._picture, null);
			this._picture.Size = new System.Drawing.Size(48, 65);
			this._picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._picture.TabIndex = 3;
			this._picture.TabStop = false;
			this._picture.Visible = false;
			this._picture.Click += new System.EventHandler(this._picture_Click);
			// 
			// _pgProgress
			// 
			this._pgProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._pgProgress.Location = new System.Drawing.Point(0, 85);
			this._pgProgress.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
			this._pgProgress.Name = "_pgProgress";
			this.localizer1.SetProperty(this._pgProgress, null);
			this.localizer1.SetResourceID(this._pgProgress, null);
			this._pgProgress.Size = new System.Drawing.Size(257, 23);
			this._pgProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this._pgProgress.TabIndex = 1;
			// 
			// _btnRetry
			// 
			this._btnRetry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._btnRetry.AutoSize = true;
			this._btnRetry.Location = new System.Drawing.Point(42, 3);
			this._btnRetry.MinimumSize = new System.Drawing.Size(60, 0);
			this._btnRetry.Name = "_btnRetry";
			this.localizer1.SetProperty(this._btnRetry, null);
			this.localizer1.SetResourceID(this._btnRetry, "VSimpleWaitingBox_Button_Relaunch");
			this._btnRetry.Size = new System.Drawing.Size(60, 23);
			this._btnRetry.TabIndex = 2;
			this._btnRetry.Text = "relancer";
			this._btnRetry.UseVisualStyleBackColor = true;
			this._btnRetry.Visible = false;
			this._btnRetry.Click += new System.EventHandler(this._btnRetry_Click);
			// 
			// _btnClose
			// 
			this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._btnClose.AutoSize = true;
			this._btnClose.Location = new System.Drawing.Point(184, 3);
			this._btnClose.MinimumSize = new System.Drawing.Size(70, 0);
			this._btnClose.Name = "_btnClose";
			this.localizer1.SetProperty(this._btnClose, null);
			this.localizer1.SetResourceID(this._btnClose, "Base_Close");
			this._btnClose.Size = new System.Drawing.Size(70, 23);
			this._btnClose.TabIndex = 2;
			this._btnClose.Text = "fermer";
			this._btnClose.UseVisualStyleBackColor = true;
			this._btnClose.Visible = false;
			this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._btnCancel.AutoSize = true;
			this._btnCancel.Location = new System.Drawing.Point(108, 3);
			this._btnCancel.MinimumSize = new System.Drawing.Size(60, 0);
			this._btnCancel.Name = "_btnCancel";
			this.localizer1.SetProperty(this._btnCancel, null);
			this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
			this._btnCancel.Size = new System.Drawing.Size(70, 23);
			this._btnCancel.TabIndex = 2;
			this._btnCancel.Text = "annuler";
			this._btnCancel.UseVisualStyleBackColor = true;
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _pgStep
			// 
			this._pgStep.Dock = System.Windows.Forms.DockStyle.Fill;
			this._pgStep.Location = new System.Drawing.Point(80, 0);
			this._pgStep.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
			this._pgStep.MaximumSize = new System.Drawing.Size(0, 13);
			this._pgStep.Name = "_pgStep";
			this.localizer1.SetProperty(this._pgStep, null);
			this.localizer1.SetResourceID(this._pgStep, null);
			this._pgStep.Size = new System.Drawing.Size(177, 13);
			this._pgStep.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this._pgStep.TabIndex = 1;
			// 
			// _lblStep
			// 
			this._lblStep.AutoSize = true;
			this._lblStep.Dock = System.Windows.Forms.DockStyle.Left;
			this._lblStep.Location = new System.Drawing.Point(0, 0);
			this._lblStep.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this._lblStep.MinimumSize = new System.Drawing.Size(80, 13);
			this._lblStep.Name = "_lblStep";
			this.localizer1.SetProperty(this._lblStep, "Text");
			this.localizer1.SetResourceID(this._lblStep, null);
			this._lblStep.Size = new System.Drawing.Size(80, 13);
			this._lblStep.TabIndex = 4;
			this._lblStep.Text = "step";
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "643";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this._btnClose);
			this.flowLayoutPanel1.Controls.Add(this._btnCancel);
			this.flowLayoutPanel1.Controls.Add(this._btnRetry);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 126);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.localizer1.SetProperty(this.flowLayoutPanel1, null);
			this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
			this.flowLayoutPanel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.flowLayoutPanel1.Size = new System.Drawing.Size(257, 29);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this._pgStep);
			this.panel1.Controls.Add(this._lblStep);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 65);
			this.panel1.MinimumSize = new System.Drawing.Size(0, 20);
			this.panel1.Name = "panel1";
			this.localizer1.SetProperty(this.panel1, null);
			this.localizer1.SetResourceID(this.panel1, null);
			this.panel1.Size = new System.Drawing.Size(257, 20);
			this.panel1.TabIndex = 2;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this._lblActivity);
			this.panel2.Controls.Add(this._imgActivity);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(0, 108);
			this.panel2.Name = "panel2";
			this.localizer1.SetProperty(this.panel2, null);
			this.localizer1.SetResourceID(this.panel2, null);
			this.panel2.Size = new System.Drawing.Size(257, 18);
			this.panel2.TabIndex = 4;
			this.panel2.DoubleClick += new System.EventHandler(this._imgActivity_DoubleClick);
			// 
			// _lblActivity
			// 
			this._lblActivity.AutoSize = true;
			this._lblActivity.Dock = System.Windows.Forms.DockStyle.Fill;
			this._lblActivity.Location = new System.Drawing.Point(16, 0);
			this._lblActivity.Name = "_lblActivity";
			this.localizer1.SetProperty(this._lblActivity, "Text");
			this.localizer1.SetResourceID(this._lblActivity, null);
			this._lblActivity.Size = new System.Drawing.Size(35, 13);
			this._lblActivity.TabIndex = 0;
			this._lblActivity.Text = "label1";
			this._lblActivity.DoubleClick += new System.EventHandler(this._imgActivity_DoubleClick);
			// 
			// _imgActivity
			// 
			this._imgActivity.BackColor = System.Drawing.SystemColors.Control;
			this._imgActivity.Dock = System.Windows.Forms.DockStyle.Left;
			this._imgActivity.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etp;
			this._imgActivity.InitialImage = global::com.zalrenex.welrilio.view.Properties.Resources.etq;
			this._imgActivity.Location = new System.Drawing.Point(0, 0);
			this._imgActivity.Name = "_imgActivity";
			this.localizer1.SetProperty(this._imgActivity, null);
			this.localizer1.SetResourceID(this._imgActivity, null);
			this._imgActivity.Size = new System.Drawing.Size(16, 18);
			this._imgActivity.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this._imgActivity.TabIndex = 1;
			this._imgActivity.TabStop = false;
			this._imgActivity.DoubleClick += new System.EventHandler(this._imgActivity_DoubleClick);
			// 
			// _pnlAllActivity
			// 
			this._pnlAllActivity.Controls.Add(this._txtActivityAll);
			this._pnlAllActivity.Controls.Add(this.panel3);
			this._pnlAllActivity.Dock = System.Windows.Forms.DockStyle.Right;
			this._pnlAllActivity.Location = new System.Drawing.Point(260, 0);
			this._pnlAllActivity.Name = "_pnlAllActivity";
			this.localizer1.SetProperty(this._pnlAllActivity, null);
			this.localizer1.SetResourceID(this._pnlAllActivity, null);
			this._pnlAllActivity.Size = new System.Drawing.Size(301, 155);
			this._pnlAllActivity.TabIndex = 5;
			this._pnlAllActivity.Visible = false;
			// 
			// _txtActivityAll
			// 
			this._txtActivityAll.Dock = System.Windows.Forms.DockStyle.Fill;
			this._txtActivityAll.Location = new System.Drawing.Point(0, 18);
			this._txtActivityAll.Name = "_txtActivityAll";
			this.localizer1.SetProperty(this._txtActivityAll, null);
			this._txtActivityAll.ReadOnly = true;
			this.localizer1.SetResourceID(this._txtActivityAll, null);
			this._txtActivityAll.Size = new System.Drawing.Size(301, 137);
			this._txtActivityAll.TabIndex = 0;
			this._txtActivityAll.Text = "";
			// 
			// panel3
			// 
			this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel3.Controls.Add(this._btnActivityNext);
			this.panel3.Controls.Add(this._btnActivityAllClose);
			this.panel3.Controls.Add(this._btnActivityPrevious);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.localizer1.SetProperty(this.panel3, null);
			this.localizer1.SetResourceID(this.panel3, null);
			this.panel3.Size = new System.Drawing.Size(301, 18);
			this.panel3.TabIndex = 1;
			// 
			// _btnActivityNext
			// 
			this._btnActivityNext.Dock = System.Windows.Forms.DockStyle.Left;
			this._btnActivityNext.Image = global::com.zalrenex.welrilio.view.Properties.Resources.evt;
			this._btnActivityNext.Location = new System.Drawing.Point(16, 0);
			this._btnActivityNext.Name = "_btnActivityNext";
			this.localizer1.SetProperty(this._btnActivityNext, null);
			this.localizer1.SetResourceID(this._btnActivityNext, null);
			this._btnActivityNext.Size = new System.Drawing.Size(16, 18);
			this._btnActivityNext.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._btnActivityNext.TabIndex = 1;
			this._btnActivityNext.TabStop = false;
			this._btnActivityNext.Click += new System.EventHandler(this._btnActivityNext_Click);
			// 
			// _btnActivityAllClose
			// 
			this._btnActivityAllClose.Dock = System.Windows.Forms.DockStyle.Right;
			this._btnActivityAllClose.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
			this._btnActivityAllClose.Location = new System.Drawing.Point(285, 0);
			this._btnActivityAllClose.Margin = new System.Windows.Forms.Padding(3, 6, 6, 3);
			this._btnActivityAllClose.Name = "_btnActivityAllClose";
			this.localizer1.SetProperty(this._btnActivityAllClose, null);
			this.localizer1.SetResourceID(this._btnActivityAllClose, null);
			this._btnActivityAllClose.Size = new System.Drawing.Size(16, 18);
			this._btnActivityAllClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._btnActivityAllClose.TabIndex = 2;
			this._btnActivityAllClose.TabStop = false;
			this._btnActivityAllClose.Click += new System.EventHandler(this._btnActivityAllClose_Click);
			// 
			// _btnActivityPrevious
			// 
			this._btnActivityPrevious.Dock = System.Windows.Forms.DockStyle.Left;
			this._btnActivityPrevious.Image = global::com.zalrenex.welrilio.view.Properties.Resources.evu;
			this._btnActivityPrevious.Location = new System.Drawing.Point(0, 0);
			this._btnActivityPrevious.Name = "_btnActivityPrevious";
			this.localizer1.SetProperty(this._btnActivityPrevious, null);
			this.localizer1.SetResourceID(this._btnActivityPrevious, null);
			this._btnActivityPrevious.Size = new System.Drawing.Size(16, 18);
			this._btnActivityPrevious.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this._btnActivityPrevious.TabIndex = 0;
			this._btnActivityPrevious.TabStop = false;
			this._btnActivityPrevious.Click += new System.EventHandler(this._btnActivityPrevious_Click);
			// 
			// _splActivityAll
			// 
			this._splActivityAll.Dock = System.Windows.Forms.DockStyle.Right;
			this._splActivityAll.Location = new System.Drawing.Point(257, 0);
			this._splActivityAll.Name = "_splActivityAll";
			this.localizer1.SetProperty(this._splActivityAll, null);
			this.localizer1.SetResourceID(this._splActivityAll, null);
			this._splActivityAll.Size = new System.Drawing.Size(3, 155);
			this._splActivityAll.TabIndex = 6;
			this._splActivityAll.TabStop = false;
			this._splActivityAll.Visible = false;
			// 
			// VSimpleWaitingBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(561, 155);
			this.ControlBox = false;
			this.Controls.Add(this._lblMessage);
			this.Controls.Add(this._layout);
			this.Controls.Add(this._picture);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this._pgProgress);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this._splActivityAll);
			this.Controls.Add(this._pnlAllActivity);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "VSimpleWaitingBox";
			this.localizer1.SetProperty(this, "Text");
			this.localizer1.SetResourceID(this, null);
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = " ";
			((System.ComponentModel.ISupportInitialize)(this._picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._imgActivity)).EndInit();
			this._pnlAllActivity.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._btnActivityNext)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._btnActivityAllClose)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._btnActivityPrevious)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		
		#endregion
	}
}
