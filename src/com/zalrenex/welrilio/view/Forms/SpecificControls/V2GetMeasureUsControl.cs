/*
 * A button whose caption is looked up under the translation key TestProcess_Button; it reports
 * itself inactive on loaded and off devices and ignores the diag and save settings.
 */
using Localizer;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls {
    public class V2GetMeasureUsControl : Button, ILaunchActionControl {
        public V2GetMeasureUsControl() : base() {
            this.Text = TranslationManager.Default.t("TestProcess_Button");
        }
        public bool isActiveOnLoadedDevice() {
            return false;
        }
        public bool isActiveOnOffDevice() {
            return false;
        }

        /// <summary>
        /// Both setters discard their argument, so the control keeps no state.
        /// </summary>
        public void setDoDiag(bool value) {
            return;
        }

        public void setDoSave(string[] value) {
            return;
        }
    }
}
