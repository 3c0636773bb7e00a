/*
 * Singleton that holds reusable modal dialogs for generic calibration, table editing and modem
 * diagnostics, each created on first use and kept for later calls. Every show method checks
 * whether the main form needs Invoke, and if so calls itself synchronously on the UI thread and
 * returns that call's result. Dialog options such as decimals, command, data, remove and column
 * are read from the field config's tags, evaluated in the field's math context.
 */
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using System;
using System.Windows.Forms;
using com.zalrenex.wijilib.config;
using com.zalrenex.welrilio.model;
using com.zalrenex.units;

namespace com.zalrenex.welrilio.view.Forms
{
    public class WebWForms
    {
        #region Instance

        /// <summary>
        /// Created once when the type is initialised and shared by all callers.
        /// </summary>
        public static WebWForms Instance = new WebWForms();

        #endregion

        private VGenericCalibrate _gForm;

        private VTable _tableForm;
        protected VDiagModem _form;


        public double showGCalibrate(IFieldInfoWithContext config, object value, IJIDevice device, string[] doSave)
        {
            if (ViewServices.getMainForm().InvokeRequired)
            {
                return (double)ViewServices.getMainForm().Invoke(
                    new Fun<IFieldInfoWithContext, object, IJIDevice, string[], double>(this.showGCalibrate),
                    config, value, device, doSave);
            }

            // A null value becomes an empty string, so later parsing sees text and never null.
            value = value ?? string.Empty;
            value = value.ToString();
            if (_gForm == null)
            {
                _gForm = new VGenericCalibrate();
            }
            // NaN marks "not parsed yet". Float fields try double.TryParse, which follows the
            // current culture. Any other type, or a failed parse, falls back to objectToDouble.
            // For example, "12.5" gives 12.5.
            var wanted = double.NaN;
            if (config.getType() == ConfigType.Float)
            {
                // The "decimals" tag defaults to 0 when absent.
                var decimals = (int)config.getTags().getd("decimals", config.getMathContext(), 0d);
                _gForm.SetWantedValueDecimals(decimals);

                double v;
                if (double.TryParse((string)value, out v))
                {
                    wanted = v;
                }
            }
            if (double.IsNaN(wanted))
            {
                wanted = FieldParamInfoBase.objectToDouble(value);
            }
            var command = config.getTags().gets("command", config.getMathContext());

            // Inside a block context, the command text is passed through replaceInString with the
            // block's renumbered files before it is sent.
            if (config.getMathContext() is BlockMathContext)
            {
                command = StringUtilities.replaceInString(
                    command,
                    ((BlockMathContext)config.getMathContext()).getBlock().getFilesRenumbered());
            }


            var action = CommunicationServices.getInstance().GetAction_SendCommands(command);

            var unit = UnitHelper.get(config.getUnit(), true);
            var type = UnitHelper.UnitDefinition.fromString(config.getTags().gets("data", config.getMathContext())).getDataTypeProbe();
            var remove = config.getTags().getb("remove", config.getMathContext(), false);
            _gForm.setAction(action, doSave, false);
            _gForm.setValues(unit, type, wanted,device.getDeviceId(), device, remove);


            // ShowDialog blocks until the dialog closes, so getValue reads the value left by that
            // session.
            _gForm.ShowDialog(ViewServices.getMainForm());
            return _gForm.getValue();
        }

        public object showVTable(IFieldInfoWithContext config, object value)
        {
            if (ViewServices.getMainForm().InvokeRequired)
            {
                return ViewServices.getMainForm().Invoke(
                    new Fun<IFieldInfoWithContext, object, object>(this.showVTable),
                    config, value);
            }

            // The untouched input is kept, so a cancelled dialog returns exactly what was passed
            // in, including null, rather than the normalised string.
            var originalValue = value;
            value = value ?? String.Empty;
            value = value.ToString();
            if (_tableForm == null)
            {
                _tableForm = new VTable();
            }
            _tableForm.LocalizerLocal = new AdvancedResourceManager(config.getTemplate().getResourceManager());
            try
            {
				// The form is reused, so if translation fails the title keeps whatever text it had
				// before.
				_tableForm.Text = config.getTranslation("options." + config.name(), "Table", null);
			}
			catch { }
			if (_tableForm.ShowDialog((string)value, GetColumnsTitle(config)))
            {
                return _tableForm.getText();
            }
            return originalValue;
        }

        /// <summary>
        /// With no tags the dialog gets no column titles. Otherwise the "column" tag is returned as
        /// an array, or split on commas.
        /// </summary>
        private string[] GetColumnsTitle(IFieldInfoWithContext config)
        {
            if (!config.hasTags())
            {
                return new string[]{};
            }
            return config.getTags().getValueArrayOrByDelimiter("column", ",", config.getMathContext());
        }


        public void showVDiagModem(IJIDevice model)
        {
            if (ViewServices.getMainForm().InvokeRequired)
            {
                ViewServices.getMainForm().Invoke(new Act<IJIDevice>(this.showVDiagModem), model);
                return;
            }
            var form = _form;
            if (form == null)
            {
                _form = new VDiagModem();
            }
            // Uses the same instance on every call; it is created only on the first call.
            _form.setAction(null, true);
            _form.setValues(model.getDeviceId(), model);
            _form.ShowDialog(ViewServices.getMainForm());
        }




    }
}
