using Localizer;
namespace com.zalrenex.welrilio.view.Forms {
    partial class VAskGetMeasures {
        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form
        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this._layout = new System.Windows.Forms.TableLayoutPanel();
            this._lblMessage = new System.Windows.Forms.Label();
            this._btnGetBackDelete = new System.Windows.Forms.Button();
            this._btnClose = new System.Windows.Forms.Button();
            this._btnGetBack = new System.Windows.Forms.Button();
            this._btnDelete = new System.Windows.Forms.Button();
            this.localizer1 = new Localizer.Localizer(this.components);
            this._layout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // _layout
            // 
            this._layout.AutoSize = true;
            this._layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._layout.ColumnCount = 5;
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.Controls.Add(this._lblMessage, 0, 0);
            this._layout.Controls.Add(this._btnGetBackDelete, 1, 2);
            this._layout.Controls.Add(this._btnClose, 4, 2);
            this._layout.Controls.Add(this._btnGetBack, 2, 2);
            this._layout.Controls.Add(this._btnDelete, 3, 2);
            this._layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this._layout.Location = new System.Drawing.Point(0, 0);
            this._layout.Name = "_layout";
            this._layout.RowCount = 3;
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.Size = new System.Drawing.Size(442, 98);
            this._layout.TabIndex = 1;
            // 
            // _lblMessage
            // 
            this._lblMessage.AutoSize = true;
            this._layout.SetColumnSpan(this._lblMessage, 5);
            this._lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.localizer1.SetProperty(this._lblMessage, null);
            this.localizer1.SetResourceID(this._lblMessage, "VAskGetMeasures_Title");
            this._lblMessage.Location = new System.Drawing.Point(3, 3);
            this._lblMessage.Margin = new System.Windows.Forms.Padding(3);
            this._lblMessage.MinimumSize = new System.Drawing.Size(0, 60);
            this._lblMessage.Name = "_lblMessage";
            this._lblMessage.Size = new System.Drawing.Size(436, 60);
            this._lblMessage.TabIndex = 0;
            this._lblMessage.Text = "Des mesures sont présentes sur le capteur.\r\n Voulez-vous les récupérer ?";
            // 
            // _btnGetBackDelete
            // 
            this._btnGetBackDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnGetBackDelete.AutoSize = true;
            this.localizer1.SetProperty(this._btnGetBackDelete, null);
            this.localizer1.SetResourceID(this._btnGetBackDelete, "VAskGetMeasures_GetAndDelete");
            this._btnGetBackDelete.Location = new System.Drawing.Point(3, 69);
            this._btnGetBackDelete.MinimumSize = new System.Drawing.Size(60, 0);
            this._btnGetBackDelete.Name = "_btnGetBackDelete";
            this._btnGetBackDelete.Size = new System.Drawing.Size(122, 23);
            this._btnGetBackDelete.TabIndex = 2;
            this._btnGetBackDelete.Text = "récupérer et supprimer";
            this._btnGetBackDelete.UseVisualStyleBackColor = true;
            this._btnGetBackDelete.Click += new System.EventHandler(this._btnGetBackAndDelete_Click);
            // 
            // _btnClose
            // 
            this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnClose.AutoSize = true;
            this.localizer1.SetProperty(this._btnClose, null);
            this.localizer1.SetResourceID(this._btnClose, "VAskGetMeasures_DoNotDelete");
            this._btnClose.Location = new System.Drawing.Point(342, 69);
            this._btnClose.MinimumSize = new System.Drawing.Size(70, 0);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(97, 23);
            this._btnClose.TabIndex = 5;
            this._btnClose.Text = "ne pas récupérer";
            this._btnClose.UseVisualStyleBackColor = true;
            this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
            // 
            // _btnGetBack
            // 
            this._btnGetBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnGetBack.AutoSize = true;
            this.localizer1.SetProperty(this._btnGetBack, null);
            this.localizer1.SetResourceID(this._btnGetBack, "VAskGetMeasures_Get");
            this._btnGetBack.Location = new System.Drawing.Point(131, 69);
            this._btnGetBack.MinimumSize = new System.Drawing.Size(60, 0);
            this._btnGetBack.Name = "_btnGetBack";
            this._btnGetBack.Size = new System.Drawing.Size(135, 23);
            this._btnGetBack.TabIndex = 3;
            this._btnGetBack.Text = "récupérer sans supprimer";
            this._btnGetBack.UseVisualStyleBackColor = true;
            this._btnGetBack.Click += new System.EventHandler(this._btnGetBack_Click);
            // 
            // _btnDelete
            // 
            this._btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnDelete.AutoSize = true;
            this.localizer1.SetProperty(this._btnDelete, null);
            this.localizer1.SetResourceID(this._btnDelete, "VAskGetMeasures_Delete");
            this._btnDelete.Location = new System.Drawing.Point(272, 69);
            this._btnDelete.MinimumSize = new System.Drawing.Size(60, 0);
            this._btnDelete.Name = "_btnDelete";
            this._btnDelete.Size = new System.Drawing.Size(64, 23);
            this._btnDelete.TabIndex = 4;
            this._btnDelete.Text = "Supprimer";
            this._btnDelete.UseVisualStyleBackColor = true;
            this._btnDelete.Click += new System.EventHandler(this._btnDelete_Click);
            // 
            // localizer1
            // 
            this.localizer1.ResourceManager = null;
            // 
            // VAskGetMeasures
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(442, 98);
            this.ControlBox = false;
            this.Controls.Add(this._layout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VAskGetMeasures";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Récupérer les mesures";
            this._layout.ResumeLayout(false);
            this._layout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel _layout;
        private System.Windows.Forms.Label _lblMessage;
        private System.Windows.Forms.Button _btnGetBackDelete;
        private System.Windows.Forms.Button _btnClose;
        private System.Windows.Forms.Button _btnGetBack;
        private System.Windows.Forms.Button _btnDelete;
        private Localizer.Localizer localizer1;
    }
}
