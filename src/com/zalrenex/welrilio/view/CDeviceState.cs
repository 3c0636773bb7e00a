using System.Collections.Generic;
using System.Windows.Forms;

using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view;
using com.zalrenex.parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace com.zalrenex.welrilio.view
{
    public class CDeviceState : ICWsController
    {

        private static Dictionary<string, CDeviceState> _specificInstances = new Dictionary<string, CDeviceState>();
        private static CDeviceState _instance = new CDeviceState("");
        public static CDeviceState Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Retourne l'instance mmorise pour ce nom ou, <para>si create=true</para>, en cre une
        /// </summary>
        /// <param name="name"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public static CDeviceState getInstance(string name, bool create)
        {
            CDeviceState ret;
            // The lookup takes the instance name (getName(), "_STATE_" plus the name given at
            // creation), as a page socket's confId names it; create=true looks up the name given
            // with that prefix before building a new one.
            if (_specificInstances.TryGetValue(name, out ret)) return ret;
            if (!create) return null;
            lock (_specificInstances)
            {
                // Checks again under the lock so two callers cannot both build an instance for the
                // same name.
                ret = getInstance("_STATE_" + name, false);
                if (ret == null)
                {
                    ret = new CDeviceState(name);
                }
            }
            return ret;
        }
        protected string _name;
        protected StandardWebService _ws;
        protected IVSensorProperties _view;
        protected CDevice _device;
        protected CDevice _lastDevice;
        protected int _lastDeviceState = -1;

        protected CDeviceState(string name)
        {
            // Registers itself under the prefixed name, so the static default instance is stored
            // as "_STATE_".
            _specificInstances["_STATE_" + name] = this;
            _name = "_STATE_" + name;
        }
        /// <summary>
        /// Retourne le nom d'instance, pour l'identification dans les Webservices - permet le websocket pour des instances prcises
        /// </summary>
        /// <returns></returns>
        public string getName()
        {
            return _name;
        }
        /// <summary>
        /// Retourne la vue permettant d'afficher les proprits de la Device  Devicelle
        /// </summary>
        /// <returns></returns>
        public IVSensorProperties getView()
        {
            if (_view == null)
            {
                // Double-checked so the view is created and bound to this controller only once.
                lock (this)
                {
                    if (_view == null)
                    {
                        _view = ViewServices.getInstance().CreateSensorProperties();
                        _view.setController(this);
                    }
                }
            }
            return _view;
        }

        public void setDevice(CDevice device)
        {
            if (_device != device)
            {
                // Device dchange 
                _device = device;
                // A device flagged to show only after loading is not rendered here; the next
                // setDevice with the same device goes through updateProperties, which sees the
                // change against the last pushed device.
                if (_device == null || _device.getShowOnlyAfterDeviceLoaded())
                {
                    // En attente du chargement
                    return;
                }
                else
                {
                    doUIReplace(null);
                }
            }
            else
            {
                updateProperties();
            }
        }
        /// <summary>
        /// Mise  jour simple : envoi  la vue une dfinition complte du state, seulement si un changement de state a t dtect du ct  Machine
        /// </summary>
        public void updateProperties()
        {
            // Nothing to send when there was no device before and there is still none.
            if (_lastDevice == _device && _device == null)
            {
                return;
            }
            // Refreshes when the device object changed, when there is no device or model, or when
            // the model's state revision differs from the one last pushed. A device cleared to
            // null after being shown still triggers one refresh, which sends an empty object.
            if (_lastDevice != _device || _device == null || _device.getDeviceModel() == null || _lastDeviceState != _device.getDeviceModel().getDeviceState().getRevision())
            {
                doUIReplace(null);
            }
        }

        protected IBlockInfo findBlock()
        {
            IBlockInfo theBlock = null;
            // Re-reads the state infos on every lookup so configuration edits are picked up.
            JsonConfigReader.Instance.ReadStateInfos(true);
            // A block with neither test nor "for" target is kept as a fallback and the scan goes
            // on; the first block whose test passes for the current boards and math context wins.
            // With no match, the last fallback seen is returned, or null.
            foreach(IBlockInfo o in JsonConfigReader.Instance.getStatesInfos())
            {
                MathElement t = o.getTest();
                if (t == null)
                {
                    if (o.getFor () == null)
                    {
                        theBlock = o;
                        continue;
                    }
                }
                if (o.testForDevice(getBoards(), getDefaultMathContext()))
                {
                    theBlock = o;
                    break;
                }
            }
            return theBlock;
        }

        protected IContext getDefaultMathContext()
        {
            if (_device == null) return null;
            return _device.getDeviceModel().getCurrentParams().getDefaultMathContext();
        }

        public System.Collections.IDictionaryEnumerator getBaseTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture,false,true).GetEnumerator();
        }
        public System.Collections.IDictionaryEnumerator getBaseInvariantTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, false, true).GetEnumerator();
        }
        public string getBaseTranslation(string key)
        {
            return TranslationManager.Default.t(key);
        }
        public string getBaseTranslation(string key,string noValue, CultureInfo culture)
        {
            if (_device == null) return null;
            return _device.getBaseTranslation(key,noValue,culture);
        }
        public DeviceBoards getBoards()
        {
            if (_device == null) return null;
            return _device.getBoards();
        }

        public string getInfosId()
        {
            if (_device == null) return null;
            return _device.getDeviceId();
        }
        public bool getIsLoading()
        {
            return false;
        }

        /// <summary>
        /// Mise  jour complte : envoi  la vue une dfinition complte du state
        /// </summary>
        public bool doUIReplace(string ack)
        {
            // Without a websocket or a created view nothing is sent and the last device and
            // revision stay unchanged, so the next update tries again.
            if (_ws == null)
            {
                return false;
            }
            if (_view == null)
            {
                return false;
            }
            _lastDevice = _device;
            // Records what is being pushed so updateProperties can skip identical states. With no
            // model the revision is stored as 0, which differs from the initial -1.
            _lastDeviceState = (_device == null || _device.getDeviceModel() == null) ? 0 : _device.getDeviceModel().getDeviceState().getRevision();
            JObject r = new JObject();
            if (_device != null && _device.getDeviceModel() != null)
            {
                IBlockInfo state = findBlock();
                if (state != null)
                {
                    // The block is rendered against the templated params holder of the model's
                    // current params.
                    BlockNode bn = new BlockNode("state", state, -1, (NewParamsHolder)_device.getDeviceModel().getCurrentParams().getTemplatedParams().getParamsHolder());
                    r["blocks"] = new JObject();
                    r["blocks"]["state"] = bn.toJson(UIReplaceFilter.Instance);
                }
            }
            return _ws.doUIReplace(r, ack);
        }
        /// <summary>
        /// Affecte un websocket (permet d'avoir plusieurs vues associes un controlleur)
        /// </summary>
        /// <param name="service"></param>
        public void setWebService(BaseWebService service)
        {
            // Replaces any earlier socket; only the last one assigned receives updates.
            _ws = (StandardWebService)service;
        }
    }
    }
