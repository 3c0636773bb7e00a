namespace com.zalrenex.welrilio.view
{
    public partial class AvelourMain
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvelourMain));
            WeifenLuo.WinFormsUI.Docking.DockPanelSkin dockPanelSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPanelSkin();
            WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin autoHideStripSkin1 = new WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient1 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin dockPaneStripSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient dockPaneStripGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient2 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient2 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient3 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient dockPaneStripToolWindowGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient4 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient5 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient3 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient6 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient7 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fichierToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rechercherLesCapteursToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.toutExporterEnZipToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToPdfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nouvelleConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.quitterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gabaritsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exporterLaConfigurationEnZipToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripSeparator();
            this.miApplyConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.miViewConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.miSepEdit = new System.Windows.Forms.ToolStripSeparator();
            this.editerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rechargerLétatDuCapteurToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.récupérerLesParamètresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lireUnFichierDeLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.récupérerLesmesuresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.récupérerLestramesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.auxiliaryFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.remiseÀZéroDuCacheToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supprimerLesMesuresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supprimerLesTramesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.supprimerLesSMSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reinitialiserLesTramesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viderLaCorbeilleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.configurerUnEquipementADistanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.arrêterLesMesuresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.notifierLeChangementDePileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeToBlockModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.downgradeToTemplateModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activate4DIMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modeExpertToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.diagnosticEtErreursToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fermerLePortComToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.afficherLécranDaccueilToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mesuresAsynchronesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showDataWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewDeviceListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sensorPropertiesToolStrip = new System.Windows.Forms.ToolStripMenuItem();
            this._miWindowsSeparate = new System.Windows.Forms.ToolStripSeparator();
            this.aideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showProgressWindowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aProposToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.afterSalesRemoteControlToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.aideToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vwebMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vwebMemoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vwebConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vwebCacheMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.vwebDebugMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewJsonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.saveIniFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveJsonConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveChanges12vToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.updateTemplatesTranslationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testAllConfigsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.changeDeviceIdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.webViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.blocsV7ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iJM0113ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iJA0101ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.localizer1 = new Localizer.Localizer(this.components);
            this._dockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fichierToolStripMenuItem,
            this.gabaritsToolStripMenuItem,
            this.actionsToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.windowsToolStripMenuItem,
            this.aideToolStripMenuItem,
            this.debugToolStripMenuItem,
            this.blocsV7ToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.localizer1.SetProperty(this.menuStrip1, "Text");
            this.localizer1.SetResourceID(this.menuStrip1, null);
            this.menuStrip1.Size = new System.Drawing.Size(792, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fichierToolStripMenuItem
            // 
            this.fichierToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rechercherLesCapteursToolStripMenuItem,
            this.toolStripMenuItem1,
            this.toolStripSeparator4,
            this.toolStripMenuItem9,
            this.toutExporterEnZipToolStripMenuItem,
            this.importerToolStripMenuItem,
            this.toolStripMenuItem3,
            this.exportToPdfToolStripMenuItem,
            this.nouvelleConfigurationToolStripMenuItem,
            this.toolStripMenuItem2,
            this.quitterToolStripMenuItem});
            this.fichierToolStripMenuItem.Name = "fichierToolStripMenuItem";
            this.localizer1.SetProperty(this.fichierToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.fichierToolStripMenuItem, "AvelourMain_Menu_File");
            this.fichierToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            this.fichierToolStripMenuItem.Text = "&Fichier";
            this.fichierToolStripMenuItem.DropDownOpening += new System.EventHandler(this.fichierToolStripMenuItem_DropDownOpening);
            // 
            // rechercherLesCapteursToolStripMenuItem
            // 
            this.rechercherLesCapteursToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.enc;
            this.rechercherLesCapteursToolStripMenuItem.Name = "rechercherLesCapteursToolStripMenuItem";
            this.localizer1.SetProperty(this.rechercherLesCapteursToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.rechercherLesCapteursToolStripMenuItem, "AvelourMain_Menu_File_Connect");
            this.rechercherLesCapteursToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
            this.rechercherLesCapteursToolStripMenuItem.Text = "Se connecter à un capteur";
            this.rechercherLesCapteursToolStripMenuItem.Click += new System.EventHandler(this.deviceSearchToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.localizer1.SetProperty(this.toolStripMenuItem1, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem1, null);
            this.toolStripMenuItem1.Size = new System.Drawing.Size(234, 6);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.localizer1.SetProperty(this.toolStripSeparator4, null);
            this.localizer1.SetResourceID(this.toolStripSeparator4, null);
            this.toolStripSeparator4.Size = new System.Drawing.Size(234, 6);
            this.toolStripSeparator4.Visible = false;
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem9.Image")));
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.localizer1.SetProperty(this.toolStripMenuItem9, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem9, "AvelourMain_Menu_File_GoToDataDir");
            this.toolStripMenuItem9.Size = new System.Drawing.Size(237, 22);
            this.toolStripMenuItem9.Text = "Aller au répertoire des données";
            this.toolStripMenuItem9.Click += new System.EventHandler(this.OpenConfigFolder);
            // 
            // toutExporterEnZipToolStripMenuItem
            // 
            this.toutExporterEnZipToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("toutExporterEnZipToolStripMenuItem.Image")));
            this.toutExporterEnZipToolStripMenuItem.Name = "toutExporterEnZipToolStripMenuItem";
            this.localizer1.SetProperty(this.toutExporterEnZipToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.toutExporterEnZipToolStripMenuItem, "AvelourMain_Menu_ExportAllTozip");
            this.toutExporterEnZipToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
            this.toutExporterEnZipToolStripMenuItem.Text = "Tout exporter en zip";
            this.toutExporterEnZipToolStripMenuItem.Click += new System.EventHandler(this.ExportAllMenu_Click);
            // 
            // importerToolStripMenuItem
            // 
            this.importerToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eut;
            this.importerToolStripMenuItem.Name = "importerToolStripMenuItem";
            this.localizer1.SetProperty(this.importerToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.importerToolStripMenuItem, "AvelourMain_Menu_File_Import");
            this.importerToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
            this.importerToolStripMenuItem.Text = "Importer une sauvegarde...";
            this.importerToolStripMenuItem.Click += new System.EventHandler(this.importAMeasureFileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.localizer1.SetProperty(this.toolStripMenuItem3, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem3, null);
            this.toolStripMenuItem3.Size = new System.Drawing.Size(234, 6);
            this.toolStripMenuItem3.Visible = false;
            // 
            // exportToPdfToolStripMenuItem
            // 
            this.exportToPdfToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eva;
            this.exportToPdfToolStripMenuItem.Name = "exportToPdfToolStripMenuItem";
            this.localizer1.SetProperty(this.exportToPdfToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.exportToPdfToolStripMenuItem, "AvelourMain_Menu_ExportPdf");
            this.exportToPdfToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
            this.exportToPdfToolStripMenuItem.Text = "Exporter en pdf";
            this.exportToPdfToolStripMenuItem.Click += new System.EventHandler(this.OnPrintToPdfClick);
            // 
            // nouvelleConfigurationToolStripMenuItem
            // 
            this.nouvelleConfigurationToolStripMenuItem.Name = "nouvelleConfigurationToolStripMenuItem";
            this.localizer1.SetProperty(this.nouvelleConfigurationToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.nouvelleConfigurationToolStripMenuItem, "AvelourMain_Menu_NewConfiguration");
            this.nouvelleConfigurationToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
            this.nouvelleConfigurationToolStripMenuItem.Text = "Nouvelle configuration";
            this.nouvelleConfigurationToolStripMenuItem.Visible = false;
            this.nouvelleConfigurationToolStripMenuItem.Click += new System.EventHandler(this.nouvelleConfiguration_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.localizer1.SetProperty(this.toolStripMenuItem2, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem2, null);
            this.toolStripMenuItem2.Size = new System.Drawing.Size(234, 6);
            // 
            // quitterToolStripMenuItem
            // 
            this.quitterToolStripMenuItem.Name = "quitterToolStripMenuItem";
            this.localizer1.SetProperty(this.quitterToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.quitterToolStripMenuItem, "AvelourMain_Menu_File_Exit");
            this.quitterToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
            this.quitterToolStripMenuItem.Text = "&Quitter";
            this.quitterToolStripMenuItem.Click += new System.EventHandler(this.quitterToolStripMenuItem_Click);
            // 
            // gabaritsToolStripMenuItem
            // 
            this.gabaritsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exporterLaConfigurationEnZipToolStripMenuItem,
            this.toolStripMenuItem15,
            this.miApplyConfiguration,
            this.miSaveConfiguration,
            this.miCopyConfiguration,
            this.toolStripMenuItem11,
            this.miViewConfiguration,
            this.miSepEdit,
            this.editerToolStripMenuItem});
            this.gabaritsToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euz;
            this.gabaritsToolStripMenuItem.Name = "gabaritsToolStripMenuItem";
            this.localizer1.SetProperty(this.gabaritsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.gabaritsToolStripMenuItem, "AvelourMain_Menu_Edit");
            this.gabaritsToolStripMenuItem.Size = new System.Drawing.Size(72, 20);
            this.gabaritsToolStripMenuItem.Text = "&Edition";
            this.gabaritsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.miEdit_DropDownOpening);
            // 
            // exporterLaConfigurationEnZipToolStripMenuItem
            // 
            this.exporterLaConfigurationEnZipToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eut;
            this.exporterLaConfigurationEnZipToolStripMenuItem.Name = "exporterLaConfigurationEnZipToolStripMenuItem";
            this.localizer1.SetProperty(this.exporterLaConfigurationEnZipToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.exporterLaConfigurationEnZipToolStripMenuItem, "AvelourMain_Menu_Actions_ExportAsZip");
            this.exporterLaConfigurationEnZipToolStripMenuItem.Size = new System.Drawing.Size(276, 22);
            this.exporterLaConfigurationEnZipToolStripMenuItem.Text = "Exporter la configuration en zip";
            this.exporterLaConfigurationEnZipToolStripMenuItem.Click += new System.EventHandler(this.OnSaveFileClick);
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.localizer1.SetProperty(this.toolStripMenuItem15, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem15, null);
            this.toolStripMenuItem15.Size = new System.Drawing.Size(273, 6);
            // 
            // miApplyConfiguration
            // 
            this.miApplyConfiguration.Name = "miApplyConfiguration";
            this.localizer1.SetProperty(this.miApplyConfiguration, null);
            this.localizer1.SetResourceID(this.miApplyConfiguration, "AvelourMain_Menu_Actions_ApplySavedConfiguration");
            this.miApplyConfiguration.Size = new System.Drawing.Size(276, 22);
            this.miApplyConfiguration.Text = "Appliquer une configuration";
            // 
            // miSaveConfiguration
            // 
            this.miSaveConfiguration.Name = "miSaveConfiguration";
            this.localizer1.SetProperty(this.miSaveConfiguration, null);
            this.localizer1.SetResourceID(this.miSaveConfiguration, "AvelourMain_Menu_Actions_SaveConfiguration");
            this.miSaveConfiguration.Size = new System.Drawing.Size(276, 22);
            this.miSaveConfiguration.Text = "Sauvegarder la configuration courante";
            this.miSaveConfiguration.Click += new System.EventHandler(this.makeTemplateButton_Click);
            // 
            // miCopyConfiguration
            // 
            this.miCopyConfiguration.Name = "miCopyConfiguration";
            this.localizer1.SetProperty(this.miCopyConfiguration, null);
            this.localizer1.SetResourceID(this.miCopyConfiguration, "AvelourMain_Menu_Actions_SendTo");
            this.miCopyConfiguration.Size = new System.Drawing.Size(276, 22);
            this.miCopyConfiguration.Text = "Envoyer cette configuration vers...";
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.localizer1.SetProperty(this.toolStripMenuItem11, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem11, null);
            this.toolStripMenuItem11.Size = new System.Drawing.Size(273, 6);
            this.toolStripMenuItem11.Visible = false;
            // 
            // miViewConfiguration
            // 
            this.miViewConfiguration.Name = "miViewConfiguration";
            this.localizer1.SetProperty(this.miViewConfiguration, null);
            this.localizer1.SetResourceID(this.miViewConfiguration, "AvelourMain_Menu_Edit_ViewConfigurations");
            this.miViewConfiguration.Size = new System.Drawing.Size(276, 22);
            this.miViewConfiguration.Text = "Configurations sauvegardées...";
            this.miViewConfiguration.Visible = false;
            this.miViewConfiguration.Click += new System.EventHandler(this.viewConfigurations_Click);
            // 
            // miSepEdit
            // 
            this.miSepEdit.Name = "miSepEdit";
            this.localizer1.SetProperty(this.miSepEdit, null);
            this.localizer1.SetResourceID(this.miSepEdit, null);
            this.miSepEdit.Size = new System.Drawing.Size(273, 6);
            // 
            // editerToolStripMenuItem
            // 
            this.editerToolStripMenuItem.Name = "editerToolStripMenuItem";
            this.localizer1.SetProperty(this.editerToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.editerToolStripMenuItem, "AvelourMain_Menu_Edit_Edit");
            this.editerToolStripMenuItem.Size = new System.Drawing.Size(276, 22);
            this.editerToolStripMenuItem.Text = "Editer";
            this.editerToolStripMenuItem.Click += new System.EventHandler(this.editToggleMenuItem_Click);
            // 
            // actionsToolStripMenuItem
            // 
            this.actionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rechargerLétatDuCapteurToolStripMenuItem,
            this.récupérerLesParamètresToolStripMenuItem,
            this.lireUnFichierDeLogToolStripMenuItem,
            this.toolStripMenuItem4,
            this.récupérerLesmesuresToolStripMenuItem,
            this.récupérerLestramesToolStripMenuItem,
            this.auxiliaryFilesToolStripMenuItem,
            this.toolStripMenuItem5,
            this.remiseÀZéroDuCacheToolStripMenuItem,
            this.supprimerLesMesuresToolStripMenuItem,
            this.supprimerLesTramesToolStripMenuItem,
            this.supprimerLesSMSToolStripMenuItem,
            this.reinitialiserLesTramesMenuItem,
            this.viderLaCorbeilleToolStripMenuItem,
            this.toolStripSeparator2,
            this.configurerUnEquipementADistanceToolStripMenuItem,
            this.arrêterLesMesuresToolStripMenuItem,
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem,
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem,
            this.toolStripMenuItem10,
            this.notifierLeChangementDePileToolStripMenuItem,
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem,
            this.upgradeToBlockModeToolStripMenuItem,
            this.downgradeToTemplateModeToolStripMenuItem,
            this.activate4DIMenuItem});
            this.actionsToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ets;
            this.actionsToolStripMenuItem.Name = "actionsToolStripMenuItem";
            this.localizer1.SetProperty(this.actionsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.actionsToolStripMenuItem, "AvelourMain_Menu_Options_Actions");
            this.actionsToolStripMenuItem.Size = new System.Drawing.Size(75, 20);
            this.actionsToolStripMenuItem.Text = "&Actions";
            this.actionsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.menuStripActions_DropDownOpening);
            // 
            // rechargerLétatDuCapteurToolStripMenuItem
            // 
            this.rechargerLétatDuCapteurToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this.rechargerLétatDuCapteurToolStripMenuItem.Name = "rechargerLétatDuCapteurToolStripMenuItem";
            this.localizer1.SetProperty(this.rechargerLétatDuCapteurToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.rechargerLétatDuCapteurToolStripMenuItem, "AvelourMain_Menu_Actions_LoadState");
            this.rechargerLétatDuCapteurToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.rechargerLétatDuCapteurToolStripMenuItem.Text = "Recharger l\'&état du capteur";
            this.rechargerLétatDuCapteurToolStripMenuItem.Click += new System.EventHandler(this.réinitialiserLeCapteurToolStripMenuItem_Click);
            // 
            // récupérerLesParamètresToolStripMenuItem
            // 
            this.récupérerLesParamètresToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyu;
            this.récupérerLesParamètresToolStripMenuItem.Name = "récupérerLesParamètresToolStripMenuItem";
            this.localizer1.SetProperty(this.récupérerLesParamètresToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.récupérerLesParamètresToolStripMenuItem, "AvelourMain_Menu_Actions_LoadParameters");
            this.récupérerLesParamètresToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.récupérerLesParamètresToolStripMenuItem.Text = "Recharger les &paramètres";
            this.récupérerLesParamètresToolStripMenuItem.Click += new System.EventHandler(this.boxParametersToolStripMenuItem_Click);
            // 
            // lireUnFichierDeLogToolStripMenuItem
            // 
            this.lireUnFichierDeLogToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.lireUnFichierDeLogToolStripMenuItem.Name = "lireUnFichierDeLogToolStripMenuItem";
            this.localizer1.SetProperty(this.lireUnFichierDeLogToolStripMenuItem, "Text");
            this.localizer1.SetResourceID(this.lireUnFichierDeLogToolStripMenuItem, "AvelourMain_Menu_Actions_ReadLogFile");
            this.lireUnFichierDeLogToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.lireUnFichierDeLogToolStripMenuItem.Text = "Lire un fichier de log";
            this.lireUnFichierDeLogToolStripMenuItem.Click += new System.EventHandler(this.readLogFileToolStripButtonMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.localizer1.SetProperty(this.toolStripMenuItem4, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem4, null);
            this.toolStripMenuItem4.Size = new System.Drawing.Size(295, 6);
            // 
            // récupérerLesmesuresToolStripMenuItem
            // 
            this.récupérerLesmesuresToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eya;
            this.récupérerLesmesuresToolStripMenuItem.Name = "récupérerLesmesuresToolStripMenuItem";
            this.localizer1.SetProperty(this.récupérerLesmesuresToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.récupérerLesmesuresToolStripMenuItem, "AvelourMain_Menu_Actions_GetMeasures");
            this.récupérerLesmesuresToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.récupérerLesmesuresToolStripMenuItem.Text = "Récupérer les &mesures";
            this.récupérerLesmesuresToolStripMenuItem.Click += new System.EventHandler(this.recoverMeasuresToolStripMenuItem_Click);
            // 
            // récupérerLestramesToolStripMenuItem
            // 
            this.récupérerLestramesToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.récupérerLestramesToolStripMenuItem.Name = "récupérerLestramesToolStripMenuItem";
            this.localizer1.SetProperty(this.récupérerLestramesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.récupérerLestramesToolStripMenuItem, "AvelourMain_Menu_Actions_GetFrames");
            this.récupérerLestramesToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.récupérerLestramesToolStripMenuItem.Text = "Récupérer les trames";
            this.récupérerLestramesToolStripMenuItem.Click += new System.EventHandler(this.recoverFramesToolStripMenuItem_Click);
            // 
            // auxiliaryFilesToolStripMenuItem
            // 
            this.auxiliaryFilesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem,
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem});
            this.auxiliaryFilesToolStripMenuItem.Name = "auxiliaryFilesToolStripMenuItem";
            this.localizer1.SetProperty(this.auxiliaryFilesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.auxiliaryFilesToolStripMenuItem, "AvelourMain_Menu_Actions_AuxMeasures");
            this.auxiliaryFilesToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.auxiliaryFilesToolStripMenuItem.Text = "Auxiliary files";
            // 
            // récupérerLesMesuresAuxiliairesToolStripMenuItem
            // 
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eya;
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem.Name = "récupérerLesMesuresAuxiliairesToolStripMenuItem";
            this.localizer1.SetProperty(this.récupérerLesMesuresAuxiliairesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.récupérerLesMesuresAuxiliairesToolStripMenuItem, "AvelourMain_Menu_Actions_GetMeasures");
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem.Text = "Récupérer les mesures auxiliaires";
            this.récupérerLesMesuresAuxiliairesToolStripMenuItem.Click += new System.EventHandler(this.retrieveMeasuresButton_Click);
            // 
            // supprimerLesMesuresAuxiliairesToolStripMenuItem
            // 
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem.Name = "supprimerLesMesuresAuxiliairesToolStripMenuItem";
            this.localizer1.SetProperty(this.supprimerLesMesuresAuxiliairesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.supprimerLesMesuresAuxiliairesToolStripMenuItem, "AvelourMain_Menu_Actions_DeleteMeasures");
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem.Size = new System.Drawing.Size(247, 22);
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem.Text = "Supprimer les mesures auxiliaires";
            this.supprimerLesMesuresAuxiliairesToolStripMenuItem.Click += new System.EventHandler(this.deleteMeasuresButton_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.localizer1.SetProperty(this.toolStripMenuItem5, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem5, null);
            this.toolStripMenuItem5.Size = new System.Drawing.Size(295, 6);
            // 
            // remiseÀZéroDuCacheToolStripMenuItem
            // 
            this.remiseÀZéroDuCacheToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.remiseÀZéroDuCacheToolStripMenuItem.Name = "remiseÀZéroDuCacheToolStripMenuItem";
            this.localizer1.SetProperty(this.remiseÀZéroDuCacheToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.remiseÀZéroDuCacheToolStripMenuItem, "AvelourMain_Menu_Actions_ClearCache");
            this.remiseÀZéroDuCacheToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.remiseÀZéroDuCacheToolStripMenuItem.Text = "Remise à zéro du cache";
            this.remiseÀZéroDuCacheToolStripMenuItem.Click += new System.EventHandler(this.initAvelourCache);
            // 
            // supprimerLesMesuresToolStripMenuItem
            // 
            this.supprimerLesMesuresToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this.supprimerLesMesuresToolStripMenuItem.Name = "supprimerLesMesuresToolStripMenuItem";
            this.localizer1.SetProperty(this.supprimerLesMesuresToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.supprimerLesMesuresToolStripMenuItem, "AvelourMain_Menu_Actions_DeleteMeasures");
            this.supprimerLesMesuresToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.supprimerLesMesuresToolStripMenuItem.Text = "&Supprimer les mesures";
            this.supprimerLesMesuresToolStripMenuItem.Click += new System.EventHandler(this.supprimerLesMesuresToolStripMenuItem_Click);
            // 
            // supprimerLesTramesToolStripMenuItem
            // 
            this.supprimerLesTramesToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this.supprimerLesTramesToolStripMenuItem.Name = "supprimerLesTramesToolStripMenuItem";
            this.localizer1.SetProperty(this.supprimerLesTramesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.supprimerLesTramesToolStripMenuItem, "AvelourMain_Menu_Actions_DeleteFrames");
            this.supprimerLesTramesToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.supprimerLesTramesToolStripMenuItem.Text = "Supprimer les trames";
            this.supprimerLesTramesToolStripMenuItem.Click += new System.EventHandler(this.deleteFramesToolStripMenuItem_Click);
            // 
            // supprimerLesSMSToolStripMenuItem
            // 
            this.supprimerLesSMSToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this.supprimerLesSMSToolStripMenuItem.Name = "supprimerLesSMSToolStripMenuItem";
            this.localizer1.SetProperty(this.supprimerLesSMSToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.supprimerLesSMSToolStripMenuItem, "AvelourMain_Menu_Actions_DeleteSMS");
            this.supprimerLesSMSToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.supprimerLesSMSToolStripMenuItem.Text = "Supprimer les SMS";
            this.supprimerLesSMSToolStripMenuItem.Visible = false;
            this.supprimerLesSMSToolStripMenuItem.Click += new System.EventHandler(this.OnDeleteSMSMenuClick);
            // 
            // reinitialiserLesTramesMenuItem
            // 
            this.reinitialiserLesTramesMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyu;
            this.reinitialiserLesTramesMenuItem.Name = "reinitialiserLesTramesMenuItem";
            this.localizer1.SetProperty(this.reinitialiserLesTramesMenuItem, "Text");
            this.localizer1.SetResourceID(this.reinitialiserLesTramesMenuItem, "AvelourMain_Menu_Action_InitSoft");
            this.reinitialiserLesTramesMenuItem.Size = new System.Drawing.Size(298, 22);
            this.reinitialiserLesTramesMenuItem.Text = "Réinitialisation rapide";
            this.reinitialiserLesTramesMenuItem.Click += new System.EventHandler(this.OnInitializeClick);
            // 
            // viderLaCorbeilleToolStripMenuItem
            // 
            this.viderLaCorbeilleToolStripMenuItem.Name = "viderLaCorbeilleToolStripMenuItem";
            this.localizer1.SetProperty(this.viderLaCorbeilleToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.viderLaCorbeilleToolStripMenuItem, "AvelourMain_Menu_Actions_EmptyTrash");
            this.viderLaCorbeilleToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.viderLaCorbeilleToolStripMenuItem.Text = "Vider la corbeille";
            this.viderLaCorbeilleToolStripMenuItem.Visible = false;
            this.viderLaCorbeilleToolStripMenuItem.Click += new System.EventHandler(this.OnEmptySMSAndDataMenuClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.localizer1.SetProperty(this.toolStripSeparator2, null);
            this.localizer1.SetResourceID(this.toolStripSeparator2, null);
            this.toolStripSeparator2.Size = new System.Drawing.Size(295, 6);
            this.toolStripSeparator2.Visible = false;
            // 
            // configurerUnEquipementADistanceToolStripMenuItem
            // 
            this.configurerUnEquipementADistanceToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.configurerUnEquipementADistanceToolStripMenuItem.Name = "configurerUnEquipementADistanceToolStripMenuItem";
            this.localizer1.SetProperty(this.configurerUnEquipementADistanceToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.configurerUnEquipementADistanceToolStripMenuItem, "AvelourMain_Menu_Actions_RemoteConfig");
            this.configurerUnEquipementADistanceToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.configurerUnEquipementADistanceToolStripMenuItem.Text = "Configurer un équipement à distance";
            this.configurerUnEquipementADistanceToolStripMenuItem.Click += new System.EventHandler(this.OnLaunchRemoteSensorSelectorClick);
            // 
            // arrêterLesMesuresToolStripMenuItem
            // 
            this.arrêterLesMesuresToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.exx;
            this.arrêterLesMesuresToolStripMenuItem.Name = "arrêterLesMesuresToolStripMenuItem";
            this.localizer1.SetProperty(this.arrêterLesMesuresToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.arrêterLesMesuresToolStripMenuItem, "AvelourMain_Menu_Actions_StopDevice");
            this.arrêterLesMesuresToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.arrêterLesMesuresToolStripMenuItem.Text = "Arrêter les mesures";
            this.arrêterLesMesuresToolStripMenuItem.Click += new System.EventHandler(this.StopRecordingOnDevice);
            // 
            // miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem
            // 
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Name = "miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem";
            this.localizer1.SetProperty(this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem, "AvelourMain_Menu_Actions_UpdateAccessPointFirmware");
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Text = "Mise à jour du firmware du point d\'accès";
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Visible = false;
            this.miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Click += new System.EventHandler(this.miSDCardFirmwareUpdate_Click);
            // 
            // miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem
            // 
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Name = "miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem";
            this.localizer1.SetProperty(this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem, "AvelourMain_Menu_Actions_UpdateBridgeBoxFirmware");
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Text = "Mise à jour du firmware de la centrale gsm";
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Visible = false;
            this.miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Click += new System.EventHandler(this.onAskGlobalFirmwareUpdate);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.localizer1.SetProperty(this.toolStripMenuItem10, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem10, null);
            this.toolStripMenuItem10.Size = new System.Drawing.Size(295, 6);
            // 
            // notifierLeChangementDePileToolStripMenuItem
            // 
            this.notifierLeChangementDePileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("notifierLeChangementDePileToolStripMenuItem.Image")));
            this.notifierLeChangementDePileToolStripMenuItem.Name = "notifierLeChangementDePileToolStripMenuItem";
            this.localizer1.SetProperty(this.notifierLeChangementDePileToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.notifierLeChangementDePileToolStripMenuItem, "AvelourMain_Menu_Actions_ChangeBattery");
            this.notifierLeChangementDePileToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.notifierLeChangementDePileToolStripMenuItem.Tag = "";
            this.notifierLeChangementDePileToolStripMenuItem.Text = "Notifier le changement de pile";
            this.notifierLeChangementDePileToolStripMenuItem.Click += new System.EventHandler(this.ReinitializeCalibration);
            // 
            // remiseÀZéroDuCapteurréinitialisationToolStripMenuItem
            // 
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.equ;
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem.Name = "remiseÀZéroDuCapteurréinitialisationToolStripMenuItem";
            this.localizer1.SetProperty(this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem, "AvelourMain_Menu_Actions_Initialize");
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem.Text = "Remise à zéro du capteur (réinitialisation)";
            this.remiseÀZéroDuCapteurréinitialisationToolStripMenuItem.Click += new System.EventHandler(this.initAvelour);
            // 
            // upgradeToBlockModeToolStripMenuItem
            // 
            this.upgradeToBlockModeToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyv;
            this.upgradeToBlockModeToolStripMenuItem.Name = "upgradeToBlockModeToolStripMenuItem";
            this.localizer1.SetProperty(this.upgradeToBlockModeToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.upgradeToBlockModeToolStripMenuItem, null);
            this.upgradeToBlockModeToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.upgradeToBlockModeToolStripMenuItem.Text = "UpgradeToBlockMode";
            this.upgradeToBlockModeToolStripMenuItem.Click += new System.EventHandler(this.isponible2Btn_Click);
            // 
            // downgradeToTemplateModeToolStripMenuItem
            // 
            this.downgradeToTemplateModeToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyq;
            this.downgradeToTemplateModeToolStripMenuItem.Name = "downgradeToTemplateModeToolStripMenuItem";
            this.localizer1.SetProperty(this.downgradeToTemplateModeToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.downgradeToTemplateModeToolStripMenuItem, null);
            this.downgradeToTemplateModeToolStripMenuItem.Size = new System.Drawing.Size(298, 22);
            this.downgradeToTemplateModeToolStripMenuItem.Text = "DowngradeToTemplateMode";
            this.downgradeToTemplateModeToolStripMenuItem.Click += new System.EventHandler(this.isponible4Btn_Click);
            // 
            // activate4DIMenuItem
            // 
            this.activate4DIMenuItem.Name = "activate4DIMenuItem";
            this.localizer1.SetProperty(this.activate4DIMenuItem, null);
            this.localizer1.SetResourceID(this.activate4DIMenuItem, "AvelourMain_Menu_Action_Activate4DI");
            this.activate4DIMenuItem.Size = new System.Drawing.Size(298, 22);
            this.activate4DIMenuItem.Text = "Activer les 4 entrées digitales";
            this.activate4DIMenuItem.Click += new System.EventHandler(this.on4DIClick);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modeExpertToolStripMenuItem,
            this.configurationToolStripMenuItem,
            this.diagnosticEtErreursToolStripMenuItem,
            this.fermerLePortComToolStripMenuItem,
            this.toolStripMenuItem8});
            this.optionsToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.localizer1.SetProperty(this.optionsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.optionsToolStripMenuItem, "AvelourMain_Menu_Options");
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(77, 20);
            this.optionsToolStripMenuItem.Text = "&Options";
            this.optionsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.modeExpertToolStripMenuItem_DropDownOpening);
            // 
            // modeExpertToolStripMenuItem
            // 
            this.modeExpertToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etr;
            this.modeExpertToolStripMenuItem.Name = "modeExpertToolStripMenuItem";
            this.localizer1.SetProperty(this.modeExpertToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.modeExpertToolStripMenuItem, "AvelourMain_Menu_Options_Expert");
            this.modeExpertToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.modeExpertToolStripMenuItem.Text = "Mode Expert";
            this.modeExpertToolStripMenuItem.Click += new System.EventHandler(this.expertModeToolStripMenuItem_Click);
            // 
            // configurationToolStripMenuItem
            // 
            this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
            this.localizer1.SetProperty(this.configurationToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.configurationToolStripMenuItem, "AvelourMain_Menu_Configure");
            this.configurationToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.configurationToolStripMenuItem.Text = "Configuration";
            this.configurationToolStripMenuItem.Click += new System.EventHandler(this.configurerLesPortsSériesToolStripMenuItem_Click);
            // 
            // diagnosticEtErreursToolStripMenuItem
            // 
            this.diagnosticEtErreursToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.diagnosticEtErreursToolStripMenuItem.Name = "diagnosticEtErreursToolStripMenuItem";
            this.localizer1.SetProperty(this.diagnosticEtErreursToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.diagnosticEtErreursToolStripMenuItem, "AvelourMain_Menu_Troubleshooting");
            this.diagnosticEtErreursToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.diagnosticEtErreursToolStripMenuItem.Text = "Diagnostic et erreurs";
            this.diagnosticEtErreursToolStripMenuItem.Visible = false;
            this.diagnosticEtErreursToolStripMenuItem.Click += new System.EventHandler(this.diagnosticEtErreursToolStripMenuItem_Click);
            // 
            // fermerLePortComToolStripMenuItem
            // 
            this.fermerLePortComToolStripMenuItem.Name = "fermerLePortComToolStripMenuItem";
            this.localizer1.SetProperty(this.fermerLePortComToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.fermerLePortComToolStripMenuItem, "AvelourMain_Menu_CloseComPorts");
            this.fermerLePortComToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.fermerLePortComToolStripMenuItem.Text = "Fermer les ports Com";
            this.fermerLePortComToolStripMenuItem.Click += new System.EventHandler(this.fermerLePortComToolStripMenuItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.localizer1.SetProperty(this.toolStripMenuItem8, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem8, null);
            this.toolStripMenuItem8.Size = new System.Drawing.Size(184, 6);
            // 
            // windowsToolStripMenuItem
            // 
            this.windowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.afficherLécranDaccueilToolStripMenuItem,
            this.mesuresAsynchronesToolStripMenuItem,
            this.showDataWindowToolStripMenuItem,
            this.viewDeviceListToolStripMenuItem,
            this.sensorPropertiesToolStrip,
            this._miWindowsSeparate});
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.localizer1.SetProperty(this.windowsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.windowsToolStripMenuItem, "AvelourMain_Menu_Windows");
            this.windowsToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
            this.windowsToolStripMenuItem.Text = "Windows";
            this.windowsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.OnCheckWindows);
            // 
            // afficherLécranDaccueilToolStripMenuItem
            // 
            this.afficherLécranDaccueilToolStripMenuItem.Name = "afficherLécranDaccueilToolStripMenuItem";
            this.localizer1.SetProperty(this.afficherLécranDaccueilToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.afficherLécranDaccueilToolStripMenuItem, "AvelourMain_Menu_ShowStartScreen");
            this.afficherLécranDaccueilToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.afficherLécranDaccueilToolStripMenuItem.Text = "Afficher l\'écran d\'accueil";
            this.afficherLécranDaccueilToolStripMenuItem.Click += new System.EventHandler(this.OpenHelp);
            // 
            // mesuresAsynchronesToolStripMenuItem
            // 
            this.mesuresAsynchronesToolStripMenuItem.Name = "mesuresAsynchronesToolStripMenuItem";
            this.localizer1.SetProperty(this.mesuresAsynchronesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.mesuresAsynchronesToolStripMenuItem, "AvelourMain_Menu_Options_AsyncMeasures");
            this.mesuresAsynchronesToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.mesuresAsynchronesToolStripMenuItem.Text = "Mesures asynchrones";
            this.mesuresAsynchronesToolStripMenuItem.Click += new System.EventHandler(this.viewMeasuresAsyncMenu_Click);
            // 
            // showDataWindowToolStripMenuItem
            // 
            this.showDataWindowToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.showDataWindowToolStripMenuItem.Name = "showDataWindowToolStripMenuItem";
            this.localizer1.SetProperty(this.showDataWindowToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.showDataWindowToolStripMenuItem, "AvelourMain_Menu_NewDataWindow");
            this.showDataWindowToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.showDataWindowToolStripMenuItem.Text = "Show Data window";
            this.showDataWindowToolStripMenuItem.Click += new System.EventHandler(this.viewDebugValuesToolStripMenuItem_Click);
            // 
            // viewDeviceListToolStripMenuItem
            // 
            this.viewDeviceListToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.erv;
            this.viewDeviceListToolStripMenuItem.Name = "viewDeviceListToolStripMenuItem";
            this.localizer1.SetProperty(this.viewDeviceListToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.viewDeviceListToolStripMenuItem, "SavedList_Title");
            this.viewDeviceListToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.viewDeviceListToolStripMenuItem.Text = "View Device List";
            this.viewDeviceListToolStripMenuItem.Click += new System.EventHandler(this.viewDeviceListToolStripMenuItem_Click);
            // 
            // sensorPropertiesToolStrip
            // 
            this.sensorPropertiesToolStrip.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etl;
            this.sensorPropertiesToolStrip.Name = "sensorPropertiesToolStrip";
            this.localizer1.SetProperty(this.sensorPropertiesToolStrip, null);
            this.localizer1.SetResourceID(this.sensorPropertiesToolStrip, "AvelourMain_Menu_File_Properties");
            this.sensorPropertiesToolStrip.Size = new System.Drawing.Size(204, 22);
            this.sensorPropertiesToolStrip.Text = "Propriétés du capteur";
            this.sensorPropertiesToolStrip.Click += new System.EventHandler(this.sensorPropertiesToolStrip_Click);
            // 
            // _miWindowsSeparate
            // 
            this._miWindowsSeparate.Name = "_miWindowsSeparate";
            this.localizer1.SetProperty(this._miWindowsSeparate, null);
            this.localizer1.SetResourceID(this._miWindowsSeparate, null);
            this._miWindowsSeparate.Size = new System.Drawing.Size(201, 6);
            // 
            // aideToolStripMenuItem
            // 
            this.aideToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showProgressWindowsToolStripMenuItem,
            this.refreshToolStripMenuItem1,
            this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem,
            this.aProposToolStripMenuItem,
            this.afterSalesRemoteControlToolStripMenuItem1,
            this.toolStripMenuItem7,
            this.aideToolStripMenuItem1});
            this.aideToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eti;
            this.aideToolStripMenuItem.Name = "aideToolStripMenuItem";
            this.localizer1.SetProperty(this.aideToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.aideToolStripMenuItem, "AvelourMain_Menu_Help");
            this.aideToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            this.aideToolStripMenuItem.Text = "Aide";
            this.aideToolStripMenuItem.DropDownOpening += new System.EventHandler(this.miEditMenu_DropDownOpening);
            // 
            // showProgressWindowsToolStripMenuItem
            // 
            this.showProgressWindowsToolStripMenuItem.Name = "showProgressWindowsToolStripMenuItem";
            this.localizer1.SetProperty(this.showProgressWindowsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.showProgressWindowsToolStripMenuItem, null);
            this.showProgressWindowsToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.showProgressWindowsToolStripMenuItem.Text = "Show Progress window";
            this.showProgressWindowsToolStripMenuItem.Click += new System.EventHandler(this.simpleWaitingTestToolStripMenuItem_Click);
            // 
            // refreshToolStripMenuItem1
            // 
            this.refreshToolStripMenuItem1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this.refreshToolStripMenuItem1.Name = "refreshToolStripMenuItem1";
            this.localizer1.SetProperty(this.refreshToolStripMenuItem1, null);
            this.localizer1.SetResourceID(this.refreshToolStripMenuItem1, null);
            this.refreshToolStripMenuItem1.Size = new System.Drawing.Size(269, 22);
            this.refreshToolStripMenuItem1.Text = "Refresh window";
            this.refreshToolStripMenuItem1.Click += new System.EventHandler(this.OnReloadWebClick);
            // 
            // nouvellesFonctionnalitésDavelour7ToolStripMenuItem
            // 
            this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem.Name = "nouvellesFonctionnalitésDavelour7ToolStripMenuItem";
            this.localizer1.SetProperty(this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem, "AvelourMain_Menu_Help_New");
            this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem.Text = "Nouvelles fonctionnalités d\'avelour 7";
            this.nouvellesFonctionnalitésDavelour7ToolStripMenuItem.Click += new System.EventHandler(this.OnAddVersionClick);
            // 
            // aProposToolStripMenuItem
            // 
            this.aProposToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etl;
            this.aProposToolStripMenuItem.Name = "aProposToolStripMenuItem";
            this.localizer1.SetProperty(this.aProposToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.aProposToolStripMenuItem, "AvelourMain_Menu_Help_About");
            this.aProposToolStripMenuItem.Size = new System.Drawing.Size(269, 22);
            this.aProposToolStripMenuItem.Text = "&A propos";
            this.aProposToolStripMenuItem.Click += new System.EventHandler(this.aProposDuLogicielToolStripMenuItem_Click);
            // 
            // afterSalesRemoteControlToolStripMenuItem1
            // 
            this.afterSalesRemoteControlToolStripMenuItem1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euo;
            this.afterSalesRemoteControlToolStripMenuItem1.Name = "afterSalesRemoteControlToolStripMenuItem1";
            this.localizer1.SetProperty(this.afterSalesRemoteControlToolStripMenuItem1, null);
            this.localizer1.SetResourceID(this.afterSalesRemoteControlToolStripMenuItem1, "AvelourMain_Menu_RemoteControl");
            this.afterSalesRemoteControlToolStripMenuItem1.Size = new System.Drawing.Size(269, 22);
            this.afterSalesRemoteControlToolStripMenuItem1.Text = "After sales Remote Control";
            this.afterSalesRemoteControlToolStripMenuItem1.Click += new System.EventHandler(this.OnStartRemoteClick);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.localizer1.SetProperty(this.toolStripMenuItem7, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem7, null);
            this.toolStripMenuItem7.Size = new System.Drawing.Size(266, 6);
            // 
            // aideToolStripMenuItem1
            // 
            this.aideToolStripMenuItem1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eti;
            this.aideToolStripMenuItem1.Name = "aideToolStripMenuItem1";
            this.localizer1.SetProperty(this.aideToolStripMenuItem1, null);
            this.localizer1.SetResourceID(this.aideToolStripMenuItem1, "AvelourMain_Menu_Help_Help");
            this.aideToolStripMenuItem1.Size = new System.Drawing.Size(269, 22);
            this.aideToolStripMenuItem1.Text = "Aide";
            this.aideToolStripMenuItem1.Click += new System.EventHandler(this.aideavelourToolStripMenuItem_Click);
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.vwebMenuItem,
            this.vwebMemoryMenuItem,
            this.vwebConfigMenuItem,
            this.vwebCacheMenuItem,
            this.vwebDebugMenuItem,
            this.viewJsonToolStripMenuItem,
            this.toolStripMenuItem12,
            this.saveIniFilesToolStripMenuItem,
            this.saveJsonConfigurationToolStripMenuItem,
            this.saveChanges12vToolStripMenuItem,
            this.toolStripMenuItem6,
            this.updateTemplatesTranslationsToolStripMenuItem,
            this.testAllConfigsToolStripMenuItem,
            this.toolStripMenuItem13,
            this.changeDeviceIdToolStripMenuItem,
            this.webViewToolStripMenuItem});
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            this.localizer1.SetProperty(this.debugToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.debugToolStripMenuItem, null);
            this.debugToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            this.debugToolStripMenuItem.Text = "Debug";
            this.debugToolStripMenuItem.Visible = false;
            // 
            // vwebMenuItem
            // 
            this.vwebMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.vwebMenuItem.Name = "vwebMenuItem";
            this.localizer1.SetProperty(this.vwebMenuItem, null);
            this.localizer1.SetResourceID(this.vwebMenuItem, null);
            this.vwebMenuItem.Size = new System.Drawing.Size(244, 22);
            this.vwebMenuItem.Text = "Show Web window";
            this.vwebMenuItem.Click += new System.EventHandler(this.vwebMenuItem_Click);
            // 
            // vwebMemoryMenuItem
            // 
            this.vwebMemoryMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.vwebMemoryMenuItem.Name = "vwebMemoryMenuItem";
            this.localizer1.SetProperty(this.vwebMemoryMenuItem, null);
            this.localizer1.SetResourceID(this.vwebMemoryMenuItem, null);
            this.vwebMemoryMenuItem.Size = new System.Drawing.Size(244, 22);
            this.vwebMemoryMenuItem.Text = "Show about:memory window";
            this.vwebMemoryMenuItem.Click += new System.EventHandler(this.vwebMenuItem_Click);
            // 
            // vwebConfigMenuItem
            // 
            this.vwebConfigMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.vwebConfigMenuItem.Name = "vwebConfigMenuItem";
            this.localizer1.SetProperty(this.vwebConfigMenuItem, null);
            this.localizer1.SetResourceID(this.vwebConfigMenuItem, null);
            this.vwebConfigMenuItem.Size = new System.Drawing.Size(244, 22);
            this.vwebConfigMenuItem.Text = "Show about:config window";
            this.vwebConfigMenuItem.Click += new System.EventHandler(this.vwebMenuItem_Click);
            // 
            // vwebCacheMenuItem
            // 
            this.vwebCacheMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.vwebCacheMenuItem.Name = "vwebCacheMenuItem";
            this.localizer1.SetProperty(this.vwebCacheMenuItem, null);
            this.localizer1.SetResourceID(this.vwebCacheMenuItem, null);
            this.vwebCacheMenuItem.Size = new System.Drawing.Size(244, 22);
            this.vwebCacheMenuItem.Text = "Show about:cache window";
            this.vwebCacheMenuItem.Click += new System.EventHandler(this.vwebMenuItem_Click);
            // 
            // vwebDebugMenuItem
            // 
            this.vwebDebugMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.vwebDebugMenuItem.Name = "vwebDebugMenuItem";
            this.localizer1.SetProperty(this.vwebDebugMenuItem, null);
            this.localizer1.SetResourceID(this.vwebDebugMenuItem, null);
            this.vwebDebugMenuItem.Size = new System.Drawing.Size(244, 22);
            this.vwebDebugMenuItem.Text = "Show about:debugging window";
            this.vwebDebugMenuItem.Visible = false;
            this.vwebDebugMenuItem.Click += new System.EventHandler(this.vwebMenuItem_Click);
            // 
            // viewJsonToolStripMenuItem
            // 
            this.viewJsonToolStripMenuItem.Name = "viewJsonToolStripMenuItem";
            this.localizer1.SetProperty(this.viewJsonToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.viewJsonToolStripMenuItem, null);
            this.viewJsonToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.viewJsonToolStripMenuItem.Text = "View Debug Templates Window";
            this.viewJsonToolStripMenuItem.Click += new System.EventHandler(this.OnLaunchDebugInfosClick);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.localizer1.SetProperty(this.toolStripMenuItem12, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem12, null);
            this.toolStripMenuItem12.Size = new System.Drawing.Size(241, 6);
            // 
            // saveIniFilesToolStripMenuItem
            // 
            this.saveIniFilesToolStripMenuItem.Name = "saveIniFilesToolStripMenuItem";
            this.localizer1.SetProperty(this.saveIniFilesToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.saveIniFilesToolStripMenuItem, null);
            this.saveIniFilesToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.saveIniFilesToolStripMenuItem.Text = "Save ini files...";
            this.saveIniFilesToolStripMenuItem.Click += new System.EventHandler(this.SaveAvelourConfig);
            // 
            // saveJsonConfigurationToolStripMenuItem
            // 
            this.saveJsonConfigurationToolStripMenuItem.Name = "saveJsonConfigurationToolStripMenuItem";
            this.localizer1.SetProperty(this.saveJsonConfigurationToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.saveJsonConfigurationToolStripMenuItem, null);
            this.saveJsonConfigurationToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.saveJsonConfigurationToolStripMenuItem.Text = "Save Json configuration";
            this.saveJsonConfigurationToolStripMenuItem.Click += new System.EventHandler(this.exportJsonConfigButton_Click);
            // 
            // saveChanges12vToolStripMenuItem
            // 
            this.saveChanges12vToolStripMenuItem.Name = "saveChanges12vToolStripMenuItem";
            this.localizer1.SetProperty(this.saveChanges12vToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.saveChanges12vToolStripMenuItem, null);
            this.saveChanges12vToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.saveChanges12vToolStripMenuItem.Text = "Save changes to zip";
            this.saveChanges12vToolStripMenuItem.Click += new System.EventHandler(this.saveDiffBtn_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.localizer1.SetProperty(this.toolStripMenuItem6, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem6, null);
            this.toolStripMenuItem6.Size = new System.Drawing.Size(241, 6);
            // 
            // updateTemplatesTranslationsToolStripMenuItem
            // 
            this.updateTemplatesTranslationsToolStripMenuItem.Name = "updateTemplatesTranslationsToolStripMenuItem";
            this.localizer1.SetProperty(this.updateTemplatesTranslationsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.updateTemplatesTranslationsToolStripMenuItem, null);
            this.updateTemplatesTranslationsToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.updateTemplatesTranslationsToolStripMenuItem.Text = "Generate Templates Translations";
            this.updateTemplatesTranslationsToolStripMenuItem.Click += new System.EventHandler(this.refeshJson);
            // 
            // testAllConfigsToolStripMenuItem
            // 
            this.testAllConfigsToolStripMenuItem.Name = "testAllConfigsToolStripMenuItem";
            this.localizer1.SetProperty(this.testAllConfigsToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.testAllConfigsToolStripMenuItem, null);
            this.testAllConfigsToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.testAllConfigsToolStripMenuItem.Text = "Test all configs";
            this.testAllConfigsToolStripMenuItem.Click += new System.EventHandler(this.testAllConfig_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            this.localizer1.SetProperty(this.toolStripMenuItem13, null);
            this.localizer1.SetResourceID(this.toolStripMenuItem13, null);
            this.toolStripMenuItem13.Size = new System.Drawing.Size(241, 6);
            // 
            // changeDeviceIdToolStripMenuItem
            // 
            this.changeDeviceIdToolStripMenuItem.Name = "changeDeviceIdToolStripMenuItem";
            this.localizer1.SetProperty(this.changeDeviceIdToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.changeDeviceIdToolStripMenuItem, null);
            this.changeDeviceIdToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.changeDeviceIdToolStripMenuItem.Text = "change device id";
            this.changeDeviceIdToolStripMenuItem.Click += new System.EventHandler(this.sensIdBtn_Click);
            // 
            // webViewToolStripMenuItem
            // 
            this.webViewToolStripMenuItem.Name = "webViewToolStripMenuItem";
            this.localizer1.SetProperty(this.webViewToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.webViewToolStripMenuItem, null);
            this.webViewToolStripMenuItem.Size = new System.Drawing.Size(244, 22);
            this.webViewToolStripMenuItem.Text = "Developper Doc";
            this.webViewToolStripMenuItem.Click += new System.EventHandler(this.OnLaunchDevDocClick);
            // 
            // blocsV7ToolStripMenuItem
            // 
            this.blocsV7ToolStripMenuItem.Name = "blocsV7ToolStripMenuItem";
            this.localizer1.SetProperty(this.blocsV7ToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.blocsV7ToolStripMenuItem, null);
            this.blocsV7ToolStripMenuItem.Size = new System.Drawing.Size(63, 20);
            this.blocsV7ToolStripMenuItem.Text = "Blocs V7";
            this.blocsV7ToolStripMenuItem.Visible = false;
            this.blocsV7ToolStripMenuItem.DropDownOpening += new System.EventHandler(this.OnMenuOpen_V7_Click);
            // 
            // iJM0113ToolStripMenuItem
            // 
            this.iJM0113ToolStripMenuItem.Name = "iJM0113ToolStripMenuItem";
            this.localizer1.SetProperty(this.iJM0113ToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.iJM0113ToolStripMenuItem, null);
            this.iJM0113ToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.iJM0113ToolStripMenuItem.Text = "IJM0113";
            this.iJM0113ToolStripMenuItem.Click += new System.EventHandler(this.testWeb2Btn_Click);
            // 
            // iJA0101ToolStripMenuItem
            // 
            this.iJA0101ToolStripMenuItem.Name = "iJA0101ToolStripMenuItem";
            this.localizer1.SetProperty(this.iJA0101ToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.iJA0101ToolStripMenuItem, null);
            this.iJA0101ToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.iJA0101ToolStripMenuItem.Text = "IJA0101";
            this.iJA0101ToolStripMenuItem.Click += new System.EventHandler(this.iJA0101ToolStripMenuItem_Click);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.localizer1.SetProperty(this.refreshToolStripMenuItem, null);
            this.localizer1.SetResourceID(this.refreshToolStripMenuItem, null);
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.refreshToolStripMenuItem.Text = "refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.OnRefreshClick);
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "921";
            // 
            // _dockPanel
            // 
            this._dockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._dockPanel.Location = new System.Drawing.Point(0, 24);
            this._dockPanel.Name = "_dockPanel";
            this.localizer1.SetProperty(this._dockPanel, null);
            this.localizer1.SetResourceID(this._dockPanel, null);
            this._dockPanel.Size = new System.Drawing.Size(792, 502);
            dockPanelGradient1.EndColor = System.Drawing.SystemColors.ControlLight;
            dockPanelGradient1.StartColor = System.Drawing.SystemColors.ControlLight;
            autoHideStripSkin1.DockStripGradient = dockPanelGradient1;
            tabGradient1.EndColor = System.Drawing.SystemColors.Control;
            tabGradient1.StartColor = System.Drawing.SystemColors.Control;
            tabGradient1.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            autoHideStripSkin1.TabGradient = tabGradient1;
            autoHideStripSkin1.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            dockPanelSkin1.AutoHideStripSkin = autoHideStripSkin1;
            tabGradient2.EndColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient2.StartColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient2.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripGradient1.ActiveTabGradient = tabGradient2;
            dockPanelGradient2.EndColor = System.Drawing.SystemColors.Control;
            dockPanelGradient2.StartColor = System.Drawing.SystemColors.Control;
            dockPaneStripGradient1.DockStripGradient = dockPanelGradient2;
            tabGradient3.EndColor = System.Drawing.SystemColors.ControlLight;
            tabGradient3.StartColor = System.Drawing.SystemColors.ControlLight;
            tabGradient3.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripGradient1.InactiveTabGradient = tabGradient3;
            dockPaneStripSkin1.DocumentGradient = dockPaneStripGradient1;
            dockPaneStripSkin1.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            tabGradient4.EndColor = System.Drawing.SystemColors.ActiveCaption;
            tabGradient4.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient4.StartColor = System.Drawing.SystemColors.GradientActiveCaption;
            tabGradient4.TextColor = System.Drawing.SystemColors.ActiveCaptionText;
            dockPaneStripToolWindowGradient1.ActiveCaptionGradient = tabGradient4;
            tabGradient5.EndColor = System.Drawing.SystemColors.Control;
            tabGradient5.StartColor = System.Drawing.SystemColors.Control;
            tabGradient5.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripToolWindowGradient1.ActiveTabGradient = tabGradient5;
            dockPanelGradient3.EndColor = System.Drawing.SystemColors.ControlLight;
            dockPanelGradient3.StartColor = System.Drawing.SystemColors.ControlLight;
            dockPaneStripToolWindowGradient1.DockStripGradient = dockPanelGradient3;
            tabGradient6.EndColor = System.Drawing.SystemColors.InactiveCaption;
            tabGradient6.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient6.StartColor = System.Drawing.SystemColors.GradientInactiveCaption;
            tabGradient6.TextColor = System.Drawing.SystemColors.InactiveCaptionText;
            dockPaneStripToolWindowGradient1.InactiveCaptionGradient = tabGradient6;
            tabGradient7.EndColor = System.Drawing.Color.Transparent;
            tabGradient7.StartColor = System.Drawing.Color.Transparent;
            tabGradient7.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            dockPaneStripToolWindowGradient1.InactiveTabGradient = tabGradient7;
            dockPaneStripSkin1.ToolWindowGradient = dockPaneStripToolWindowGradient1;
            dockPanelSkin1.DockPaneStripSkin = dockPaneStripSkin1;
            // DockPanelSuite 3 takes its skin from its theme: the skin built above goes to the theme
            // (the constructor keeps it).
            this._dockPanel.Theme = new WeifenLuo.WinFormsUI.Docking.VS2012LightTheme();
            this._dockPanel.Theme.Skin.AutoHideStripSkin = dockPanelSkin1.AutoHideStripSkin;
            this._dockPanel.Theme.Skin.DockPaneStripSkin = dockPanelSkin1.DockPaneStripSkin;
            this._dockPanel.TabIndex = 2;
            // 
            // AvelourMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 526);
            this.Controls.Add(this._dockPanel);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(638, 194);
            this.Name = "AvelourMain";
            this.localizer1.SetProperty(this, "Text");
            this.localizer1.SetResourceID(this, null);
            this.Text = "ZALRENEX - Avelour v1.5";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
