namespace com.zalrenex.welrilio.view.Forms
{
    partial class VMessageBox
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this._layout = new System.Windows.Forms.TableLayoutPanel();
            this._btn1 = new System.Windows.Forms.Button();
            this._btn3 = new System.Windows.Forms.Button();
            this._btn2 = new System.Windows.Forms.Button();
            this._picture = new System.Windows.Forms.PictureBox();
            this._label = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            this._layout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picture)).BeginInit();
            this.SuspendLayout();
            // 
            // _layout
            // 
            this._layout.AutoSize = true;
            this._layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._layout.ColumnCount = 9;
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._layout.Controls.Add(this._btn1, 4, 2);
            this._layout.Controls.Add(this._btn3, 6, 2);
            this._layout.Controls.Add(this._btn2, 5, 2);
            this._layout.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._layout.Location = new System.Drawing.Point(0, 69);
            this._layout.Name = "_layout";
            this._layout.RowCount = 3;
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.Size = new System.Drawing.Size(398, 29);
            this._layout.TabIndex = 1;
            // 
            // _btn1
            // 
            this._btn1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btn1.AutoSize = true;
            this._btn1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btn1.Location = new System.Drawing.Point(103, 3);
            this._btn1.MinimumSize = new System.Drawing.Size(60, 0);
            this._btn1.Name = "_btn1";
            this._btn1.Size = new System.Drawing.Size(60, 23);
            this._btn1.TabIndex = 2;
            this._btn1.Text = "OK";
            this._btn1.UseVisualStyleBackColor = true;
            // 
            // _btn3
            // 
            this._btn3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btn3.AutoSize = true;
            this._btn3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btn3.Location = new System.Drawing.Point(235, 3);
            this._btn3.MinimumSize = new System.Drawing.Size(60, 0);
            this._btn3.Name = "_btn3";
            this._btn3.Size = new System.Drawing.Size(60, 23);
            this._btn3.TabIndex = 4;
            this._btn3.Text = "No";
            this._btn3.UseVisualStyleBackColor = true;
            // 
            // _btn2
            // 
            this._btn2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btn2.AutoSize = true;
            this._btn2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btn2.Location = new System.Drawing.Point(169, 3);
            this._btn2.MinimumSize = new System.Drawing.Size(60, 0);
            this._btn2.Name = "_btn2";
            this._btn2.Size = new System.Drawing.Size(60, 23);
            this._btn2.TabIndex = 3;
            this._btn2.Text = "Yes";
            this._btn2.UseVisualStyleBackColor = true;
            // 
            // _picture
            // 
            this._picture.Dock = System.Windows.Forms.DockStyle.Left;
            this._picture.ErrorImage = null;
            this._picture.InitialImage = null;
            this._picture.Location = new System.Drawing.Point(0, 0);
            this._picture.Name = "_picture";
            this._picture.Size = new System.Drawing.Size(0, 69);
            this._picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this._picture.TabIndex = 3;
            this._picture.TabStop = false;
            // 
            // _label
            // 
            this._label.AutoScroll = true;
            this._label.AutoScrollMinSize = new System.Drawing.Size(398, 17);
            this._label.BackColor = System.Drawing.SystemColors.Control;
            this._label.BaseStylesheet = null;
            this._label.Dock = System.Windows.Forms.DockStyle.Fill;
            this._label.Location = new System.Drawing.Point(0, 0);
            this._label.Name = "_label";
            this._label.Size = new System.Drawing.Size(398, 69);
            this._label.TabIndex = 4;
            this._label.Text = "ab";
            // 
            // VMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(398, 98);
            this.ControlBox = false;
            this.Controls.Add(this._label);
            this.Controls.Add(this._picture);
            this.Controls.Add(this._layout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MinimumSize = new System.Drawing.Size(400, 100);
            this.Name = "VMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Récupérer les mesures";
            this.VisibleChanged += new System.EventHandler(this.onChanged);
            this._layout.ResumeLayout(false);
            this._layout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._picture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel _layout;
        private System.Windows.Forms.Button _btn1;
        private System.Windows.Forms.Button _btn3;
        private System.Windows.Forms.Button _btn2;
        private System.Windows.Forms.PictureBox _picture;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel _label;
    }
}
