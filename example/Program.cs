using System;
using System.Threading;
using seldelio.sm3;
using seldelio.sm3.onlinemode;
using seldelio.sm3.parametermode;
using seldelio.sm3.productionmode;
using SM3StandIn;

namespace seldelio.sm3.example
{
    /// <summary>
    /// dotnet run --project example -- [--simulated] SERIAL [PASSWORD]
    /// Finds the SM3 of that USB serial number and shows what it holds: its user settings,
    /// measurements and a few online values, and with the production password a few
    /// production-mode values. With --simulated, a stand-in device of that serial number (whose
    /// password is "factory") is put into the device list first.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool simulated = args.Length > 0 && args[0] == "--simulated";
            // next is the index of the serial argument; for "--simulated ABC factory", next is 1,
            // serial is ABC and the password is args[2].
            int next = simulated ? 1 : 0;
            if (args.Length <= next)
            {
                Console.Error.WriteLine("usage: example [--simulated] SERIAL [PASSWORD]");
                return 2;
            }
            string serial = args[next];
            if (simulated)
            {
                StandInDeviceList deviceList = new StandInDeviceList();
                deviceList.add(new StandInDevice(serial, DeviceType.ANALOG, "01.02"));
                // Must run before the lookup below, which searches the device list set here.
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
                // BitConverter.ToString prints the 8 bytes as dash-separated hex pairs.
                byte[] header = device.readPartition(PartitionType.USER_SETTINGS, 8);
                Console.WriteLine("user settings partition starts: " + BitConverter.ToString(header));

                ParameterMode parameterMode = device.enterParameterMode();
                Console.WriteLine(parameterMode.readUserSettings());
                Console.WriteLine(parameterMode.readMeasurements());
                device.exitParameterMode();

                int values = 0;
                // The callback runs on the polling thread, so the count is raised with
                // Interlocked.
                device.enterOnlineMode(TimeSpan.FromMilliseconds(200), delegate (string xml, OnlineModeErrorCode errorCode) {
                    Console.WriteLine("online (" + errorCode + "): " + xml);
                    Interlocked.Increment(ref values);
                });
                // Counts every callback, including those that carry an error code and null XML.
                while (values < 3)
                    Thread.Sleep(50);
                device.exitOnlineMode();

                // The production mode is skipped when no argument follows the serial.
                if (args.Length > next + 1)
                {
                    ProductionMode productionMode = device.enterProductionMode(args[next + 1]);
                    Console.WriteLine("software version: " + productionMode.getSoftwareVersion());
                    Console.WriteLine("battery voltage:  " + productionMode.getBatteryVoltage());
                    Console.WriteLine("battery charging: " + productionMode.isBatteryCharging());
                    Console.WriteLine("display contrast: " + productionMode.getDisplayContrast());
                    Console.WriteLine("display value 1:  " + string.Join(" ", productionMode.getDisplayValue(1)));
                    Console.WriteLine("serial (factory): " + productionMode.getSerialNumber());
                    device.exitProductionMode();
                }
            }
            finally
            {
                // For an SM3Device, close also removes it from SM3DeviceManager's registry.
                device.close();
            }
            return 0;
        }
    }
}
