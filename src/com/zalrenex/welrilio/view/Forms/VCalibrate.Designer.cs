using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using NJFLib.Controls;
using Label = System.Windows.Forms.Label;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VCalibrate
    {
        /// <summary>
        /// Builds the calibration screen: the heights at the top, then the measure, treatment,
        /// radar and echo-filter groups, and the echo graph at the bottom. Each parameter input
        /// carries its parameter key in Tag, which is how the parameters are read and written.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip1 = new ToolTip(components);
            localizer1 = new global::Localizer.Localizer(components);
            tableLayoutPanel1 = create<TableLayoutPanel>("tableLayoutPanel1");
            _pctBig = create<PictureBox>("_pctBig");
            _lblH2 = create<Label>("_lblH2");
            _flpHauteurCollecteur = create<FlowLayoutPanel>("_flpHauteurCollecteur");
            _txtH2 = create<SelectAllUpDown>("_txtH2");
            label15 = create<Label>("label15");
            label1 = create<Label>("label1");
            _lblH = create<Label>("_lblH");
            _pnlOffset = create<FlowLayoutPanel>("_pnlOffset");
            _txtOffset = create<SelectAllUpDown>("_txtOffset");
            label6 = create<Label>("label6");
            _flpH = create<FlowLayoutPanel>("_flpH");
            _txtH = create<SelectAllUpDown>("_txtH");
            _lblH_unit = create<Label>("_lblH_unit");
            _lblPlus = create<Label>("_lblPlus");
            _lblEqual = create<Label>("_lblEqual");
            _lblMeasured = create<Label>("_lblMeasured");
            _gbParametresMesure = create<GroupBox>("_gbParametresMesure");
            _gbParametresTraitement = create<GroupBox>("_gbParametresTraitement");
            tableLayoutPanel2 = create<TableLayoutPanel>("tableLayoutPanel2");
            tableLayoutPanel3 = create<TableLayoutPanel>("tableLayoutPanel3");
            _lblResolution = create<Label>("_lblResolution");
            _cbResolution = create<LookupComboBox>("_cbResolution");
            _cbPuissance = create<LookupComboBox>("_cbPuissance");
            _lblNombrePulses = create<Label>("_lblNombrePulses");
            _txtNombrePoints = create<SelectAllUpDown>("_txtNombrePoints");
            _lblNombrePoints = create<Label>("_lblNombrePoints");
            _cbNombreImpulsions = create<LookupComboBox>("_cbNombreImpulsions");
            _lblNombreIntegrations = create<Label>("_lblNombreIntegrations");
            _cbNombreIntegrations = create<LookupComboBox>("_cbNombreIntegrations");
            _sensorEcho = create<VSensorEcho>("_sensorEcho");
            _echoSplitter = create<CollapsibleSplitter>("_echoSplitter");
            panel1 = create<Panel>("panel1");
            _txtZoneMorteMaxi = create<SelectAllUpDown>("_txtZoneMorteMaxi");
            _txtCoefFiltre = create<SelectAllUpDown>("_txtCoefFiltre");
            _txtOrdonneeFiltre = create<SelectAllUpDown>("_txtOrdonneeFiltre");
            _txtSeuilBruit = create<SelectAllUpDown>("_txtSeuilBruit");
            _txtZoneExclusion = create<SelectAllUpDown>("_txtZoneExclusion");
            _lblZoneExclusion = create<Label>("_lblZoneExclusion");
            _lblSeuilBruit = create<Label>("_lblSeuilBruit");
            _lblOrdonneeFiltre = create<Label>("_lblOrdonneeFiltre");
            _lblCoefFiltre = create<Label>("_lblCoefFiltre");
            _lblZoneMorteMaxi = create<Label>("_lblZoneMorteMaxi");
            _lblSeuilDetection = create<Label>("_lblSeuilDetection");
            _txtSeuilDetection = create<SelectAllUpDown>("_txtSeuilDetection");
            _btnMeasure = create<Button>("_btnMeasure");
            _chkZoneExclusion = create<CheckBox>("_chkZoneExclusion");
            _lblRemonteeZoneMorte = create<Label>("_lblRemonteeZoneMorte");
            _txtRemonteeZoneMorte = create<SelectAllUpDown>("_txtRemonteeZoneMorte");
            _lblEchoInfo = create<Label>("_lblEchoInfo");
            _btnParametresDefaut = create<LittleButton>("_btnParametresDefaut");
            _btnMesureDefaut = create<LittleButton>("_btnMesureDefaut");
            _chkFiltre = create<CheckBox>("_chkFiltre");
            _chkZoneMorte = create<CheckBox>("_chkZoneMorte");
            _chkSeuilBruit = create<CheckBox>("_chkSeuilBruit");
            _lblNEAttention = create<Label>("_lblNEAttention");
            _lblNEEdges = create<Label>("_lblNEEdges");
            _lblMeasuredOffset = create<Label>("_lblMeasuredOffset");
            _btnDefault = create<LittleButton>("_btnDefault");
            _lblExpertParamsForSimpleMode = create<Label>("_lblExpertParamsForSimpleMode");
            _gbEchoFilter = create<GroupBox>("_gbEchoFilter");
            _tlpEchoFilter = create<TableLayoutPanel>("_tlpEchoFilter");
            label22 = create<Label>("label22");
            label23 = create<Label>("label23");
            label24 = create<Label>("label24");
            label25 = create<Label>("label25");
            _btnEchoFilter = create<Button>("_btnEchoFilter");
            _btnEchoFilterCancel = create<LittleButton>("_btnEchoFilterCancel");
            flowLayoutPanel3 = create<FlowLayoutPanel>("flowLayoutPanel3");
            _btnEchoFilterDelete = create<LittleButton>("_btnEchoFilterDelete");
            _btnEchoFilterCreate = create<LittleButton>("_btnEchoFilterCreate");
            _btnEchoFilterAdd = create<LittleButton>("_btnEchoFilterAdd");
            _cbEchoFilterType = create<LookupComboBox>("_cbEchoFilterType");
            _lblEchoFilterType = create<Label>("_lblEchoFilterType");
            label27 = create<Label>("label27");
            panelHLine = create<Panel>("panelHLine");
            _lblHDesc = create<Label>("_lblHDesc");
            _lblH1Desc = create<Label>("_lblH1Desc");
            _lblH2Desc = create<Label>("_lblH2Desc");
            flowLayoutPanel4 = create<FlowLayoutPanel>("flowLayoutPanel4");
            _ckbAdvancedMode = create<CheckBox>("_ckbAdvancedMode");
            _pnlLeft = create<Panel>("_pnlLeft");
            _btnEchoFilterExpert = create<Button>("_btnEchoFilterExpert");
            label3 = create<Label>("label3");
            _lblLoadedSensor = create<Label>("_lblLoadedSensor");
            _lblTypeIntegrations = create<Label>("_lblTypeIntegrations");
            _cbTypeIntegrations = create<LookupComboBox>("_cbTypeIntegrations");
            _lblCantModify = create<Label>("_lblCantModify");
            _btnStopMeasures = create<Button>("_btnStopMeasures");
            _btnExpert = create<Button>("_btnExpert");
            _lblZ = create<Label>("_lblZ");
            _flpZ = create<FlowLayoutPanel>("_flpZ");
            _txtHZ = create<SelectAllUpDown>("_txtHZ");
            label4 = create<Label>("label4");
            _lblZDesc = create<Label>("_lblZDesc");
            _chkSelectZero = create<CheckBox>("_chkSelectZero");
            _lblHValue = create<Label>("_lblHValue");
            flowLayoutPanel2 = create<FlowLayoutPanel>("flowLayoutPanel2");
            _lblZ2 = create<Label>("_lblZ2");
            _lblTypeTreatment = create<Label>("_lblTypeTreatment");
            _cbTreatmentType = create<LookupComboBox>("_cbTreatmentType");
            _pnlButtons = create<FlowLayoutPanel>("_pnlButtons");
            _btnDefZoneExclusion = create<LittleButton>("_btnDefZoneExclusion");
            _btnDefOrdonneeFiltre = create<LittleButton>("_btnDefOrdonneeFiltre");
            _btnDefSeuilBruit = create<LittleButton>("_btnDefSeuilBruit");
            _btnDefZoneMorteMaxi = create<LittleButton>("_btnDefZoneMorteMaxi");
            _btnDefCoefFiltre = create<LittleButton>("_btnDefCoefFiltre");
            _btnDefSeuilDetection = create<LittleButton>("_btnDefSeuilDetection");
            _btnDefRemonteeZoneMorte = create<LittleButton>("_btnDefRemonteeZoneMorte");
            _btnDefEchoFilterType = create<LittleButton>("_btnDefEchoFilterType");
            _btnDefNombreIntegrations = create<LittleButton>("_btnDefNombreIntegrations");
            _btnDefTypeIntegrations = create<LittleButton>("_btnDefTypeIntegrations");
            _lblPower = create<Label>("_lblPower");
            _sldPower = create<TrackBar>("_sldPower");
            _lblPowerPulses = create<Label>("_lblPowerPulses");
            _btnDefPower = create<LittleButton>("_btnDefPower");
            _lblRealPower = create<Label>("_lblRealPower");
            _sldRealPower = create<TrackBar>("_sldRealPower");
            _lblRealPulseNumber = create<Label>("_lblRealPulseNumber");
            _sldRealPulseNumber = create<TrackBar>("_sldRealPulseNumber");
            flowLayoutPanel1 = create<FlowLayoutPanel>("flowLayoutPanel1");
            _chkAdvancedPower = create<CheckBox>("_chkAdvancedPower");
            _lblRealPowerValue = create<Label>("_lblRealPowerValue");
            _lblPulsesNumberValue = create<Label>("_lblPulsesNumberValue");
            _btnAutoFilter = create<LittleButton>("_btnAutoFilter");
            _btnAutoFilter2 = create<LittleButton>("_btnAutoFilter2");
            _btnAutoFilterReset2 = create<LittleButton>("_btnAutoFilterReset2");
            _btnAutoFilterReset = create<LittleButton>("_btnAutoFilterReset");
            _pnlGraph = create<Panel>("_pnlGraph");
            _btnImportEchoes = create<Button>("_btnImportEchoes");
            panel2 = create<Panel>("panel2");
            _lblAutoPower = create<Label>("_lblAutoPower");
            _chkAutoPower = create<CheckBoxToggle>("_chkAutoPower");
            _btnAutoPower_Apply = create<LittleButton>("_btnAutoPower_Apply");
            _lblPowerAutoValues = create<Label>("_lblPowerAutoValues");
            _btnDefRadarGain = create<LittleButton>("_btnDefRadarGain");
            _lblRadarGain = create<Label>("_lblRadarGain");
            _lblRadarGainValue = create<Label>("_lblRadarGainValue");
            _sldRadarGain = create<TrackBar>("_sldRadarGain");
            _grpRadar = create<GroupBox>("_grpRadar");
            _btnRadarDefault = create<LittleButton>("_btnRadarDefault");
            _radarTableLayout = create<TableLayoutPanel>("_radarTableLayout");
            _btnDefRadarStart = create<LittleButton>("_btnDefRadarStart");
            _txtRadarDownSamplingFactor = create<SelectAllUpDown>("_txtRadarDownSamplingFactor");
            _txtRadarAvgFact = create<SelectAllUpDown>("_txtRadarAvgFact");
            _txtRadarStart = create<SelectAllUpDown>("_txtRadarStart");
            _lblRadarStart = create<Label>("_lblRadarStart");
            _lblRadarAvgFact = create<Label>("_lblRadarAvgFact");
            _lblDownSamplingFactor = create<Label>("_lblDownSamplingFactor");
            _lblRadarHwaas = create<Label>("_lblRadarHwaas");
            _txtRadarHwaas = create<SelectAllUpDown>("_txtRadarHwaas");
            _lblRadarMaxSignalAtt = create<Label>("_lblRadarMaxSignalAtt");
            _lblRadarNoiseLevelNorm = create<Label>("_lblRadarNoiseLevelNorm");
            _lblRadarProfile = create<Label>("_lblRadarProfile");
            _txtRadarProfile = create<LookupComboBox>("_txtRadarProfile");
            _btnDefRadarAvgFact = create<LittleButton>("_btnDefRadarAvgFact");
            _btnDefRadarHwaas = create<LittleButton>("_btnDefRadarHwaas");
            _btnDefDownSamplingFactor = create<LittleButton>("_btnDefDownSamplingFactor");
            _chkRadarMaxSignalAtt = create<CheckBox>("_chkRadarMaxSignalAtt");
            _chkRadarNoiseLevelNorm = create<CheckBox>("_chkRadarNoiseLevelNorm");
            _btnDefRadarProfile = create<LittleButton>("_btnDefRadarProfile");
            label2 = create<Label>("label2");
            _chkDoCalibration = create<CheckBox>("_chkDoCalibration");
            _lblScaleRatio = create<Label>("_lblScaleRatio");
            _txtScaleRatio = create<SelectAllUpDown>("_txtScaleRatio");
            _btnDefScaleRatio = create<LittleButton>("_btnDefScaleRatio");
            _btnDefRadarOffset = create<LittleButton>("_btnDefRadarOffset");
            _txtRadarOffset = create<SelectAllUpDown>("_txtRadarOffset");
            _lblRadarOffset = create<Label>("_lblRadarOffset");
            _chkScaleAuto = create<CheckBox>("_chkScaleAuto");
            _lblAutoScale = create<Label>("_lblAutoScale");
            _lblImmersionDetection = create<Label>("_lblImmersionDetection");
            _chkImmersionDetection = create<CheckBox>("_chkImmersionDetection");

            SuspendLayout();

            // Parameter keys; the exclusion zone has none, setParams and getParams convert it
            // between steps and millimetres themselves.
            _cbResolution.Tag = "Resolution";
            _txtNombrePoints.Tag = "NombrePoints";
            _cbNombreIntegrations.Tag = "NombreIntegrations";
            _cbTypeIntegrations.Tag = "TypeIntegrations";
            _txtSeuilBruit.Tag = "SeuilBruit";
            _txtOrdonneeFiltre.Tag = "OrdonneeFiltre";
            _txtCoefFiltre.Tag = "CoefFiltre";
            _txtZoneMorteMaxi.Tag = "ZoneMorteMaxi";
            _txtSeuilDetection.Tag = "SeuilDetection";
            _txtRemonteeZoneMorte.Tag = "RemonteeZoneMorte";
            _cbEchoFilterType.Tag = "EchoFilterType";
            _txtH2.Tag = "HauteurCapteur";
            _txtRadarStart.Tag = "Start";
            _txtRadarAvgFact.Tag = "avgFact";
            _txtRadarDownSamplingFactor.Tag = "downSampling";
            _txtRadarHwaas.Tag = "hwaas";
            _chkRadarMaxSignalAtt.Tag = "maxSignalAtt";
            _chkRadarNoiseLevelNorm.Tag = "noiseLevelNorm";
            _txtRadarProfile.Tag = "profile";
            _txtRadarOffset.Tag = "radarOffset";
            _txtScaleRatio.Tag = "scaleRatio";
            _chkScaleAuto.Tag = "scaleAuto";
            _chkDoCalibration.Tag = "doCalibration";
            _sldRadarGain.Tag = "gain";

            // Value ranges
            foreach (NumericUpDown n in new NumericUpDown[] { _txtH2, _txtH, _txtHZ, _txtOffset, _txtNombrePoints, _txtZoneExclusion, _txtSeuilBruit, _txtOrdonneeFiltre, _txtCoefFiltre, _txtZoneMorteMaxi, _txtSeuilDetection, _txtRemonteeZoneMorte, _txtRadarStart, _txtRadarAvgFact, _txtRadarDownSamplingFactor, _txtRadarHwaas, _txtRadarOffset, _txtScaleRatio })
            {
                n.Maximum = 99999;
                n.Width = 70;
            }
            _txtOffset.Minimum = -99999;
            _txtCoefFiltre.Minimum = -99999;
            _txtRadarOffset.Minimum = -99999;
            _sldRadarGain.Maximum = 100;
            foreach (TrackBar t in new TrackBar[] { _sldPower, _sldRealPower, _sldRealPulseNumber, _sldRadarGain })
                t.Width = 150;
            foreach (CheckBox c in new CheckBox[] { _chkZoneExclusion, _chkFiltre, _chkZoneMorte, _chkSeuilBruit })
            {
                c.Appearance = Appearance.Button;
                c.AutoSize = true;
            }

            // Heights
            _flpHauteurCollecteur.Controls.AddRange(new Control[] { _txtH2, label15 });
            _flpZ.Controls.AddRange(new Control[] { _txtHZ, label4 });
            _flpH.Controls.AddRange(new Control[] { _txtH, _lblH_unit });
            _pnlOffset.Controls.AddRange(new Control[] { _lblPlus, _txtOffset, label6, _lblEqual });
            flowLayoutPanel2.Controls.AddRange(new Control[] { _lblHValue, _lblZ2 });
            flowLayoutPanel4.Controls.AddRange(new Control[] { _ckbAdvancedMode, _btnExpert, _lblExpertParamsForSimpleMode, _btnDefault });
            _pnlButtons.Controls.AddRange(new Control[] { _btnMeasure, _btnStopMeasures, _btnImportEchoes, _btnEchoFilter, _btnEchoFilterExpert, _lblLoadedSensor, _lblCantModify });

            // Measure parameters
            flowLayoutPanel1.Controls.AddRange(new Control[] { _chkAdvancedPower, _btnMesureDefaut });
            panel2.Controls.AddRange(new Control[] { _lblAutoPower, _chkAutoPower, _btnAutoPower_Apply, _lblPowerAutoValues });
            addRow(tableLayoutPanel2, _lblResolution, _cbResolution);
            addRow(tableLayoutPanel2, _lblNombrePoints, _txtNombrePoints);
            addRow(tableLayoutPanel2, _lblNombrePulses, _cbNombreImpulsions, _cbPuissance);
            addRow(tableLayoutPanel2, _lblNombreIntegrations, _cbNombreIntegrations, null, _btnDefNombreIntegrations);
            addRow(tableLayoutPanel2, _lblTypeIntegrations, _cbTypeIntegrations, null, _btnDefTypeIntegrations);
            addRow(tableLayoutPanel2, _lblPower, _sldPower, _lblPowerPulses, _btnDefPower);
            addRow(tableLayoutPanel2, flowLayoutPanel1);
            addRow(tableLayoutPanel2, _lblRealPower, _sldRealPower, _lblRealPowerValue);
            addRow(tableLayoutPanel2, _lblRealPulseNumber, _sldRealPulseNumber, _lblPulsesNumberValue);
            addRow(tableLayoutPanel2, panel2);
            _gbParametresMesure.Controls.Add(tableLayoutPanel2);

            // Treatment parameters; row 5, columns 1 and 2, is where placeImmersionControls puts
            // the immersion check.
            addRow(tableLayoutPanel3, _chkZoneExclusion, _lblZoneExclusion, _txtZoneExclusion, _btnDefZoneExclusion);
            addRow(tableLayoutPanel3, _chkSeuilBruit, _lblSeuilBruit, _txtSeuilBruit, _btnDefSeuilBruit);
            addRow(tableLayoutPanel3, _chkFiltre, _lblOrdonneeFiltre, _txtOrdonneeFiltre, _btnDefOrdonneeFiltre);
            addRow(tableLayoutPanel3, null, _lblCoefFiltre, _txtCoefFiltre, _btnDefCoefFiltre);
            addRow(tableLayoutPanel3, _chkZoneMorte, _lblZoneMorteMaxi, _txtZoneMorteMaxi, _btnDefZoneMorteMaxi);
            addRow(tableLayoutPanel3);
            addRow(tableLayoutPanel3, null, _lblSeuilDetection, _txtSeuilDetection, _btnDefSeuilDetection);
            addRow(tableLayoutPanel3, null, _lblRemonteeZoneMorte, _txtRemonteeZoneMorte, _btnDefRemonteeZoneMorte);
            addRow(tableLayoutPanel3, null, _lblEchoFilterType, _cbEchoFilterType, _btnDefEchoFilterType);
            addRow(tableLayoutPanel3, null, _lblTypeTreatment, _cbTreatmentType);
            addRow(tableLayoutPanel3, _btnAutoFilter, _btnAutoFilterReset, _btnAutoFilter2, _btnAutoFilterReset2, _btnParametresDefaut);
            _gbParametresTraitement.Controls.Add(tableLayoutPanel3);

            // Radar parameters; row 4, columns 1 and 2, is the other place of the immersion check.
            addRow(_radarTableLayout, null, _lblRadarGain, _sldRadarGain, _btnDefRadarGain, _lblRadarGainValue);
            addRow(_radarTableLayout, null, _lblRadarStart, _txtRadarStart, _btnDefRadarStart);
            addRow(_radarTableLayout, null, _lblRadarAvgFact, _txtRadarAvgFact, _btnDefRadarAvgFact);
            addRow(_radarTableLayout, null, _lblDownSamplingFactor, _txtRadarDownSamplingFactor, _btnDefDownSamplingFactor);
            addRow(_radarTableLayout, null, _lblImmersionDetection, _chkImmersionDetection);
            addRow(_radarTableLayout, null, _lblRadarHwaas, _txtRadarHwaas, _btnDefRadarHwaas);
            addRow(_radarTableLayout, null, _lblRadarMaxSignalAtt, _chkRadarMaxSignalAtt);
            addRow(_radarTableLayout, null, _lblRadarNoiseLevelNorm, _chkRadarNoiseLevelNorm);
            addRow(_radarTableLayout, null, _lblRadarProfile, _txtRadarProfile, _btnDefRadarProfile);
            addRow(_radarTableLayout, null, _lblRadarOffset, _txtRadarOffset, _btnDefRadarOffset);
            addRow(_radarTableLayout, null, _lblScaleRatio, _txtScaleRatio, _btnDefScaleRatio);
            addRow(_radarTableLayout, null, _lblAutoScale, _chkScaleAuto);
            addRow(_radarTableLayout, null, label2, _chkDoCalibration);
            addRow(_radarTableLayout, null, _btnRadarDefault);
            _grpRadar.Controls.Add(_radarTableLayout);

            // Echo filter: two heading rows, the edge rows are added below them at run time.
            addRow(_tlpEchoFilter, label22, label23, label24, label25);
            addRow(_tlpEchoFilter, label27);
            _tlpEchoFilter.SetColumnSpan(label27, 4);
            flowLayoutPanel3.Controls.AddRange(new Control[] { _btnEchoFilterCreate, _btnEchoFilterAdd, _btnEchoFilterDelete, _btnEchoFilterCancel });
            flowLayoutPanel3.Dock = DockStyle.Bottom;
            _gbEchoFilter.Controls.Add(_tlpEchoFilter);
            _gbEchoFilter.Controls.Add(flowLayoutPanel3);
            _gbEchoFilter.Visible = false;

            // Main table: picture on the left, everything else in the second column.
            tableLayoutPanel1.ColumnCount = 2;
            addRow(tableLayoutPanel1, _pctBig, _lblH2Desc);
            addRow(tableLayoutPanel1, null, _lblH2);
            addRow(tableLayoutPanel1, null, _flpHauteurCollecteur);
            addRow(tableLayoutPanel1, null, _chkSelectZero);
            addRow(tableLayoutPanel1, null, _lblZ);
            addRow(tableLayoutPanel1, null, _flpZ);
            addRow(tableLayoutPanel1, null, _lblZDesc);
            addRow(tableLayoutPanel1, null, label1);
            addRow(tableLayoutPanel1, null, _lblH);
            addRow(tableLayoutPanel1, null, _flpH);
            addRow(tableLayoutPanel1, null, flowLayoutPanel2);
            addRow(tableLayoutPanel1, null, _lblHDesc);
            addRow(tableLayoutPanel1, null, _pnlOffset);
            addRow(tableLayoutPanel1, null, _lblH1Desc);
            addRow(tableLayoutPanel1, null, _lblMeasured);
            addRow(tableLayoutPanel1, null, _lblMeasuredOffset);
            addRow(tableLayoutPanel1, null, panelHLine);
            addRow(tableLayoutPanel1, null, flowLayoutPanel4);
            addRow(tableLayoutPanel1, null, _lblNEAttention);
            addRow(tableLayoutPanel1, null, _lblNEEdges);
            addRow(tableLayoutPanel1, null, _pnlButtons);
            addRow(tableLayoutPanel1, null, _gbParametresMesure);
            addRow(tableLayoutPanel1, null, _gbParametresTraitement);
            addRow(tableLayoutPanel1, null, _grpRadar);
            addRow(tableLayoutPanel1, null, _gbEchoFilter);
            addRow(tableLayoutPanel1, null, label3);
            addRow(tableLayoutPanel1, null, _lblEchoInfo);
            tableLayoutPanel1.SetRowSpan(_pctBig, 10);
            panelHLine.Height = 1;
            panelHLine.BorderStyle = BorderStyle.FixedSingle;
            panelHLine.Dock = DockStyle.Fill;

            // Every table, group and flow panel sizes itself to its content.
            foreach (Control c in new Control[] { tableLayoutPanel1, tableLayoutPanel2, tableLayoutPanel3, _radarTableLayout, _tlpEchoFilter, _gbParametresMesure, _gbParametresTraitement, _grpRadar, _gbEchoFilter, _flpHauteurCollecteur, _flpZ, _flpH, _pnlOffset, flowLayoutPanel1, flowLayoutPanel2, flowLayoutPanel3, flowLayoutPanel4, _pnlButtons, panel2 })
                c.AutoSize = true;
            // Top, not Fill: a filling table in a group that sizes itself to it grows at each layout (Mono).
            foreach (Control c in new Control[] { tableLayoutPanel2, tableLayoutPanel3, _radarTableLayout, _tlpEchoFilter })
                c.Dock = DockStyle.Top;
            foreach (Control c in new Control[] { _gbParametresMesure, _gbParametresTraitement, _grpRadar, _gbEchoFilter })
                c.Dock = DockStyle.Fill;

            // Left part scrolls; the echo graph sits below it behind a splitter.
            tableLayoutPanel1.Dock = DockStyle.Top;
            _pnlLeft.AutoScroll = true;
            _pnlLeft.Dock = DockStyle.Fill;
            _pnlLeft.Controls.Add(tableLayoutPanel1);
            _sensorEcho.Dock = DockStyle.Fill;
            _pnlGraph.Controls.Add(_sensorEcho);
            _pnlGraph.Dock = DockStyle.Bottom;
            _pnlGraph.Height = 200;
            _echoSplitter.Dock = DockStyle.Bottom;
            panel1.Controls.Add(_pnlLeft);
            panel1.Dock = DockStyle.Fill;
            Controls.Add(panel1);
            Controls.Add(_echoSplitter);
            Controls.Add(_pnlGraph);
            // The dialog that hosts the window takes this size (until the user's own is kept).
            Size = new Size(1000, 720);

            // Handlers
            _txtH2.ValueChanged += _txtH2_ValueChanged;
            _txtH2.Validated += _txtH2_Validated;
            _txtH.ValueChanged += _txtH_ValueChanged;
            _txtOffset.ValueChanged += _txtH1_ValueChanged;
            _txtOffset.Validated += _txtH1_Validated;
            _txtHZ.Validated += _txtHZ_Validated;
            _txtZoneExclusion.ValueChanged += _txtZoneExclusion_ValueChanged;
            _txtZoneExclusion.Leave += _txtZoneExclusion_Leave;
            _txtSeuilDetection.ValueChanged += _txtSeuilDetection_ValueChanged;
            _txtOrdonneeFiltre.ValueChanged += _txtOrdonneeFiltre_ValueChanged;
            _txtCoefFiltre.ValueChanged += _txtOrdonneeFiltre_ValueChanged;
            _txtSeuilBruit.ValueChanged += _txtSeuilBruit_ValueChanged;
            _chkZoneExclusion.Click += _chkZoneExclusion_Click;
            _chkSeuilBruit.Click += _chkSeuilBruit_Click;
            _chkFiltre.Click += _chkFiltre_Click;
            _chkZoneMorte.Click += _chkZoneMorte_Click;
            _cbResolution.SelectedIndexChanged += _cbResolution_SelectedIndexChanged;
            _txtNombrePoints.Leave += _txtNombrePoints_Leave;
            _cbEchoFilterType.SelectedIndexChanged += _cbEchoFilterType_SelectedIndexChanged;
            _cbEchoFilterType.Validated += _cbEchoFilterType_Validated;
            _cbTreatmentType.SelectedIndexChanged += _cbTreatmentType_SelectedIndexChanged;
            _cbTreatmentType.SelectedValueChanged += _cbTreatmentType_SelectedValueChanged;
            _ckbAdvancedMode.CheckedChanged += _ckbAdvancedMode_CheckedChanged;
            _ckbAdvancedMode.Click += _ckbAdvancedMode_Click;
            _chkAdvancedPower.CheckedChanged += _chkRealPower_CheckedChanged;
            _sldPower.ValueChanged += trackBarPower_ValueChanged;
            _sldRealPower.ValueChanged += _sldRealPower_ValueChanged;
            _sldRealPulseNumber.ValueChanged += _sldRealPulseNumber_ValueChanged;
            _sldRadarGain.ValueChanged += _sldRadarGain_ValueChanged;
            _chkScaleAuto.CheckedChanged += _chkScaleAuto_CheckedChanged;
            _chkImmersionDetection.CheckedChanged += _chkImmersionDetection_CheckedChanged;
            _btnEchoFilter.Click += _btnEchoFilter_Click;
            _btnEchoFilterExpert.Click += _btnEchoFilter_Click;
            _btnEchoFilterCancel.Click += _btnEchoFilterCancel_Click;
            _btnEchoFilterAdd.Click += _btnEchoFilterAdd_Click;
            _btnEchoFilterDelete.Click += _btnEchoFilterDelete_Click;
            _btnEchoFilterCreate.Click += _btnEchoFilterDefault_Click;
            _btnAutoFilter.Click += _btnAutoFilter_Click;
            _btnAutoFilter2.Click += _btnAutoFilter_Click;
            _btnAutoFilterReset.Click += _btnAutoFilterReset_Click;
            _btnAutoFilterReset2.Click += _btnAutoFilterReset_Click;
            _btnDefault.Click += buttonDefaultOnStorage_Click;
            _btnMesureDefaut.Click += _btnResetParamsPower_Click;
            _btnParametresDefaut.Click += _btnResetResample_Click;
            _btnRadarDefault.Click += _btnRadarDefaults_Click;
            _btnImportEchoes.Click += loadSavedEchoFiles;
            _sensorEcho.EchoChanged += _sensorEcho_EchoChanged;
            _btnStopMeasures.Click += NeedToRecOff;
            // A new echo, read on its own thread as when the window is shown (OnVisibleChanged).
            _btnMeasure.Click += (s, e) => new System.Threading.Thread(_controller.getEcho) { Name = "VCalibrate GetEcho", IsBackground = true }.Start();

            // Texts
            foreach (Control c in new Control[] { _lblH2, label15, label1, _lblH, label6, _lblH_unit, _lblPlus, _lblEqual, _lblMeasured, _gbParametresMesure, _gbParametresTraitement, _lblResolution, _lblNombrePulses, _lblNombrePoints, _lblNombreIntegrations, _lblZoneExclusion, _lblSeuilBruit, _lblOrdonneeFiltre, _lblCoefFiltre, _lblZoneMorteMaxi, _lblSeuilDetection, _btnMeasure, _lblRemonteeZoneMorte, _lblEchoInfo, _lblNEAttention, _lblNEEdges, _lblMeasuredOffset, _lblExpertParamsForSimpleMode, _gbEchoFilter, label22, label23, label24, label25, _btnEchoFilter, _lblEchoFilterType, label27, _lblHDesc, _lblH1Desc, _lblH2Desc, _ckbAdvancedMode, _btnEchoFilterExpert, label3, _lblLoadedSensor, _lblTypeIntegrations, _lblCantModify, _btnStopMeasures, _btnExpert, _lblZ, label4, _lblZDesc, _chkSelectZero, _lblZ2, _lblTypeTreatment, _lblPower, _lblRealPower, _lblRealPulseNumber, _chkAdvancedPower, _btnImportEchoes, _lblAutoPower, _lblRadarGain, _grpRadar, _lblRadarStart, _lblRadarAvgFact, _lblDownSamplingFactor, _lblRadarHwaas, _lblRadarMaxSignalAtt, _lblRadarNoiseLevelNorm, _lblRadarProfile, label2, _lblScaleRatio, _lblRadarOffset, _lblAutoScale, _lblImmersionDetection })
            {
                c.AutoSize = true;
                localizer1.SetResourceID(c, "VCalibrate_" + c.Name.TrimStart('_'));
            }
            localizer1.SetResourceID(_lblResolution, "VCalibrate_Label_Resolution");
            localizer1.SetResourceID(_lblTypeTreatment, "VCalibrate_Label_TreatmentType");
            localizer1.SetResourceID(_lblZ, "VCalibrate_Label_Z");
            localizer1.SetResourceID(_lblZDesc, "VCalibrate_Label_Z_Desc");
            localizer1.SetResourceID(_btnMeasure, "VCalibrate_LaunchMeasure");
            localizer1.SetResourceID(_btnStopMeasures, "VCalibrate_StopRecording");

            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// A new control named as its field, which is how the default buttons find their input.
        /// </summary>
        private static T create<T>(string name) where T : Control, new()
        {
            T control = new T();
            control.Name = name;
            return control;
        }

        /// <summary>
        /// Fills the next row of a table, one control per column; null leaves a cell empty.
        /// </summary>
        private static void addRow(TableLayoutPanel table, params Control[] cells)
        {
            int row = table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            if (table.ColumnCount < cells.Length)
                table.ColumnCount = cells.Length;
            for (int column = 0; column < cells.Length; column++)
                if (cells[column] != null)
                    table.Controls.Add(cells[column], column, row);
        }
    }
}
