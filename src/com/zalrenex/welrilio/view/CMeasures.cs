/*
 * Measures controller that holds the sensor-measures view given to its constructor, or null from
 * the parameterless one, and returns it from getView.
 */
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.binary;

namespace com.zalrenex.welrilio.view {
	public class CMeasures : ICMeasures {
		private IVSensorMeasures _view;


		public CMeasures() {
		}

		public CMeasures(IVSensorMeasures view) {
			_view = view;
		}

		public void clearMeasures() {
		}

		public bool addFile(MemoryFile file) {
			return true;
		}

		public bool hasSomethingToShow() {
			return true;
		}

		public IVSensorMeasures getView() {
			return _view;
		}
	}
}
