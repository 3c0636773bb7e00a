/*
 * Asks the user what to do with data found on a sensor and returns the answer as an
 * AskGetMeasuresResponses value. askGetMeasures builds the message from the counts it receives and
 * shows the form modally, owned by the main form. When called off the UI thread, it runs itself
 * again on that thread through the main form's Invoke and then waits. The button handlers write
 * the choice into the shared _choice field and set DialogResult, which ends ShowDialog, and
 * askGetMeasures then returns _choice.
 */
using System;
using com.zalrenex.welrilio.model;
using Localizer;

namespace com.zalrenex.welrilio.view.Forms {

    /// <summary>
    /// A form demandant si l'utilisateur souhaite récupérer les mesures enregistrées sur un capteur.
    /// </summary>
    public partial class VAskGetMeasures : System.Windows.Forms.Form, IVAskGetMeasures {
        /// <summary>
        /// Reset to Nothing on each UI-thread call, so it stays Nothing unless a button handler
        /// sets it.
        /// </summary>
        private AskGetMeasuresResponses _choice;
        public VAskGetMeasures() {
            InitializeComponent();

            // InitializeComponent leaves the localizer's ResourceManager null, so it must be set
            // after that call for the resource IDs to resolve.
            localizer1.ResourceManager = TranslationManager.Default;
        }

        /// <summary>
        /// For each count, -1 adds the "Some" text, 1 the singular text, and a value above 1 the
        /// formatted count, while 0 adds nothing. For example, measures 3, surverses 0 and frames
        /// -1 give Measure2 with 3, then FrameSome, then the End text.
        /// </summary>
        public AskGetMeasuresResponses askGetMeasures(int nbMeasures, int nbSurverses, int nbFrames, bool onlyFrames) {
            // ouvre une boite de dialogue indiquant que des mesures sont présentes
            // sur le capteur
            // si l'utilisateur valide, les télécharges
            // attend la fin de l'action de l'utilisateur avant de sortir

            if (ViewServices.getMainForm().InvokeRequired) {
                // The value returned by Invoke is ignored here; the answer is read from _choice
                // after the wait loop.
                ViewServices.getMainForm()
                    .Invoke(new askGetMeasuresDelegate(askGetMeasures), nbMeasures, nbSurverses, nbFrames, onlyFrames);

                // Keeps the calling thread from returning while the dialog is still shown; the
                // button handlers end the dialog, which hides it: both the modal loop and this wait end.
                while (Visible) {
                    System.Threading.Thread.Sleep(100);
                }
            } else {
                _choice = AskGetMeasuresResponses.Nothing;
                if (!IsDisposed) {
                    // The Delete choice is offered only when the sensor holds frames alone.
                    _btnDelete.Visible = onlyFrames;

                    // Cleared first because the measures branch builds the text with +=, which
                    // would otherwise add to the previous call's message.
                    _lblMessage.Text = string.Empty;
                    if (onlyFrames) {
                        Text = TranslationManager.Default.t("VAskGetMeasures_Frames_Title");
                        _lblMessage.Text = string.Format(TranslationManager.Default.t("VAskGetMeasures_Frames_Text"), nbFrames);
                    } else {
                        Text = TranslationManager.Default.t("VAskGetMeasures_Measures_Title");

                        if (nbMeasures == -1) {
                            _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_MeasureSome");
                        } else if (nbMeasures == 1) {
                            _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_Measure1");
                        } else if (nbMeasures > 0) {
                            _lblMessage.Text += string.Format(TranslationManager.Default.t("VAskGetMeasures_Measures_Text_Measure2"),
                                nbMeasures);
                        }

                        if (nbSurverses == -1) {
                            _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_SurverseSome");
                        } else if (nbSurverses == 1) {
                            _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_Surverse1");
                        } else if (nbSurverses > 0) {
                            _lblMessage.Text += string.Format(TranslationManager.Default.t("VAskGetMeasures_Measures_Text_Surverse2"), nbSurverses);
                        }

                        if (nbFrames == -1) {
                            _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_FrameSome");
                        } else if (nbFrames == 1) {
                            _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_Frame1");
                        } else if (nbFrames > 0) {
                            _lblMessage.Text += string.Format(TranslationManager.Default.t("VAskGetMeasures_Measures_Text_Frame2"), nbFrames);
                        }
                        _lblMessage.Text += TranslationManager.Default.t("VAskGetMeasures_Measures_Text_End");
                    }

                    // If the form is already shown, the text is only updated and the current
                    // _choice is returned without waiting.
                    if (!Visible) {
                        Owner = ViewServices.getMainForm();
                        if (IsHandleCreated) {
                            ShowDialog(ViewServices.getMainForm());
                        } else {
                            Owner = ViewServices.getMainForm();
                            ShowDialog(ViewServices.getMainForm());
                        }
                    }
                }
            }

            return _choice;
        }

        /// <summary>
        /// Same signature as askGetMeasures, so Invoke can call it again on the UI thread.
        /// </summary>
        public delegate AskGetMeasuresResponses askGetMeasuresDelegate(int nbMeasures, int nbSurverses, int nbFrames, bool onlyFrames);

        /// <summary>
        /// Setting DialogResult on a modal form closes it and lets ShowDialog return.
        /// </summary>
        private void _btnGetBackAndDelete_Click(object sender, EventArgs e) {
            _choice = AskGetMeasuresResponses.GetBackAndDelete;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void _btnGetBack_Click(object sender, EventArgs e) {
            _choice = AskGetMeasuresResponses.GetBack;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void _btnClose_Click(object sender, EventArgs e) {
            try {
                _choice = AskGetMeasuresResponses.Nothing;
                DialogResult = System.Windows.Forms.DialogResult.OK;
            } catch {

            }
        }

        /// <summary>
        /// Only reachable in frames-only mode, because the button is hidden otherwise.
        /// </summary>
        private void _btnDelete_Click(object sender, EventArgs e) {
            try {
                _choice = AskGetMeasuresResponses.Delete;
                DialogResult = System.Windows.Forms.DialogResult.OK;
            } catch {

            }
        }
    }
}
