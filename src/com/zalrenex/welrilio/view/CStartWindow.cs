/*
 * Runs the start page: opens an access point or a sensor from its serial, starts a raw data
 * retrieval, and gives a web service client the list of connected serials. _firstSerial holds the
 * latest list of communications; setWebService and updateActions write it, and getConnected and
 * getInfosId read it. StateChanged waits for a finished firmware update of the retrieved bridge
 * box, then pushes its parameters and returns listening to the device controller and to
 * CommunicationServices. Several web service members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib.objects;
using System.Windows.Forms;
using com.zalrenex.iwindows;
using System.Threading;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.binary;
using System.Globalization;
using System.Collections;


namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Presenter de gestion de la page de demarrage.
    /// </summary>
    public class CStartWindow : ICStartWindow, ICWsController, IStateChangeListener
    {
        /// <summary>
        /// La page.
        /// </summary>
        private IVStartWindow _view;
        /// <summary>
        /// Client Web Service.
        /// </summary>
        private HomeWebService _ws;
        /// <summary>
        /// Capteur en cours de chargement.
        /// </summary>
        private IJIDevice _retrieveDevice;
        /// <summary>
        /// Borne par defaut.
        /// </summary>
        private string[] _firstSerial;

        /// <summary>
        /// The connected buttons follow the communications found or lost.
        /// </summary>
        public CStartWindow()
        {
            // Each change of the communication list refreshes _firstSerial and, once a web service
            // client is set, asks it to send its infos.
            WijiManager.Instance.WijiListChanged += (sender, e) => updateActions(ControllerServices.getInstance().getApplication().getCommunications());
        }

        /// <summary>
        /// retourne la view
        /// </summary>
        /// <returns>IVStartWindow</returns>
        public IVStartWindow getView()
        {
            // The view is created and bound to this controller on first use only.
            if (_view == null)
            {
                _view = ViewServices.getInstance().GetStartWindow();
                _view.setController(this);
            }
            return _view;
        }

        /// <summary>
        /// Affiche la page d'acces depuis le SN de l'element.
        /// </summary>
        /// <param name="sn">SN du capteur.</param>
        public void doAction(string sn)
        {
            // A null serial does nothing. An access point becomes the current one and is loaded,
            // and a temporary sensor is ignored.
            if (sn != null)
            {
                if (DeviceInformations.isAccessPoint(sn))
                {
                    WijiCom wijiCom = CommunicationServices.getInstance().setCurrentAccessPoint(sn);
                    CommunicationServices.getInstance().LoadDevice();
                }
                else if (DeviceInformations.isTempSensor(sn))
                    return;
                else
                {
                    // When open sensors are to be replaced, the first connected device must first
                    // pass the save check and the bridge box recording check. A refusal from
                    // either cancels the load before any device is closed.
                    if (Settings.Instance.ReplaceVisibleSensorOnLoad)
                    {
                        CDevice firstdevice = ControllerServices.getInstance().getFirstConnectedDevice();
                        if (firstdevice != null)
                        {
                            if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(firstdevice))
                                return;
                            if (!ViewServices.getInstance().TestBridgeBoxRecording(firstdevice, true))
                                return;
                        }
                        ControllerServices.getInstance().clearOpenDevices(true);
                    }
                    // The sensor is loaded from its serial with "//" prepended.
                    CommunicationServices.getInstance().LoadDevice("//" + sn, true);
                }
            }
        }

        /// <summary>
        /// AFfiche la page de recuperation du fichier brut depuis le SN de l'element.
        /// </summary>
        /// <param name="sn">SN du capteur.</param>
        public void retrieveData(string sn)
        {
            if (sn != null)
            {
                // The access point is selected first, and its state is checked for a firmware
                // update before the user picks a sensor.
                WijiCom wijiCom = CommunicationServices.getInstance().setCurrentAccessPoint(sn);
                CommunicationServices.getInstance().AskUpdateFirmware(CommunicationServices.getInstance().getCurrentAccessPoint().GetCurrentAccessPointState());

                string _sensorName = ControllerServices.getInstance().GetSensorChoice().ChooseSensor();
                // The chosen serial is passed on as returned by the dialog, and the data is
                // retrieved without opening a device page.
                new LoadWithoutDisplayController().retrieveData(_sensorName, wijiCom, false);
            }
        }

        /// <summary>
        /// Met a jour les actions contextuelles en fonction des capteurs presentsé.
        /// </summary>
        /// <param name="serials">Liste des capteurs présents.</param>
        /// <returns>True si le client Web Service est defini, false sinon.</returns>
        public bool updateActions(string[] serials)
        {
            // The serials are stored even when no client is set; the return value only tells
            // whether a client was asked to send its infos.
            _firstSerial = serials;
            if (_ws != null)
            {
                _ws.SendInfosIfNeeded(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Met a jour l'etat de recherche.
        /// </summary>
        /// <returns>False.</returns>
        public bool updateSearching()
        {
            // Always reports that no search is running.
            return false;
        }

        /// <summary>
        /// Reaction lors du changement d'état d'un matériel.
        /// </summary>
        /// <param name="com">Com du capteur source à l'origine du changement d'état.</param>
        /// <param name="sensor">Capteur à l'origine du changement d'état.</param>
        /// <param name="action">Action a l'origine du changement d'état.</param>
        /// <param name="state">Etat de l'action.</param>
        /// <param name="result">Reponse de l'action.</param>
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            // sameSerial is true only when the callback names a sensor with the same id as the
            // device being retrieved.
            bool sameSerial = sensor != null && sensor.SensorName == _retrieveDevice.getDeviceId();

            try
            {
                // The thread culture follows the setting, so texts built during this callback use
                // the selected language.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(Settings.Instance.CurrentCulture);
                // Parameters are pushed only after a finished action named "updateFirmware" for
                // this device, when AskUpdateFirmware returns false for its current state and the
                // device is a bridge box.
                if (state == ActionState.Finished && sameSerial && action.getName() == "updateFirmware" &&
                        !CommunicationServices.getInstance().AskUpdateFirmware(((SensorLinkInfo)sensor).CurrentState) &&
                        DeviceInformations.isBridgeBox(sensor.SensorName))
                {
                    CompositeActionParameters ap = new CompositeActionParameters();
                    // A null action means nothing is launched; otherwise the composite takes the
                    // inner action's name.
                    IActionParameters a = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, _retrieveDevice, null, true);
                    if (a != null)
                    {
                        ap.setName(a.getName());
                        ap.addActionParameters(a);
                        CommunicationServices.getInstance().LaunchAction(ap);
                    }
                }
            }
            finally
            {
                // The finally block runs even if the try block throws. On any ending state, this
                // listener is removed and the open device's controller, if any, and
                // CommunicationServices listen again.
                if (CommunicationManager.IsActionEnded(state))
                {
                    CommunicationManager.Instance.removeStateChangeListener(this);
                    CDevice ct = ControllerServices.getInstance().getDevice(_retrieveDevice.getDeviceId(), false);
                    if (ct != null)
                        CommunicationManager.Instance.addStateChangeListener(ct);
                    CommunicationManager.Instance.addStateChangeListener(CommunicationServices.getInstance());
                }
            }
        }

        /// <summary>
        /// Recupere la liste des traductions de base de l'UI dans l'ordre des cultures.
        /// </summary>
        /// <returns>Liste des traductions de base de l'UI.</returns>
        public IDictionaryEnumerator getBaseTranslations()
        {
            // The current culture's resource set is read without creating it, falling back to
            // parent cultures; the enumerator is returned only if it is an IDictionaryEnumerator,
            // and null otherwise.
            IEnumerator loop = LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.CurrentCulture, false, true).GetEnumerator();
            return loop as IDictionaryEnumerator;
        }

        /// <summary>
        /// Recupere la liste des traductions de base de l'UI dans l'ordre de la culture invariante.
        /// </summary>
        /// <returns>Liste des traductions de base de l'UI.</returns>
        public IDictionaryEnumerator getBaseInvariantTranslations()
        {
            // Same lookup, for the invariant culture.
            IEnumerator loop = LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, false, true).GetEnumerator();
            return loop as IDictionaryEnumerator;
        }

        /// <summary>
        /// Retourne la traduction d'une chaine de base.
        /// </summary>
        /// <param name="key">Clef de la chaine recherchée.</param>
        /// <returns>Traduction.</returns>
        public string getBaseTranslation(string key)
        {
            // No default value and a null culture, which returns all cultures in the format given
            // on the overload below.
            return TranslationManager.Default.getTranslation(key, null, null);
        }

        /// <summary>
        /// Retourne la traduction d'une chaine de base.
        /// </summary>
        /// <param name="key">Clef de la chaine recherchée.</param>
        /// <param name="noValue">Valeur de la chaine si pas de valeur dans la base.</param>
        /// <param name="culture">Culture à retourner ou null pour retourner toutes les cultures en option entre "(" et ")".</param>
        /// <returns>Traduction.</returns>
        public string getBaseTranslation(string key, string noValue, CultureInfo culture)
        {
            return TranslationManager.Default.getTranslation(key, noValue, culture);
        }

        /// <summary>
        /// Indique si la page est en chargement.
        /// </summary>
        /// <returns>True si oui, false sinon.</returns>
        public bool getIsLoading()
        {
            // The start page always reports that it is not loading.
            return false;
        }

        /// <summary>
        /// Définit le client Web Service.
        /// </summary>
        /// <param name="service">Client Web Service.</param>
        public void setWebService(BaseWebService service)
        {
            // The service must be a HomeWebService, or the cast throws InvalidCastException. The
            // stored serials are refreshed as well.
            _ws = (HomeWebService)service;
            // a page that opens shows the communications of now
            _firstSerial = ControllerServices.getInstance().getApplication().getCommunications();
        }

        /// <summary>
        /// Récupère la la liste des TargetBoard.
        /// </summary>
        /// <returns>Liste des TargetBoard.</returns>
        public DeviceBoards getBoards()
        {
            // The start page has no boards to give.
            return null;
        }

        /// <summary>
        /// Recupere l'identifiant pour recuperer les infos distantes.
        /// </summary>
        /// <returns>Chaine identifiant.</returns>
        public string getInfosId()
        {
            // The id joins the stored serials with ":", so ["A","B"] gives "A:B". A null list
            // gives an empty string, as does an empty array.
            if (_firstSerial != null)
            {
                return string.Join(":", _firstSerial);
            }
            return "";
        }

        /// <summary>
        /// Tente de mettre a jour l'interface utilisateur.
        /// </summary>
        /// <param name="ack">Accuse de reception pour qu'il soit renvoye au client web.</param>
        /// <returns>True su oui, false sinon.</returns>
        public bool doUIReplace(string ack)
        {
            // UI replacement is never done on this page.
            return false;
        }

        /// <summary>
        /// Recupere la liste des capteurs connectés.
        /// </summary>
        /// <returns>Tableau de SN.</returns>
        public string[] getConnected()
        {
            // The stored array itself is returned and may be null before any list has been set.
            return _firstSerial;
        }

        /// <summary>
        /// Recupere la liste des capteurs deconnectes mais memorises dans les fichiers en local.
        /// </summary>
        /// <returns>Tableau de SN.</returns>
        public Dictionary<string, string> getOffline()
        {
            // A new, empty dictionary is returned on each call, so no offline sensors are listed.
            return new Dictionary<string, string>();
        }
    }
}
