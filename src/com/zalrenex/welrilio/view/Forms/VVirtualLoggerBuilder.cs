/*
 * Runs a modal dialog where the user picks a virtual logger model, then a motherboard revision and
 * a modem that the catalog allows for that model, and can edit the firmware string. The combo
 * boxes form a chain. The Load handler fills the models, a model change rebuilds the boards, and a
 * board change rebuilds the modems and resets the firmware. Every modem or firmware change
 * rebuilds the preview. UpdatePreview is the only writer of FullDescUid and LoggerDisplayName, and
 * it uses VirtualLoggerCatalog and the sensor serial kept since construction. Ok closes with
 * DialogResult.OK only when a UID string is present.
 */
using System;
using System.Windows.Forms;
using com.zalrenex.binary;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Picks an AVELOUR virtual logger model, motherboard revision, modem
    /// daughterboard and firmware. Once confirmed, FullDescUid and
    /// LoggerDisplayName hold the built full-desc UID and display name.
    /// </summary>
    public class VVirtualLoggerBuilder : Form
    {
        /// <summary>
        /// Sensor serial from the constructor; it is never changed afterwards and is passed to
        /// BuildFullDescUid on each preview build.
        /// </summary>
        private int _sensSn;
        /// <summary>
        /// Holds localizer1, which is created with this container, so Dispose releases it through
        /// components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label _lblModel;
        private System.Windows.Forms.ComboBox _cmbModel;
        private System.Windows.Forms.Label _lblBoard;
        private System.Windows.Forms.ComboBox _cmbBoard;
        private System.Windows.Forms.Label _lblModem;
        private System.Windows.Forms.ComboBox _cmbModem;
        private System.Windows.Forms.Label _lblFirmwareLabel;
        private com.zalrenex.Windows.Forms.SelectAllTextBox _txtFirmware;
        private System.Windows.Forms.Label _lblPreviewName;
        private System.Windows.Forms.Label _lblDisplayName;
        private System.Windows.Forms.Label _lblPreviewUid;
        private com.zalrenex.Windows.Forms.SelectAllTextBox _txtUid;
        private System.Windows.Forms.Button _btnOk;
        private System.Windows.Forms.Button _btnCancel;
        /// <summary>
        /// Applies translated text to the controls registered with SetResourceID in
        /// InitializeComponent; it has no resource manager until the constructor assigns one.
        /// </summary>
        private Localizer.Localizer localizer1;

        public VVirtualLoggerBuilder(int sensSn)
        {
            // Stored before InitializeComponent, so the value is in place before any handler wired
            // there can build a UID.
            _sensSn = sensSn;
            InitializeComponent();
            // Set after InitializeComponent, because the designer code assigns null to
            // ResourceManager.
            localizer1.ResourceManager = TranslationManager.Default;
        }

        /// <summary>
        /// Null until UpdatePreview first finds a model, board and modem all selected.
        /// </summary>
        public string FullDescUid { get; private set; }
        /// <summary>
        /// Set together with FullDescUid, from the model, board and modem only; the firmware text
        /// plays no part in it.
        /// </summary>
        public string LoggerDisplayName { get; private set; }

        /// <summary>
        /// Load handler. Selecting index 0 raises OnModelChanged, which fills the board list and
        /// starts the rest of the chain. With an empty catalog nothing is selected and Ok stays
        /// disabled.
        /// </summary>
        private void RefreshModels(object sender, EventArgs e)
        {
            _cmbModel.Items.Clear();
            foreach(VirtualLoggerModel m in VirtualLoggerCatalog.GetModels())
            {
                // A model without a description is listed by its display name alone.
                String suffix = String.IsNullOrEmpty(m.Description) ? m.DisplayName : m.DisplayName + " — " + m.Description;
                // Value keeps the model object itself, so SelectedModel returns it without a
                // second catalog lookup. For example, DisplayName "X" with Description "Y" is
                // listed as "X — Y".
                _cmbModel.Items.Add(new ComboItem<VirtualLoggerModel>{ Value = m, Text = suffix });
            }
            if(_cmbModel.Items.Count > 0)
                _cmbModel.SelectedIndex = 0;
        }

        private VirtualLoggerModel SelectedModel
        {
            get
            {
                // Null when nothing is selected or the item is of another type; callers treat null
                // as "no model".
                ComboItem<VirtualLoggerModel> sel = _cmbModel.SelectedItem as ComboItem<VirtualLoggerModel>;
                return sel == null ? null : sel.Value;
            }
        }

        private MotherBoardVersion? SelectedBoard
        {
            get
            {
                // Returned as nullable so that an empty or unselected board list can be told apart
                // from every real board value.
                ComboItem<MotherBoardVersion> sel = _cmbBoard.SelectedItem as ComboItem<MotherBoardVersion>;
                return sel == null ? (MotherBoardVersion?)null : sel.Value;
            }
        }

        private ModemType? SelectedModem
        {
            get
            {
                // Nullable for the same reason as SelectedBoard; ModemType.None is a real choice
                // that can be listed, while null means nothing is selected.
                ComboItem<ModemType> sel = _cmbModem.SelectedItem as ComboItem<ModemType>;
                return sel == null ? (ModemType?)null : sel.Value;
            }
        }

        /// <summary>
        /// The previous board is read before Items.Clear, because clearing drops the selection. It
        /// is restored when the new model still offers it; otherwise the first entry is picked.
        /// Setting SelectedIndex raises OnAnyChanged, which rebuilds the modem list.
        /// </summary>
        private void RefreshBoards()
        {
            // The model and the old board are both read before the clear below, because after it
            // SelectedBoard would find no item.
            VirtualLoggerModel model = SelectedModel;
            MotherBoardVersion? previouslySelected = SelectedBoard;
            _cmbBoard.Items.Clear();
            // With no model the board list stays empty and no board is selected.
            if(model == null)
                return;
            // The add order (V4, V4Plus, V3) decides the default board when nothing earlier can be
            // restored.
            if(VirtualLoggerCatalog.SupportsBoard(model, MotherBoardVersion.V4))
                _cmbBoard.Items.Add(new ComboItem<MotherBoardVersion>{ Value = MotherBoardVersion.V4, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Board_V4") });
            if(VirtualLoggerCatalog.SupportsBoard(model, MotherBoardVersion.V4Plus))
                _cmbBoard.Items.Add(new ComboItem<MotherBoardVersion>{ Value = MotherBoardVersion.V4Plus, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Board_V4Plus") });
            if(VirtualLoggerCatalog.SupportsBoard(model, MotherBoardVersion.V3))
                _cmbBoard.Items.Add(new ComboItem<MotherBoardVersion>{ Value = MotherBoardVersion.V3, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Board_V3") });
            // With no supported board nothing is selected, so SelectedBoard stays null for
            // RefreshModems and UpdatePreview.
            if(_cmbBoard.Items.Count == 0)
                return;
            // Example: the old board was V3 and the new model offers V4 and V3, so the loop finds
            // V3 at index 1. If the model offered only V4 and V4Plus, idx would stay 0 and V4
            // would be chosen.
            int idx = 0;
            if(previouslySelected.HasValue)
            {
                for(int i = 0; i < _cmbBoard.Items.Count; i++)
                {
                    // The match is made by enum value, because these items are new ComboItem
                    // objects and are never the same reference as the old selection.
                    if(((ComboItem<MotherBoardVersion>)_cmbBoard.Items[i]).Value == previouslySelected.Value)
                    {
                        idx = i;
                        break;
                    }
                }
            }
            _cmbBoard.SelectedIndex = idx;
        }

        /// <summary>
        /// Same pattern as RefreshBoards: the previous modem is kept if the current model and board
        /// still support it, else the first listed. With no model or board, or no supported modem,
        /// the list stays empty and UpdatePreview disables Ok.
        /// </summary>
        private void RefreshModems()
        {
            VirtualLoggerModel model = SelectedModel;
            MotherBoardVersion? board = SelectedBoard;
            // Read before the clear, as the board is in RefreshBoards.
            ModemType? previouslySelected = SelectedModem;
            _cmbModem.Items.Clear();
            // Without a board there is nothing to check modem support against.
            if(model == null || !board.HasValue)
                return;
            // The add order decides the default modem; None comes first when it is supported.
            if(VirtualLoggerCatalog.SupportsModem(model, board.Value, ModemType.None))
                _cmbModem.Items.Add(new ComboItem<ModemType>{ Value = ModemType.None, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Modem_None") });
            if(VirtualLoggerCatalog.SupportsModem(model, board.Value, ModemType.LTE))
                _cmbModem.Items.Add(new ComboItem<ModemType>{ Value = ModemType.LTE, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Modem_LTE") });
            if(VirtualLoggerCatalog.SupportsModem(model, board.Value, ModemType.Lora))
                _cmbModem.Items.Add(new ComboItem<ModemType>{ Value = ModemType.Lora, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Modem_Lora") });
            if(VirtualLoggerCatalog.SupportsModem(model, board.Value, ModemType.Gsm))
                _cmbModem.Items.Add(new ComboItem<ModemType>{ Value = ModemType.Gsm, Text = TranslationManager.Default.t("VVirtualLoggerBuilder_Modem_Gsm") });
            if(_cmbModem.Items.Count == 0)
                return;
            // Example: Lora was selected and the new board supports None and Lora, so idx becomes
            // 1. If only None and LTE are supported, idx stays 0 and None is chosen.
            int idx = 0;
            if(previouslySelected.HasValue)
            {
                for(int i = 0; i < _cmbModem.Items.Count; i++)
                {
                    if(((ComboItem<ModemType>)_cmbModem.Items[i]).Value == previouslySelected.Value)
                    {
                        idx = i;
                        break;
                    }
                }
            }
            _cmbModem.SelectedIndex = idx;
        }

        private void UpdateFirmwareFromSelection()
        {
            VirtualLoggerModel model = SelectedModel;
            MotherBoardVersion? board = SelectedBoard;
            // Without a model and board there is no default to look up, so the current text is
            // left as it is.
            if(model == null || !board.HasValue)
                return;
            // This overwrites whatever the user typed and raises TextChanged, and through it
            // OnFirmwareChanged.
            _txtFirmware.Text = VirtualLoggerCatalog.GetDefaultFirmware(model, board.Value);
        }

        /// <summary>
        /// Builds the display name and UID from the current selections and firmware. When any
        /// selection is missing, it blanks the preview and disables Ok but leaves the public
        /// properties as they were.
        /// </summary>
        private void UpdatePreview()
        {
            VirtualLoggerModel model = SelectedModel;
            MotherBoardVersion? board = SelectedBoard;
            ModemType? modem = SelectedModem;
            if(model == null || !board.HasValue || !modem.HasValue)
            {
                _lblDisplayName.Text = "";
                _txtUid.Text = "";
                _btnOk.Enabled = false;
                return;
            }
            // Blank or whitespace-only firmware falls back to the catalog default, so the UID is
            // always built with a firmware value.
            string fw = _txtFirmware.Text.Trim();
            if(String.IsNullOrEmpty(fw))
                fw = VirtualLoggerCatalog.GetDefaultFirmware(model, board.Value);
            // Example: the user clears the firmware box. fw becomes the catalog default for the
            // model and board, but the box itself stays empty, so the UID shows a firmware that
            // the text box does not.
            LoggerDisplayName = VirtualLoggerCatalog.BuildDisplayName(model, board.Value, modem.Value);
            // The sensor serial given to the constructor is part of every built UID.
            FullDescUid = VirtualLoggerCatalog.BuildFullDescUid(model, board.Value, modem.Value, fw, _sensSn);
            _lblDisplayName.Text = LoggerDisplayName;
            _txtUid.Text = FullDescUid;
            // Ok is enabled only on this path, after both properties have been set.
            _btnOk.Enabled = true;
        }

        /// <summary>
        /// Wired only to the board combo; the modem combo uses OnSelectionChanged, which does no
        /// list rebuilding.
        /// </summary>
        private void OnAnyChanged(object sender, EventArgs e)
        {
            // Runs before the firmware reset so that the modem list already matches the new board
            // when the firmware change previews it.
            RefreshModems();
            // Runs after RefreshModems and on every board change, so any firmware text the user
            // typed is replaced by the default for the new model and board. Setting the text
            // raises OnFirmwareChanged, which already runs UpdatePreview once.
            UpdateFirmwareFromSelection();
            UpdatePreview();
        }

        /// <summary>
        /// Changing only the model refreshes boards; the modem list, firmware and preview follow
        /// from the board change it raises.
        /// </summary>
        private void OnModelChanged(object sender, EventArgs e)
        {
            RefreshBoards();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // A modem change leaves the board and the firmware text as they are and only rebuilds
            // the preview.
            UpdatePreview();
        }

        private void OnFirmwareChanged(object sender, EventArgs e)
        {
            // Each edit rebuilds the UID, so the preview follows the typed firmware; the trimming
            // happens in UpdatePreview, not here.
            UpdatePreview();
        }

        private void OnOk(object sender, EventArgs e)
        {
            // Rebuilds from the current fields so the returned values match what is shown.
            // DialogResult.None keeps the dialog open when no UID was built.
            UpdatePreview();
            // IsNullOrEmpty also covers null, the value before any preview has been built.
            if(String.IsNullOrEmpty(FullDescUid))
                DialogResult = DialogResult.None;
            else
                DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            // Managed parts are released only when disposing is true; localizer1 goes with
            // components here, and base.Dispose then handles the form's own controls.
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._lblModel = new System.Windows.Forms.Label();
            this._cmbModel = new System.Windows.Forms.ComboBox();
            this._lblBoard = new System.Windows.Forms.Label();
            this._cmbBoard = new System.Windows.Forms.ComboBox();
            this._lblModem = new System.Windows.Forms.Label();
            this._cmbModem = new System.Windows.Forms.ComboBox();
            this._lblFirmwareLabel = new System.Windows.Forms.Label();
            this._txtFirmware = new com.zalrenex.Windows.Forms.SelectAllTextBox();
            this._lblPreviewName = new System.Windows.Forms.Label();
            this._lblDisplayName = new System.Windows.Forms.Label();
            this._lblPreviewUid = new System.Windows.Forms.Label();
            this._txtUid = new com.zalrenex.Windows.Forms.SelectAllTextBox();
            this._btnOk = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.localizer1 = new Localizer.Localizer(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this._lblModel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._cmbModel, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._lblBoard, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._cmbBoard, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this._lblModem, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this._cmbModem, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this._lblFirmwareLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this._txtFirmware, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this._lblPreviewName, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this._lblDisplayName, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this._lblPreviewUid, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this._txtUid, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this._btnOk, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this._btnCancel, 1, 6);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(8);
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(584, 261);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // _lblModel
            // 
            this._lblModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._lblModel.AutoSize = true;
            this._lblModel.Location = new System.Drawing.Point(11, 14);
            this._lblModel.Name = "_lblModel";
            this.localizer1.SetResourceID(this._lblModel, "VVirtualLoggerBuilder_Model");
            this._lblModel.Size = new System.Drawing.Size(42, 13);
            this._lblModel.TabIndex = 0;
            this._lblModel.Text = "Model";
            // 
            // _cmbModel
            // 
            this._cmbModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._cmbModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbModel.FormattingEnabled = true;
            this._cmbModel.Location = new System.Drawing.Point(131, 11);
            this._cmbModel.Name = "_cmbModel";
            this._cmbModel.Size = new System.Drawing.Size(442, 21);
            this._cmbModel.TabIndex = 1;
            this._cmbModel.SelectedIndexChanged += new System.EventHandler(this.OnModelChanged);
            // 
            // _lblBoard
            // 
            this._lblBoard.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._lblBoard.AutoSize = true;
            this._lblBoard.Location = new System.Drawing.Point(11, 41);
            this._lblBoard.Name = "_lblBoard";
            this.localizer1.SetResourceID(this._lblBoard, "VVirtualLoggerBuilder_Board");
            this._lblBoard.Size = new System.Drawing.Size(74, 13);
            this._lblBoard.TabIndex = 2;
            this._lblBoard.Text = "Motherboard";
            // 
            // _cmbBoard
            // 
            this._cmbBoard.Dock = System.Windows.Forms.DockStyle.Fill;
            this._cmbBoard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbBoard.FormattingEnabled = true;
            this._cmbBoard.Location = new System.Drawing.Point(131, 38);
            this._cmbBoard.Name = "_cmbBoard";
            this._cmbBoard.Size = new System.Drawing.Size(442, 21);
            this._cmbBoard.TabIndex = 3;
            this._cmbBoard.SelectedIndexChanged += new System.EventHandler(this.OnAnyChanged);
            // 
            // _lblModem
            // 
            this._lblModem.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._lblModem.AutoSize = true;
            this._lblModem.Location = new System.Drawing.Point(11, 68);
            this._lblModem.Name = "_lblModem";
            this.localizer1.SetResourceID(this._lblModem, "VVirtualLoggerBuilder_Modem");
            this._lblModem.Size = new System.Drawing.Size(84, 13);
            this._lblModem.TabIndex = 4;
            this._lblModem.Text = "Modem daughterboard";
            // 
            // _cmbModem
            // 
            this._cmbModem.Dock = System.Windows.Forms.DockStyle.Fill;
            this._cmbModem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbModem.FormattingEnabled = true;
            this._cmbModem.Location = new System.Drawing.Point(131, 65);
            this._cmbModem.Name = "_cmbModem";
            this._cmbModem.Size = new System.Drawing.Size(442, 21);
            this._cmbModem.TabIndex = 5;
            this._cmbModem.SelectedIndexChanged += new System.EventHandler(this.OnSelectionChanged);
            // 
            // _lblFirmwareLabel
            // 
            this._lblFirmwareLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._lblFirmwareLabel.AutoSize = true;
            this._lblFirmwareLabel.Location = new System.Drawing.Point(11, 95);
            this._lblFirmwareLabel.Name = "_lblFirmwareLabel";
            this.localizer1.SetResourceID(this._lblFirmwareLabel, "VVirtualLoggerBuilder_Firmware");
            this._lblFirmwareLabel.Size = new System.Drawing.Size(52, 13);
            this._lblFirmwareLabel.TabIndex = 6;
            this._lblFirmwareLabel.Text = "Firmware";
            // 
            // _txtFirmware
            // 
            this._txtFirmware.AllowEmpty = true;
            this._txtFirmware.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtFirmware.Location = new System.Drawing.Point(131, 92);
            this._txtFirmware.Name = "_txtFirmware";
            this._txtFirmware.Size = new System.Drawing.Size(442, 20);
            this._txtFirmware.TabIndex = 7;
            this._txtFirmware.TextChanged += new System.EventHandler(this.OnFirmwareChanged);
            // 
            // _lblPreviewName
            // 
            this._lblPreviewName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._lblPreviewName.AutoSize = true;
            this._lblPreviewName.Location = new System.Drawing.Point(11, 118);
            this._lblPreviewName.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this._lblPreviewName.Name = "_lblPreviewName";
            this.localizer1.SetResourceID(this._lblPreviewName, "VVirtualLoggerBuilder_DisplayName");
            this._lblPreviewName.Size = new System.Drawing.Size(72, 13);
            this._lblPreviewName.TabIndex = 8;
            this._lblPreviewName.Text = "Display name";
            // 
            // _lblDisplayName
            // 
            this._lblDisplayName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._lblDisplayName.AutoSize = true;
            this._lblDisplayName.Location = new System.Drawing.Point(131, 115);
            this._lblDisplayName.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
            this._lblDisplayName.Name = "_lblDisplayName";
            this._lblDisplayName.Size = new System.Drawing.Size(0, 13);
            this._lblDisplayName.TabIndex = 9;
            // 
            // _lblPreviewUid
            // 
            this._lblPreviewUid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this._lblPreviewUid.AutoSize = true;
            this._lblPreviewUid.Location = new System.Drawing.Point(11, 137);
            this._lblPreviewUid.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this._lblPreviewUid.Name = "_lblPreviewUid";
            this.localizer1.SetResourceID(this._lblPreviewUid, "VVirtualLoggerBuilder_Uid");
            this._lblPreviewUid.Size = new System.Drawing.Size(26, 13);
            this._lblPreviewUid.TabIndex = 10;
            this._lblPreviewUid.Text = "UID";
            // 
            // _txtUid
            // 
            this._txtUid.AllowEmpty = true;
            this._txtUid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._txtUid.BackColor = System.Drawing.SystemColors.Control;
            this._txtUid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._txtUid.Location = new System.Drawing.Point(131, 134);
            this._txtUid.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
            this._txtUid.Multiline = true;
            this._txtUid.Name = "_txtUid";
            this._txtUid.ReadOnly = true;
            this._txtUid.Size = new System.Drawing.Size(442, 40);
            this._txtUid.TabIndex = 11;
            this._txtUid.TabStop = false;
            // 
            // _btnOk
            // 
            this._btnOk.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this._btnOk.AutoSize = true;
            this._btnOk.Location = new System.Drawing.Point(50, 239);
            this._btnOk.Name = "_btnOk";
            this.localizer1.SetResourceID(this._btnOk, "Base_Ok");
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 12;
            this._btnOk.Text = "Ok";
            this._btnOk.UseVisualStyleBackColor = true;
            this._btnOk.Click += new System.EventHandler(this.OnOk);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this._btnCancel.AutoSize = true;
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(131, 239);
            this._btnCancel.Name = "_btnCancel";
            this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 13;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // localizer1
            // 
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "680";
            // 
            // VVirtualLoggerBuilder
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(584, 261);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VVirtualLoggerBuilder";
            this.localizer1.SetResourceID(this, "VVirtualLoggerBuilder_Title");
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New virtual logger";
            this.Load += new System.EventHandler(this.RefreshModels);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Pairs a value with its list text. The ComboBox shows items through ToString, so Text is
        /// what the user sees.
        /// </summary>
        private class ComboItem<T>
        {
            /// <summary>
            /// The typed value that SelectedModel, SelectedBoard and SelectedModem return from the
            /// selected item.
            /// </summary>
            public T Value { get; set; }
            public string Text { get; set; }

            /// <summary>
            /// Returning Text makes the ComboBox show the translated board or modem label, or the
            /// model label, without DisplayMember being set.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }
        }
    }
}
