/*
 * Rewrites the sensor's LIST_INI configuration around a soft reset. It downloads the file, adds
 * the MASK_KEY setting with a fixed mask value, uploads it, resets the sensor and queries its
 * state. It then removes that key from the same parsed copy, uploads it again and sends the
 * restart command. One FileContainer and one IniParser are used for every step, so the second
 * upload is the received file without the mask key.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Text;
using com.zalrenex.binary;
using com.zalrenex.parser;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions.impl
{
    public class Activate4DIAction : BaseFileAction
    {

        private Activate4DI _parameters;

        #region Overriden Properties



        private const string ValeurMask0 = "0x3CEB37";
        #endregion


        #region Public Methods

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (Activate4DI)parameters;
        }
        #endregion




        #region AddSteps

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, ST_WRITING));
            steps.Add(new StepInfos(bto, ST_SENDING));
            steps.Add(new StepInfos(bto, ST_RESTART));
            return steps;
        }
        #endregion

        #region Methodes Métier

        public override object internalRun()
        {
            // On reçoit le fichier de configuration actuel
            StartStep(ST_GETTINGFILE);
            FileContainer container = new FileContainer(LIST_INI, new MemoryStream());
            ReceiveFile(container);

            // Modification du fichier de configuration
            IniParser ini = IniParser.ReadIniFile(((MemoryStream)container.Stream).ToArray(),Encoding.ASCII);
            ini.setValue(SETTINGS_PART, MASK_KEY, ValeurMask0 , false, false);
            // The container keeps its LIST_INI name and only its stream is replaced, so SendFile
            // uploads under the same name.
            container.Stream = new MemoryStream(Encoding.ASCII.GetBytes(ini.ToString()));
            SendFile(container);

            // Redemarrage 
            StartStep(ST_RESTART);
            _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SoftReset), 5000, true, null);
            _wijiCom.SendAndGetResult(SENSOR_STATE_CMD, 3000, true, null);

            // Renvoyer le fichier de configuration 
            StartStep(ST_REWRITING);
            // This works on the already modified ini, so every other setting received at the start
            // is sent back unchanged.
            ini.deleteValue(SETTINGS_PART, MASK_KEY, true);
            container.Stream = new MemoryStream(Encoding.ASCII.GetBytes(ini.ToString()));
            SendFile(container);

            _wijiCom.SendAndGetResult(RESTART_CMD, 2000, true, null);
            // Returns true once the sequence reaches its end; the command results are not checked
            // here.
            return true;

        }


        #endregion

    }
}
