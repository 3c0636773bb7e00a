// IDevice is the name some callers use for the device model; IJIDevice holds it.
global using IDevice = com.zalrenex.welrilio.model.IJIDevice;
