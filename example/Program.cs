using System;
using System.Text;
using seldelio.sm3;
using seldelio.sm3.productionmode;
using SM3StandIn;

namespace seldelio.sm3.example
{
    /// <summary>
    /// dotnet run --project example -- [--simulated] SERIAL
    /// Finds the SM3 of that USB serial number and shows what it holds. With --simulated, a
    /// stand-in device of that serial number is put into the device list first.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool simulated = args.Length > 0 && args[0] == "--simulated";
            int next = simulated ? 1 : 0;
            if (args.Length <= next)
            {
                Console.Error.WriteLine("usage: example [--simulated] SERIAL");
                return 2;
            }
            string serial = args[next];
            if (simulated)
            {
                StandInDeviceList deviceList = new StandInDeviceList();
                deviceList.add(new StandInDevice(serial, DeviceType.ANALOG, "01.02"));
                SM3DeviceManager.setDeviceList(deviceList);
            }

            ISM3Device device = SM3DeviceManager.getDeviceByUSBSerialNumber(serial);
            if (device == null)
            {
                Console.Error.WriteLine("no SM3 with USB serial number " + serial);
                return 1;
            }
            try
            {
                Console.WriteLine("serial number: " + device.getSerialNumber());
                Console.WriteLine("device type:   " + device.getDeviceType());
                byte[] header = device.readPartition(PartitionType.USER_SETTINGS, 8);
                Console.WriteLine("user settings partition starts: " + BitConverter.ToString(header));
            }
            finally
            {
                device.close();
            }
            return 0;
        }
    }
}
