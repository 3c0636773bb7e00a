/*
 * Defines the message envelope sent and received over the websocket connections. Each message
 * carries an id, an acknowledgement id, a configuration id, a kind taken from RType and a Data
 * payload. Data is read through AlwaysStringConverter, so a payload sent as an object, array,
 * number or boolean still lands in the string property as text.
 */
using System;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.view
{
    public class IJIWebSocketProtocol
    {
        /// <summary>
        /// By default Json.NET accepts an enum either by name or by its integer position. If
        /// clients send integers, inserting a member shifts every later member's number.
        /// </summary>
        public enum RType
        {
            NEW_BLOCK, DELETE_BLOCK, BLOCK_HIDE, ACTION, REPLACE, CHANGED, CHANGING, INFO, LANG, MESSAGE_SHOW, MODAL_SHOW, MODAL_HIDE, MESSAGE_HIDE,
            POPUP_SHOW, POPUP_HIDE, CREATE_BLOCK_TEMPLATE, EDIT_BLOCK_TEMPLATE, EDITION_MODE_CANCEL, EDITION_MODE_END, TOOLBAR_ACTION, DB,
            OPEN_EDITABLE_TABLE, CLOSE_EDITABLE_TABLE, GRAPH_REPLACE, GRAPH_UPDATE, GRAPH_UPDATED, GRAPH_DELETE, GRAPH_DELETED, GRAPH_ADD, GRAPH_ADDED, 
            GRAPH_RESTORE, GRAPH_RESTORED, GRAPH_DATAPROCESSING_START, GRAPH_DATAPROCESSING_END, GRAPH_SENDING_START, GRAPH_SENDING_END, EXPORT_OPEN, EXPORT_OPENED, 
            TYPE_ERROR, FILTER_CREATION_OPEN, FILTER_CREATION_OPENED, FILTER_MODIFY_OPEN, FILTER_MODIFY_OPENED, REPLACE_DONE, CHANGED_DONE, CONF_OPEN, ACTION_DONE,
            REFRESHED
        };

        protected string _id;
        protected RType _type;
        protected string _ackId;
        protected string _confId;
        protected string _data;

        public string Id { get { return _id; } set { _id = value; } }
        public string AckId { get { return _ackId; } set { _ackId = value; } }
        public RType Type { get { return _type; } set { _type = value; } }
        public string ConfId { get { return _confId; } set { _confId = value; } }
        /// <summary>
        /// With the converter, a Data payload such as {"a":1} arrives as the text of that object
        /// and 5 arrives as "5", so handlers must parse it again if they need structure.
        /// </summary>
        [JsonConverter(typeof(AlwaysStringConverter))] public string Data { get { return _data; } set { _data = value; } }
    }
}
