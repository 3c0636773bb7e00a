/*
 * Shape of a graph request's JSON payload; the nullable members let GraphWebService tell which
 * fields were sent.
 */
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.view
{
    public class GraphProtocol
    {
        [JsonConverter(typeof(AlwaysStringConverter))]
        public string Data { get; set; }
        public string DataName { get; set; }

        public GraphElementType? GraphElement { get; set; }

        public int? Index { get; set; }

        public enum GraphElementType
        {
            GENERAL,
            INFOS,
            AXIS
        }
    }
}
