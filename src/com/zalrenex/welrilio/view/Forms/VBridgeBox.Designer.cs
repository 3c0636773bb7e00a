namespace com.zalrenex.welrilio.view.Forms
{
	partial class VBridgeBox
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VBridgeBox));
			this.localizer1 = new Localizer.Localizer(this.components);
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "162";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.localizer1.SetProperty(this.imageList1, null);
			this.localizer1.SetResourceID(this.imageList1, null);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "email_go.png");
			this.imageList1.Images.SetKeyName(1, "page_white_edit.png");
			this.imageList1.Images.SetKeyName(2, "chart_line.png");
			this.imageList1.Images.SetKeyName(3, "wrench_orange.png");
			// 
			// VBridgeBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "VBridgeBox";
			this.localizer1.SetProperty(this, null);
			this.localizer1.SetResourceID(this, null);
			this.Size = new System.Drawing.Size(910, 497);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private Net.Miginfocom.Winforms.MigLayout _infoPanel;
		private Net.Miginfocom.Winforms.MigLayout _stopPanel;
		private System.Windows.Forms.Button _infoButton;
		private System.Windows.Forms.Button _stopButton;
		private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel _infoHtml;
		private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel _stopHtml;
		private Localizer.Localizer localizer1;
		private System.Windows.Forms.ImageList imageList1;
	}
}
