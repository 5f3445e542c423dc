// Stand-in for the HID device list of a machine with SM3 devices attached: a HidSharp DeviceList
// that lists the stand-in devices added to it.
using System.Collections.Generic;
using HidSharp;

namespace SM3StandIn
{
    public class StandInDeviceList : DeviceList
    {
        private readonly List<Device> m_devices = new List<Device>();

        public void add(StandInDevice device)
        {
            lock (m_devices)
            {
                m_devices.Add(device);
            }
        }

        public override IEnumerable<Device> GetAllDevices()
        {
            lock (m_devices)
            {
                return m_devices.ToArray();
            }
        }

        public override bool AreDriversBeingInstalled
        {
            get { return false; }
        }
    }
}
