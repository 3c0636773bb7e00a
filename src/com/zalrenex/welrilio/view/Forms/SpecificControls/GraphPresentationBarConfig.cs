/*
 * Edits bar-graph settings: the border toggle, second-color toggle and color picker write into a
 * DataProviderGraphBar through fillModel, and assigning Model copies its values back into the
 * controls through fillUi. Both directions share the _updatingUi counter, so control events raised
 * while filling do not write half-filled state back. Each accepted change raises Validated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ColorPicker;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class GraphPresentationBarConfig : UserControl, IGraphConfigurationTypeConfig
    {
        /// <summary>
        /// Above zero while controls are set from code; fillUi and OnSettingChanged then return
        /// early.
        /// </summary>
        protected int                _updatingUi;

        public GraphPresentationBarConfig()
        {
            this._updatingUi++;
            try
            {
                InitializeComponent();
                this._lblBorder.Text                    = TranslationManager.Default.t("GraphPresentationBarConfig_Label_ShowBorder");
                this._lblSecondColor.Text               = TranslationManager.Default.t("GraphPresentationBarConfig_Label_ColorGradient");
                this._chkBorder.OffText                 = TranslationManager.Default.t("Base_no");
                this._chkBorder.OnText                  = TranslationManager.Default.t("Base_yes");
                this._chkSecondColor.OffText            = TranslationManager.Default.t("Base_no");
                this._chkSecondColor.OnText             = TranslationManager.Default.t("Base_yes");
            }
            catch (Exception ) { }
            // Decremented before Model is assigned, otherwise fillUi would skip filling the
            // controls.
            this._updatingUi--;
            this.Model = createModel();
        }

        protected DataProviderGraphBar _model;
        /// <summary>
        /// Values that are not DataProviderGraphBar, null included, are ignored and the old model
        /// stays.
        /// </summary>
        public    IDataProviderGraph   Model  { get { return this._model; } set { if (this.canConfigureModel(value)) { this._model = (DataProviderGraphBar)value; this.fillUi(); } } }

        public bool canConfigureModel(IDataProviderGraph model) { return model is DataProviderGraphBar; }

        public IDataProviderGraph createModel() { return new DataProviderGraphBar(); }

        protected void fillModel()
        {
            this._model.BorderVisible           = this._chkBorder.Checked;
            // With second color off the model gets null, not a color.
            this._model.SecondColor             = this._chkSecondColor.Checked ? (Color?)this._txtFillColor.SelectedItem : null;
        }
        

        protected void fillUi()
        {
            if (this._updatingUi > 0) return;                                                                                    // Used for this updating UI
            // Calls itself again on the control's UI thread when needed.
            if (this.InvokeRequired) { this.Invoke((Act)this.fillUi); return; }
            try
            {
                this._updatingUi++;
                this._chkBorder.Checked             = this._model.BorderVisible;
                // This fires OnSecondColorCheckedChanged, which ignores the counter, so the
                // picker's enabled state follows the model.
                this._chkSecondColor.Checked        = this._model.SecondColor.HasValue;
                // Without a second color the picker keeps its previous color.
                if (this._model.SecondColor.HasValue) this._txtFillColor.SelectedItem = this._model.SecondColor.Value;
            }
            finally
            {
                this._updatingUi--;
            }
        }




        private void OnSettingChanged(object sender, EventArgs e)
        {
            Control control;
            // A disabled picker, meaning second color is off, does not change the model.
            if ((control  = sender as Control) != null && !control.Enabled) return;
            if (this._updatingUi > 0) return;        // Used for this updating UI
            this.fillModel();
            this.OnValidated(EventArgs.Empty);
            return;
        }



        public override string ToString()
        {
            return TranslationManager.Default.t("GraphPresentation_Type_Bar");
        }

        private void OnSecondColorCheckedChanged(object sender, EventArgs e)
        {
            this._txtFillColor.Enabled = this._chkSecondColor.Checked;
        }
    }
}
