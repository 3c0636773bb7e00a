/*
 * Hosts a filter-editing control in a dialog and turns the user's choice into save and show
 * actions on it. Callers first pick a mode with newFilter or modifyFilter, which record whether
 * the filter is new and refresh the buttons, then pass the device and data on to the embedded
 * control. The public properties forward to that control, and setting the permission or graph
 * flags re-runs updateUi so the buttons match them. Each button asks the control to save and/or
 * show, then closes the form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using com.zalrenex.welrilio.model.savedfiles;
using SP=com.zalrenex.welrilio.view.Forms.SpecificControls;
using VP=com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class FilterCreation : Form
    {
        protected int _updatingUi = 0;
        protected bool _isNew = false;// to know if filter was generated from UI or is loaded from existing file
        protected UserFilter _filter = null;
        protected com.zalrenex.welrilio.model.savedfiles.ISavedInfos _referenceDevice = null;

        
        public FilterCreation()
        {
            InitializeComponent();
            if (!DesignMode)
            {
                // Designer texts are replaced here with translated strings, and the embedded
                // control is switched to scrolling at a fixed size instead of growing with its
                // content.
                Text = TranslationManager.Default.t(i18n.FilterConfiguration_Title_Creation);
                _btnShow.Text = TranslationManager.Default.t(i18n.Base_Button_Show);
                _btnCancel.Text = TranslationManager.Default.t(i18n.Base_CancelButtonText);
                _btnSaveOnly.Text = TranslationManager.Default.t(i18n.Base_Button_Save);
                _btnSaveAndShow.Text = TranslationManager.Default.t(i18n.Base_Button_SaveAndShow);
                filterConfiguration1.AutoScroll = true;
                filterConfiguration1.AutoSize = false;
            }
        }
        /// <summary>
        /// First function called when a new filter is generated.
        /// </summary>
        public void newFilter(string referenceDevice, string baseData)
        {
            setNew(true);
            filterConfiguration1.newFilter(referenceDevice, baseData);
        }


        public void newFilter(ISavedInfos referenceDevice, BaseDataFileInfo baseMeasure)
        {
            setNew(true);
            filterConfiguration1.newFilter(referenceDevice, baseMeasure);
        }

        /// <summary>
        /// Every entry point goes through here so the mode flag is set before updateUi reads it.
        /// </summary>
        protected void setNew(bool isNewFilter)
        {
            _isNew = isNewFilter;
            updateUi();
        }
        /// <summary>
        /// Builds the title and button set from two inputs: the mode flag and ReallyShowOnGraph.
        /// For example, a new filter with ReallyShowOnGraph false gets the creation title,
        /// save-only visible, save-and-show hidden, and the show button labelled as OK with another
        /// image.
        /// </summary>
        public void updateUi()
        {
            if (_isNew)
            {
                
                Text = TranslationManager.Default.t(i18n.FilterConfiguration_Title_Creation);
                _btnSaveOnly.Visible = false;
                _btnShow.Visible = true;
            }
            else
            {
                Text = TranslationManager.Default.t(i18n.FilterConfiguration_Title_Update);
                _btnSaveOnly.Visible = true;
                _btnShow.Visible = false;
            }
            
            // With graph display on, the mode alone decides visibility and the show button keeps
            // its normal label and image.
            if( ReallyShowOnGraph)
            {
                _btnShow.Text = TranslationManager.Default.t(i18n.Base_Button_Show);
                _btnShow.Image = VP.Resources.FileViewerPlus;
                return;
            }

            // Without graph display, saving alone is offered in both modes.
            _btnSaveOnly.Visible = true;

            // No branch of updateUi sets this button visible again, so the hidden state stays
            // after later calls.
            _btnSaveAndShow.Visible = false;
             
            _btnShow.Text = TranslationManager.Default.t(i18n.Base_Ok);
            _btnShow.Image = VP.Resources.CancelActivityFail;
        }


        public void modifyFilter(ISavedInfos referenceDevice, UserFilter userFilter)
        {
            setNew(false);
            filterConfiguration1.modifyFilter(referenceDevice,userFilter);

        }

        public void modifyFilter(string referenceDevice, UserFilter userFilter)
        {
            setNew(false);
            filterConfiguration1.modifyFilter(referenceDevice, userFilter);
        }


        public bool CanChangeFilter
        {
            get { return filterConfiguration1.CanChangeFilter; }
            // The setter refreshes the buttons after forwarding, because updateUi reads state from
            // the embedded control.
            set
            {
                filterConfiguration1.CanChangeFilter = value;
                updateUi();
            }
        }

        public bool CanChangeDataType
        {
            get { return filterConfiguration1.CanChangeDataType; }
            set
            {
                filterConfiguration1.CanChangeDataType = value;
                updateUi();
            }
        }

        public bool CanChangeDevice
        {
            get { return filterConfiguration1.CanChangeDevice; }
            set
            {
                filterConfiguration1.CanChangeDevice = value;
                updateUi();
            }
        }

        public bool ReallyShowOnGraph
        {
            get { return filterConfiguration1.ReallyShowOnGraph; }
            set
            {
                filterConfiguration1.ReallyShowOnGraph = value;
                updateUi();
            }
        }

        /// <summary>
        /// Not followed by updateUi, so assigning a filter this way leaves the mode and buttons
        /// unchanged.
        /// </summary>
        public UserFilter Filter
        {
            get { return filterConfiguration1.Filter; }
            set { filterConfiguration1.Filter = value; }
        }

        public ISavedInfos ReferenceDevice
        {
            get { return filterConfiguration1.ReferenceDevice; }
            set { filterConfiguration1.ReferenceDevice = value; }
        }
        
        /// <summary>
        /// The filter is saved before it is shown. The designer gives this button an OK dialog
        /// result, so a modal caller sees OK.
        /// </summary>
        private void _btnSaveAndShow_Click(object sender, EventArgs e)
        {
            filterConfiguration1.saveFilter();
            filterConfiguration1.showFilter();
            Close();
        }


        private void _btnShow_Click(object sender, EventArgs e)
        {
            filterConfiguration1.showFilter();
            Close();
        }
        /// <summary>
        /// The designer gives this button a Cancel dialog result, so a modal caller can tell it
        /// apart from the other buttons, which return OK.
        /// </summary>
        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _btnSaveOnly_Click(object sender, EventArgs e)
        {
            filterConfiguration1.saveFilter();
            Close();
        }


    }
}
