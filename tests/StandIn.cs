using System;
using seldelio.sm3.productionmode;
using SM3StandIn;

namespace seldelio.sm3.Tests
{
    /// <summary>
    /// The stand-in device list that SM3DeviceManager searches in every test; each test adds
    /// devices of its own serial numbers.
    /// </summary>
    internal static class StandIn
    {
        private static readonly StandInDeviceList s_deviceList = createDeviceList();

        private static StandInDeviceList createDeviceList()
        {
            StandInDeviceList deviceList = new StandInDeviceList();
            SM3DeviceManager.setDeviceList(deviceList);
            return deviceList;
        }

        public static StandInDevice add(DeviceType deviceType = DeviceType.ANALOG, string softwareVersion = "01.02")
        {
            StandInDevice device = new StandInDevice(Guid.NewGuid().ToString("N"), deviceType, softwareVersion);
            s_deviceList.add(device);
            return device;
        }

        /// <summary>
        /// A new stand-in device, opened through SM3DeviceManager.
        /// </summary>
        public static ISM3Device open(out StandInDevice standIn, DeviceType deviceType = DeviceType.ANALOG)
        {
            standIn = add(deviceType);
            return SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber());
        }
    }
}
