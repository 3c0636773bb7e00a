// IDeviceState is the name some callers use for the device state; IJIDeviceState holds it.
global using IDeviceState = com.zalrenex.welrilio.model.IJIDeviceState;
