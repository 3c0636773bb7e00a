/*
 * Base controller for a generic page that is shown in a VGenericPage window and driven over a web
 * socket. Subclasses supply the config id, page URI, action handling, initialization, refresh and
 * state, while the base builds the window on demand, routes incoming actions and pushes state back
 * to the client. handleActionBase deals with "refresh", "close" and "cancel" itself and passes any
 * other id to handleAction. refreshState calls initialize before refresh the first time or when
 * forced, then sends the state only if a web service has been set.
 */
namespace com.zalrenex.welrilio.view
{
	using Newtonsoft.Json.Linq;
	using com.zalrenex.welrilio.view.Forms;
	using com.zalrenex.wijilib.config;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

    public abstract class CGenericPageControllerBase : ICGenericPageController, ICWsController
    {
        private VGenericPage _view;
        /// <summary>
        /// Becomes true only after initialize returns inside refreshState; while false, the next
        /// refreshState runs initialize again.
        /// </summary>
        protected bool initialized = false;
        public abstract string getConfigId();
        public virtual bool doUIReplace(string ack)
        {
            return false;
        }
        public abstract string getWebPageUri();
        public abstract JToken handleAction(IJIWebSocketProtocol wsp);
        public abstract void initialize();
        public abstract bool refresh();
        public abstract JObject getControllerState();



        public IDictionaryEnumerator getBaseInvariantTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, false, true).GetEnumerator();
        }

        public string getBaseTranslation(string key)
        {
            return TranslationManager.Default.getTranslation(key, null, null);
        }

        public string getBaseTranslation(string key, string noValue, System.Globalization.CultureInfo culture)
        {
            return TranslationManager.Default.getTranslation(key, noValue, culture);
        }

        public IDictionaryEnumerator getBaseTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, false, true).GetEnumerator();
        }

        public virtual DeviceBoards getBoards()
        {
            return null;
        }

        public virtual string getInfosId()
        {
            return "";
        }

        public virtual bool getIsLoading()
        {
            return false;
        }

        /// <summary>
        /// Builds a new window when there is none or the previous one was disposed, for example
        /// after the user closed it, so callers always get a usable form; its size comes from
        /// getPageSize, 1000 by 1000 unless overridden.
        /// </summary>
        public VGenericPage getView()
        {
            if (_view == null || _view.IsDisposed)
            {
                _view = new VGenericPage(this.getWindowTitle(),
                getPageSize().Width,
                getPageSize().Height);
                _view.setController(this);
            }
            return _view;
        }
        protected VGenericPage tryGetLiveView()
        {
            // The field is copied to a local so that a clearViewReference running between the
            // check and the return cannot turn the result into null.
            VGenericPage _v = _view;
            if (_v != null && !_v.IsDisposed)
                return _v;
			return null;
        }
        protected void clearViewReference()
        {
            _view = null;
        }
        /// <summary>
        /// Dropping the reference makes the next getView build a fresh window instead of returning
        /// the closing one.
        /// </summary>
        public virtual void onViewClosing()
        {
            clearViewReference();
        }

        protected virtual Size getPageSize() {
            return new Size(1000, 1000);
        }
        protected virtual string getWindowTitle()
        {
            return "";
        }
        /// <summary>
        /// Stays null until setWebService is called; while null, sendState returns at once and
        /// refreshState skips sending.
        /// </summary>
        private BaseWebService _webService = null;
		/// <summary>
		/// Store the socket supposed to use the controller.
		/// </summary>
		/// <param name="service">The WS socket.</param>
		public void setWebService(BaseWebService service)
		{
			_webService = service;
		}
        /// <summary>
        /// Retrieve stored web socket.
        /// </summary>
        /// <returns></returns>
        public BaseWebService getWebService()
        {
            return _webService;
        }

        public virtual bool handleActionBase(IJIWebSocketProtocol wsp, Act<JToken> sendAcknowledgement)
        {
            // Stays null for "close" and "cancel", so the acknowledgement callback, when one is
            // given, receives null for those actions.
            JToken ack2Send = null;
            switch (wsp.Id)
            {
                case "refresh":
                    refreshState(false);
                    ack2Send = getWebService().getNotifyJObject(TranslationManager.Default.t("_.refreshed"), BaseWebService.NOTIFY_TYPE.INFO);
                    break;

                case "close":
                    closePage(DialogResult.OK);
                    break;
                case "cancel":
					closePage(DialogResult.Cancel);
					break;

                default:
                    ack2Send = handleAction(wsp);
                    break;
            }
            if (sendAcknowledgement != null)
                sendAcknowledgement(ack2Send);
            return true;
        }

        /// <summary>
        /// The page may be driven from the socket thread, so closing is marshalled to the UI
        /// thread. Only a live page is closed; none is built here.
        /// </summary>
        public virtual void closePage(DialogResult dialogResult)
        {
            VGenericPage view = tryGetLiveView();
            if (view == null)
                return;
            // Invoke waits until the UI thread has run the delegate; DialogResult is set before
            // Close so that a modal caller sees OK or Cancel.
            view.Invoke((MethodInvoker)delegate
            {
                view.DialogResult = dialogResult;
                view.Close();

            });
        }
        public virtual void refreshState(bool force = false)
        {
            if (!initialized || force)
            {
                // Clearing the flag first means that if initialize throws, the flag stays false
                // and the next refreshState tries again.
                initialized = false;// Force recalculate the config.
                this.initialize();
                initialized = true;
            }
            this.refresh();
            if (getWebService() != null)
                sendState();
        }

        public virtual void sendState()//Send state to the web client
        {
            var ws = getWebService();
            if (ws == null)
                return;
            // The message has the form {"id": config id, "type": "REFRESHED", "data": controller
            // state}, with the enum's name used as the type text.
            JObject data = new JObject();
            data["id"] = getConfigId();
            data["type"] = IJIWebSocketProtocol.RType.REFRESHED.ToString();
            JObject state = this.getControllerState();
            data["data"] = state;
            ws.SendText(data.ToString());
        }

    }
}
