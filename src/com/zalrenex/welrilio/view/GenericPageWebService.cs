
/*
 * Serves a generic page over a WebSocket. ACTION messages go to the page controller held by the
 * base class, and every other message type goes to the base handler. When the client sends an ack
 * id, the controller replies through a callback that sends the reply from HandleAck on this
 * connection. On open, the controller refreshes its state, and a password controller also gets a
 * delayed second state push.
 */
using com.zalrenex.wijilib;

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Newtonsoft.Json.Linq;

using WebSockets.Common;

namespace com.zalrenex.welrilio.view
{
    public class GenericPageWebService : BaseWebService
    {
        public GenericPageWebService (Stream stream, TcpClient tcpClient, String header, IWebSocketLogger logger, String opts) : base(stream, tcpClient, header, logger, opts)
        {
        }

        /// <summary>
        /// The cast runs on every access: a controller of another type throws InvalidCastException,
        /// and a null controller yields null, which the ?. in OnConnectionOpened skips.
        /// </summary>
        private ICGenericPageController pageController => (ICGenericPageController)_baseController;

        protected override void OnConnectionOpened ()
        {
            base.OnConnectionOpened();
            this.pageController?.refreshState(true);

            if ((this.pageController as DevicePasswordController) is DevicePasswordController pwdController) {
                ThreadPool.QueueUserWorkItem(_ => {
                    // if we're still asking for the password
                    // on certain cases, the page creation takes longer and the initial state is not set
                    try {
                        const int SS = 400;
                        // The 400 ms wait runs on a pool thread, so the open handler returns at
                        // once. The state is resent only if the controller still has a web service
                        // after the wait.
                        Thread.Sleep(SS);
                        if (pwdController.getWebService() != null)
                            pwdController.sendState();
                    } catch (Exception e) {
                        Trace.TraceWarning("DevicePassword resend state: " + e.Message);
                    }
                });
            }
        }


        protected override bool treatMessage (IJIWebSocketProtocol wsp)
        {
            var OUTER = this;
            bool returnValue;
            switch (wsp.Type) {
                case IJIWebSocketProtocol.RType.ACTION:
                    Act<JToken> ack = null;
                    // Without an ack id the controller gets a null callback and has nothing to
                    // reply through.
                    if (wsp.AckId != null)
                        ack = (response) => {
                            OUTER.Send(HandleAck(wsp, response).ToString());
                        };

                    returnValue = this.pageController.handleActionBase(wsp, ack);
                    break;
                default:
                    returnValue = base.treatMessage(wsp);
                    break;
            }

            return returnValue;
        }

        public JObject HandleAck (IJIWebSocketProtocol wsp, JToken response)
        {
            var jbasemsg = new JObject();
            JsonUtilities.updateJPropertyString(jbasemsg, "id", wsp.Id);
            JsonUtilities.updateJPropertyString(jbasemsg, "ackId", wsp.AckId);
            // From treatMessage only ACTION arrives here, so the type is ACTION_DONE. An object
            // response is merged at top level, so its same-named keys can replace id, ackId or
            // type. Any other token, such as true, goes under data:
            // {"id":..,"ackId":..,"type":"ACTION_DONE","data":true}.
            JsonUtilities.updateJPropertyString(jbasemsg, "type", (wsp.Type == IJIWebSocketProtocol.RType.ACTION ? IJIWebSocketProtocol.RType.ACTION_DONE : IJIWebSocketProtocol.RType.TYPE_ERROR).ToString());

            if (response is JObject jobj) {
                jbasemsg.Merge(jobj);
            } else {
                jbasemsg["data"] = response;
            }

            return jbasemsg;
        }

        #region interface fo Controller
        internal string askConfigId ()
        {
            return this._configId;
        }
       
        #endregion
    }
}
