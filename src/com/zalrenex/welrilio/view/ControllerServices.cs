/*
 * Process-wide registry, reached through the static instance, that creates page and window
 * controllers on first request and tracks open devices, graph windows, generic page controllers
 * and web sockets by string key. registerWebSocket ties these together: it stores a socket under
 * its name and, based on the socket's type, wires it both ways to the matching device, device
 * state, start window, graph window or page controller, creating the window or page controller
 * when needed. Devices are added, replaced and removed through addAvailableDevice and
 * removeAvailableDevice, which disconnect connected, non-loaded devices and dispose their
 * controllers. Only the start window, graph and page-controller lookups lock on the instance; the
 * other maps and lazy fields are used without a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.binary;
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view {
	public class ControllerServices  {
		private ICSimpleWaitingBox _cSimpleWaitingBox;
		private ICSensorChoice _cSensorChoice;
		private ICExport _cExport;
		private ICMeasures _cMeasures;
		private ICCalibrate _cCalibrate;
		private ICStartWindow _cStartWindow;
		/// <summary>
		/// Key into _openDevices; it may name a device not in the map, in which case
		/// getActiveDevice returns null.
		/// </summary>
		protected string _activeDeviceId;
		private ICSensorTroubleShoot _cSensorTroubleShoot;

		protected Dictionary<string, CGraphWindow> _openedGraphs = new Dictionary<string, CGraphWindow>();
		protected Dictionary<string, CDevice> _openDevices = new Dictionary<string, CDevice>();
		/// <summary>
		/// Sockets by registration name; registering the same name again replaces the entry after a
		/// console message.
		/// </summary>
		protected Dictionary<string, BaseWebService> _openDevicesSockets = new Dictionary<string, BaseWebService>();
		private readonly Dictionary<string, ICGenericPageController> _pageControllers = new Dictionary<string, ICGenericPageController>();

		/// <summary>
		/// Created when the class is first used, and also the lock object for the locked methods.
		/// </summary>
		private static ControllerServices _instance = new ControllerServices();

		public static ControllerServices getInstance() {
			return _instance;
		}


		/// <summary>
		/// Created on the first call and reused afterwards, with no lock, unlike GetStartWindow.
		/// </summary>
		public ICSimpleWaitingBox GetSimpleWaitingBox() {
			if(_cSimpleWaitingBox == null) { 
				_cSimpleWaitingBox = new ActionWaitingBoxController();
			}
			return _cSimpleWaitingBox;
		}

		public ICSensorChoice GetSensorChoice() {
			if(_cSensorChoice == null) { 
				_cSensorChoice = new CSensorChoice();
			}
			return _cSensorChoice;
		}

		public ICExport GetExport() {
			if(_cExport == null) { 
				_cExport = new CExport();
			}
			return _cExport;			
		}
		
		public ICMeasures GetMeasures() {
			if(_cMeasures == null) { 
				_cMeasures = new CMeasures();
			}
			return _cMeasures;			
		}

		public ICCalibrate GetCalibrate() {
			if(_cCalibrate == null) { 
				_cCalibrate = new CCalibrate();
			}
			return _cCalibrate;			
		}


		public ICStartWindow GetStartWindow() {
			lock(_instance) { 
				if(_cStartWindow == null) { 
					_cStartWindow = new CStartWindow();
				}
			}
			return _cStartWindow;			
		}

		public void RemoveOpenedGraph(string graphId) {
			lock(_instance) {
				_openedGraphs.Remove(graphId);
			}
		}

		/// <summary>
		/// A known id returns the existing window. An unknown id creates and registers one with
		/// that id. A null or blank id always creates a new window, registered under the GraphId it
		/// gets from the parameterless constructor, and Add throws if that id is already in the
		/// map.
		/// </summary>
		public CGraphWindow GetGraphWindow(string graphId) {
			lock(_instance) { 
				if(string.IsNullOrWhiteSpace(graphId) || !_openedGraphs.TryGetValue(graphId, out var cGraphWindow)) {
					cGraphWindow = string.IsNullOrWhiteSpace(graphId)
						? new CGraphWindow()
						: new CGraphWindow(graphId); 

					_openedGraphs.Add(cGraphWindow.GraphId, cGraphWindow);
				}
 
				return cGraphWindow;
			}
		}

		/// <summary>
		/// Values come out in dictionary enumeration order, which is the same order Keys.CopyTo
		/// uses in clearOpenDevices.
		/// </summary>
		public CDevice[] getOpenedDevices() {
			CDevice[] devices = new CDevice[_openDevices.Count];
			int i = 0;
			foreach(KeyValuePair<string, CDevice> pair in _openDevices) {
				devices[i++] = pair.Value;
			}
			return devices;
		}

		/// <summary>
		/// Returns the id the device reports through getDeviceId, not _activeDeviceId itself.
		/// </summary>
		public string getActiveDeviceSn() {
			if(_activeDeviceId == null) {
				return null;
			}
			CDevice device = getActiveDevice();
			if(device == null) {
				return null;
			}
			return device.getDeviceId();
		}

		public CDevice getActiveDevice() {
			// An empty id is treated like null. A missing key throws KeyNotFoundException, and the
			// empty catch turns that into a null result.
			if(!string.IsNullOrEmpty(_activeDeviceId)) { 
				try {
					return _openDevices[_activeDeviceId];
				} catch { }
			}
			return null;
		}

		public CDevice getDevice(string deviceId, bool create) {
			// Dictionary rejects null keys, so null is mapped to the empty-string key, and null
			// and empty ids reach the same entry.
			if(deviceId == null) {
				deviceId = string.Empty;
			}
			
			_openDevices.TryGetValue(deviceId, out CDevice result);

			// With create set, a missing id gets a new web device registered under it, so later
			// calls return that same instance.
			if(create && result == null) { 
				result = new CDeviceWeb(deviceId);
				addAvailableDevice(deviceId, result);
			}
			return result;
		}

		/// <summary>
		/// The id is stored even if no device has it yet; show only displays a device that is
		/// already registered.
		/// </summary>
		public void setActiveDevice(string id, bool show) {
			if(id == null)
				_activeDeviceId = null;
			else {
				_activeDeviceId = id;

				if(show) {
					CDevice device = getDevice(id, false);
					if(device != null) {
						device.ShowView();
					}
				}
			}
		}
		
		public void setActiveDevice(string id) {
			setActiveDevice(id, true);
		}
		
		/// <summary>
		/// Returns the first device, in dictionary order, that has a model, has a device and is not
		/// a loaded one, or null if none qualifies.
		/// </summary>
		public CDevice getFirstConnectedDevice() {
			foreach(KeyValuePair<string, CDevice> pair in _openDevices) {
				CDevice device = pair.Value;
				if(device != null) { 
					if(device.getDeviceModel() != null) { 
						if(device.hasDevice()) { 
							if(!device.isLoadedDevice())
								return pair.Value;
						}
					}
				}
			}
			return null;
		}
	
		/// <summary>
		/// A null id or controller is ignored. If another controller with a different unique view
		/// id sits under the same id, it is removed first, which may disconnect, hide and dispose
		/// it. A matching view id just overwrites the entry without disposal.
		/// </summary>
		public void addAvailableDevice(string id, CDevice controller) {
			if(id != null && controller != null) { 
				CDevice old = getDevice(id, false);
				if(old != null && old.getUniqueViewId() != controller.getUniqueViewId()) {
					removeAvailableDevice(id);
				}
				_openDevices[id] = controller;
			}
		}

		public void removeAvailableDevice(string id) {
			CDevice device = getDevice(id, false);
			if(device != null) { 
				// Any exception here is only logged as a warning; if it is thrown before Remove,
				// the entry stays in the map.
				try { 
					if(device.getDeviceModel() != null && device.hasDevice()) { 
						if(!device.isLoadedDevice())
							CommunicationManager.Instance.DisconnectDevice(device.getDeviceId());
					}
					_openDevices.Remove(id);
					device.HideView();
					device.Dispose();
				} catch(Exception e) { 
					System.Diagnostics.Trace.TraceWarning("Problem removing device " + id + " : " + e);
				}
			}
		}

		public void clearOpenDevices(bool onlyConnectedOnes) {
			// Keys and values are copied before the loop because removeAvailableDevice changes
			// _openDevices; both copies follow the same order, so ids[i] is the key of devices[i].
			string[] ids = new string[_openDevices.Count];
			_openDevices.Keys.CopyTo(ids, 0);
			CDevice[] devices = getOpenedDevices();
			for(int i = 0; i < devices.Length; i++) {
				CDevice device = devices[i];
				if(device != null) {
					if(device.getDeviceModel() != null && device.hasDevice()) { 
						if(!device.isLoadedDevice()) {
							removeAvailableDevice(ids[i]);
						}
					}
				}
			}
		}
		
		public void registerWebSocket(string name, BaseWebService service) {
			if(name == null)
				return;


			if(_openDevicesSockets.ContainsKey(name)) { 
				string msg = "Duplicate socket for " + name;
				System.Console.WriteLine(msg);
			}
			_openDevicesSockets[name] = service;

			// Only the first matching branch runs. A web device under this name is paired only if
			// the service is an IjiWebSocketService; otherwise the remaining type checks run on
			// the service alone.
			if(getDevice(name, false) is CDeviceWeb device && service is IjiWebSocketService wsService) { 
				device.setWebService(wsService);
				service.setController(device);
			} else if(service is DeviceStateWSService serviceDeviceState) { 
				CDeviceState state = CDeviceState.getInstance(name, false);
				// A null state skips setWebService, but setController is still called, with null.
				state?.setWebService(serviceDeviceState);
				service.setController(state);
			} else if(service is HomeWebService homeWsService) { 
				ICStartWindow startWindow = GetStartWindow();
				startWindow?.setWebService(homeWsService);
				service.setController(startWindow);
			} else if(service is GraphWebService graphWebService) { 
				// The lookup creates the graph window if its id is unknown or blank.
				ICGraphWindow controller = GetGraphWindow(graphWebService.getGraphId());
				controller?.setWebService(graphWebService);
				service.setController(controller);
			} else if(service is GenericPageWebService genericPageService) { 
				ICGenericPageController controller = GetGenericPageController(genericPageService.askConfigId());
				controller?.setWebService(genericPageService);
				service.setController(controller);
			}
		}

		public BaseWebService getDeviceSocket(string name) {
			// TryGetValue throws ArgumentNullException on a null name, whereas registerWebSocket
			// ignores one.
			_openDevicesSockets.TryGetValue(name, out BaseWebService result);
			return result;
		}

		public void removeWebSocket(string name) {
			_openDevicesSockets.Remove(name);
		}
		
		public ICSensorTroubleShoot GetTroubleShoot() {
			if(_cSensorTroubleShoot == null) { 
				_cSensorTroubleShoot = new CSensorTroubleShoot();
			}
			return _cSensorTroubleShoot;
		}

		public ApplicationController getApplication() {
			return ViewServices.getInstance().GetApplication().getController();
		}
		
		/// <summary>
		/// Each of the four known ids gets one controller, created on first request and cached. Any
		/// other id throws ArgumentException and caches nothing, and a null pageId makes
		/// TryGetValue throw ArgumentNullException.
		/// </summary>
		public ICGenericPageController GetGenericPageController(string pageId) {
			lock(_instance) {
				if(!_pageControllers.TryGetValue(pageId, out ICGenericPageController pageController)) {
					if (pageId == "_FIRMWARE_UPDATE_") {
						pageController = new FirmwareUpdateController();
					}
					else if (pageId == "_DEVICE_PASSWORD_") {
						pageController = new DevicePasswordController();
					}
					else if (pageId == "_REMOTE_CONFIG_") {
						pageController = new RemoteConfigController();
					}
					else if (pageId == "_REMOTE_SENSOR_SELECTOR_") {
						pageController = new SensorSelectorController();
					}
					else {
						throw new ArgumentException("Unknown pageId: " + pageId, nameof(pageId));
					}
					_pageControllers.Add(pageId, pageController);
				}

				return pageController;
			}
		}
	}	 
}
