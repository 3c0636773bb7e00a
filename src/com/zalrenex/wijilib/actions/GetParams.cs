/*
 * Parameters for GetParamsAction with three flags set once in the constructor: Multipart,
 * GetEchoFilter and GetFakeEchoFilter. The shared instance turns Multipart off and both filter
 * flags on.
 */
using System;
using com.zalrenex.wijilib.actions.impl;
namespace com.zalrenex.wijilib.actions 
{
    public class GetParams : BaseActionParameters {
        public static readonly GetParams instance = new GetParams(false, true, true);
        override public Type getActionType() {
            return typeof(GetParamsAction);
        }

        override public IExtendedAction getNewAction() {
            return new GetParamsAction();
        }

        private bool _multipart;
        private bool _getEchoFilter;
        private bool _getFakeEchoFilter;

        public GetParams(bool multipart, bool getEchoFilter, bool getFakeEchoFilter) {
            _multipart = multipart;
            _getEchoFilter = getEchoFilter;
            _getFakeEchoFilter = getFakeEchoFilter;
        }

        public bool Multipart {
            get { return _multipart; }
        }

		public bool GetEchoFilter {
			get { return _getEchoFilter; }
		}

		public bool GetFakeEchoFilter {
			get { return _getFakeEchoFilter; }
		}
    }
}
