/*
 * Carries a graph view over a WebSocket. JSON requests are parsed into GraphProtocol objects and
 * dispatched to the graph controller. The controller pushes results back as JSON through SendGraph
 * or as packed doubles through SendGraphDatas. A request with an ack id is answered with a
 * HandleGraphAckId reply, sent either here after dispatch or by the controller through the Ack
 * callback. Connected is true between open and close, and opening asks the controller for a graph
 * refresh.
 */
using com.zalrenex.welrilio.model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using WebSockets.Common;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view
{
    public class GraphWebService : BaseWebService
    {
        /// <summary>
        /// Never assigned, so it holds default(RType); messages of that type are refused with false
        /// before any parsing.
        /// </summary>
        private static readonly IJIWebSocketProtocol.RType DEFAULT_TYPE;

        private bool _connected;

        public GraphWebService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger, string opts) : base(stream, tcpClient, header, logger, opts)
        {
        }

        private ICGraphWindow graphController => ((ICGraphWindow)_baseController);

        public bool Connected
        {
            get { return _connected; }
        }

        protected override void OnConnectionClose(byte[] payload)
        {
            base.OnConnectionClose(payload);

            _connected = false;
        }

        public string getGraphId()
        {
            // Removes every occurrence of "_GRAPH_", so a config id of "_GRAPH_7" gives "7".
            return _configId.Replace("_GRAPH_", "");
        }

        protected override void OnConnectionOpened()
        {
            base.OnConnectionOpened();
            _connected = true;
            graphController?.RefreshGraphAsync(true, null);
        }

        protected override bool treatMessage(IJIWebSocketProtocol wsp)
        {
            var OUTER = this;
            bool returnValue = true;
            bool ackDelegated = false;

            // Passed to the filter and restore handlers so they can send the reply themselves;
            // status becomes isSuccessful.
            void Ack(bool status)
            {
                OUTER.Send(HandleGraphAckId(wsp, status).ToString());
            };

            if (wsp.Type.Equals(DEFAULT_TYPE))
            {
                returnValue = false;
            } else if (wsp.Data != null)
            {
                // Data is itself a JSON string holding the GraphProtocol fields. A message missing
                // the fields its case checks skips the controller and keeps returnValue true.
                GraphProtocol graphProtocol = JsonConvert.DeserializeObject<GraphProtocol>(wsp.Data);

                switch (wsp.Type)
                {
                    case IJIWebSocketProtocol.RType.GRAPH_ADD:
                        if (graphProtocol.GraphElement != null && graphProtocol.Data != null)
                        {
                            returnValue = graphController.HandleGraphAdd(graphProtocol);
                        }
                        break;

                    case IJIWebSocketProtocol.RType.GRAPH_UPDATE:
                        if (graphProtocol.Data != null)
                        {
                            returnValue = graphController.HandleGraphUpdate(graphProtocol);
                        }
                        break;

                    case IJIWebSocketProtocol.RType.GRAPH_DELETE:
                        if (graphProtocol.Index != null && graphProtocol.GraphElement != null)
                        {
                            returnValue = graphController.HandleGraphDelete(
                                graphProtocol);
                        }
                        break;

                    case IJIWebSocketProtocol.RType.FILTER_CREATION_OPEN:
                        if (graphProtocol.Index != null)
                        {
                            graphController.HandleFilter((int)graphProtocol.Index, true, Ack);
                            // The controller now owns the reply; the flag stops the generic ack at
                            // the end from sending a second one.
                            ackDelegated = true;
                        }
                        break;
                    
                    case IJIWebSocketProtocol.RType.FILTER_MODIFY_OPEN:
                        if (graphProtocol.Index != null)
                        {
                            graphController.HandleFilter((int)graphProtocol.Index, false, Ack);
                            ackDelegated = true;
                        }
                        break;

                    default:
                        returnValue = base.treatMessage(wsp);
                        break;
                }
            } else
            {
                // Requests without data: restore hands the reply to the controller, while export
                // opening replies with the view's result.
                switch (wsp.Type)
                {
                    case IJIWebSocketProtocol.RType.GRAPH_RESTORE:
                        graphController.HandleGraphRestore(Ack);
                        ackDelegated = true;
                        break;

                    case IJIWebSocketProtocol.RType.EXPORT_OPEN:
                        returnValue = graphController.GetView().OpenExportView();
                        break;

                    default:
                        returnValue = base.treatMessage(wsp);
                        break;
                }
            }

            // Sends the ack for every case that did not hand Ack to the controller, including
            // filter requests without an Index, which report true.
            if (wsp.AckId != null && !ackDelegated)
            {
                Ack(returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Maps each request type to its completed counterpart, so GRAPH_DELETE with status false
        /// gives {"ackId":..,"type":"GRAPH_DELETED","isSuccessful":false}. Any other type is
        /// answered as TYPE_ERROR. Unlike the page ack, no id field is included.
        /// </summary>
        public JObject HandleGraphAckId(IJIWebSocketProtocol wsp, bool status)
        {
            var jbasemsg = new JObject();
            JsonUtilities.updateJPropertyString(jbasemsg, "ackId", wsp.AckId);

            IJIWebSocketProtocol.RType type = wsp.Type;

            switch (type)
            {
                case IJIWebSocketProtocol.RType.GRAPH_ADD:
                    type = IJIWebSocketProtocol.RType.GRAPH_ADDED;
                    break;
                case IJIWebSocketProtocol.RType.GRAPH_UPDATE:
                    type = IJIWebSocketProtocol.RType.GRAPH_UPDATED;
                    break;
                case IJIWebSocketProtocol.RType.GRAPH_DELETE:
                    type = IJIWebSocketProtocol.RType.GRAPH_DELETED;
                    break;
                case IJIWebSocketProtocol.RType.GRAPH_RESTORE:
                    type = IJIWebSocketProtocol.RType.GRAPH_RESTORED;
                    break;
                case IJIWebSocketProtocol.RType.EXPORT_OPEN:
                    type = IJIWebSocketProtocol.RType.EXPORT_OPENED;
                    break;
                case IJIWebSocketProtocol.RType.FILTER_CREATION_OPEN:
                    type = IJIWebSocketProtocol.RType.FILTER_CREATION_OPENED;
                    break;
                case IJIWebSocketProtocol.RType.FILTER_MODIFY_OPEN:
                    type = IJIWebSocketProtocol.RType.FILTER_MODIFY_OPENED;
                    break;
                default:
                    type = IJIWebSocketProtocol.RType.TYPE_ERROR;
                    break;
            }

            JsonUtilities.updateJPropertyString(jbasemsg, "type", type.ToString());

            jbasemsg["isSuccessful"] = status;

            return jbasemsg;
        }

        public void SendGraph(JObject data)
        {
            Send(data.ToString());
        }

        /// <summary>
        /// Copies the eight bytes from BitConverter.GetBytes into value at offset. These follow the
        /// machine's byte order, which is little-endian on x86 and x64. An offset beyond Length - 8
        /// throws IndexOutOfRangeException.
        /// </summary>
        void float64ToByteArrayLittleEndian(ref Byte[] value, Double floatValue, int offset)
        {
            byte[] immediateValue = BitConverter.GetBytes(floatValue);
            for (int i = 0; i < immediateValue.Length; i++)
            {
                value[offset+i] = immediateValue[i];
            }
        }

        /// <summary>
        /// Packs all series into one message of doubles: a flag, then for each key and each of its
        /// lists the key, the list's count minus one, and every value of the list. The buffer fits
        /// exactly when segmentsCount is the number of lists and datasCount is the sum of each
        /// list's count minus one. Counts too small throw, and counts too large leave trailing
        /// zeros.
        /// </summary>
        public void SendGraphDatas(Dictionary<int, List<List<double>>> datas, bool update, int datasCount, int segmentsCount)
        {
            Byte[] message = new byte[8 * (1 + 3 * segmentsCount + datasCount)]; // segmentsCount + 2 * segmentsCount + datasCount, 8

            // if this is an update or a new graph
            this.float64ToByteArrayLittleEndian(ref message, update ? 1 : 0, 0); // 1 = update, 0 = new graph
            // index counts doubles written; slot 0 holds the flag, so the first list starts at
            // byte 8.
            int index = 1;
            // Example: datas {3: [[x, y1, y2]]} with segmentsCount 1 and datasCount 2 gives 48
            // bytes holding flag, 3, 2, x, y1, y2.
            foreach (int key in datas.Keys)
            {
                for (int i = 0; i < datas[key].Count; i++)
                {
                    // key
                    this.float64ToByteArrayLittleEndian(ref message, key, 8 * index);
                    index++;

                    // Nb Y
                    this.float64ToByteArrayLittleEndian(ref message, datas[key][i].Count - 1, 8 * index);
                    index++;

                    // ListOfY
                    for (int j = 0; j < datas[key][i].Count; j++)
                    {
                        this.float64ToByteArrayLittleEndian(ref message, datas[key][i][j], 8 * index);
                        index++;
                    }
                }
            }

            Send(message);
        }
    }
}
