/*
 * Holds what a parameter read returned: a single message, an optional array of message parts and
 * the two filter byte arrays. getDevice, getUs and getCalcul pick parts 0, 1 and 2 of the
 * multipart array by position. Each returns null when the array is null or too short.
 */
namespace com.zalrenex.wijilib.actions 
{
    public class GetParamsResult {
        private byte[] _message;
        private byte[][] _multipartMessages;

        private byte[] _echoFilter;
        private byte[] _fakeEchoFilter;

        public GetParamsResult(byte[] message, byte[][] multipartMessages, byte[] echoFilter, byte[] fakeEchoFilter) {
            _multipartMessages = multipartMessages;
            _message = message;
            _echoFilter = echoFilter;
            _fakeEchoFilter = fakeEchoFilter;
        }

        public byte[] getMessage() {
            return _message;
        }

		public byte[] getEchoFilter() {
			return _echoFilter;
		}

		public byte[] getFakeEchoFilter() {
			return _fakeEchoFilter;
		}

        public byte[][] getMultipartMessage() {
            return _multipartMessages;
        }

        /// <summary>
        /// For example, with only two parts, getDevice and getUs return arrays while getCalcul
        /// returns null.
        /// </summary>
        public byte[] getDevice() {
            if (_multipartMessages != null && _multipartMessages.Length > 0) {
                return _multipartMessages[0];
            }
            return null;
        }

        public byte[] getUs() {
            if (_multipartMessages != null && _multipartMessages.Length > 1) {
                return _multipartMessages[1];
            }
            return null;
        }

        public byte[] getCalcul() {
            if (_multipartMessages != null && _multipartMessages.Length > 2) {
                return _multipartMessages[2];
            }
            return null;
        }
    }
}
