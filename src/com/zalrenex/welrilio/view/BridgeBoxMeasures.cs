/*
 * Keeps the bridge box controller passed to setController in a private field.
 */
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
	internal class BridgeBoxMeasures : ICBridgeBoxMeasures
	{
		private ICBridgeBox _device; 

		public void setController(ICBridgeBox device)
		{
			_device = device;
		}
	}
}
