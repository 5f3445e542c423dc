namespace seldelio.sm3
{
	using System.Collections.Generic;
	using HidSharp;

	/// <summary>
	/// Finds SM3 devices by their USB serial number and keeps each one open until it is removed.
	/// Thread-safe.
	/// </summary>
	public static class SM3DeviceManager
	{
		private static readonly object s_lock = new object();
		private static readonly object s_openLock = new object();
		private static readonly Dictionary<string, ISM3Device> s_devices = new Dictionary<string, ISM3Device>();
		private static DeviceList s_deviceList;

		/// <summary>
		/// The HID device list that getDeviceByUSBSerialNumber searches; null means
		/// DeviceList.Local, the default.
		/// </summary>
		public static void setDeviceList(DeviceList deviceList)
		{
			lock (s_lock)
			{
				s_deviceList = deviceList;
			}
		}

		/// <summary>
		/// Returns the registered device of that serial number, or else opens the HID device that
		/// has it and registers it. Null when no HID device has that serial number.
		/// </summary>
		public static ISM3Device getDeviceByUSBSerialNumber(string serial)
		{
			// A device is opened outside the registry lock: a device that fails to open closes
			// itself, and its threads remove it from the registry, which close waits for.
			lock (s_openLock)
			{
				DeviceList deviceList;
				lock (s_lock)
				{
					ISM3Device device;
					if (s_devices.TryGetValue(serial, out device))
						return device;
					deviceList = s_deviceList ?? DeviceList.Local;
				}
				foreach (HidDevice hidDevice in deviceList.GetHidDevices())
				{
					string hidSerial;
					try
					{
						hidSerial = hidDevice.GetSerialNumber();
					}
					catch (System.Exception)
					{
						// a device whose serial can't be read is not ours
						continue;
					}
					if (serial.Equals(hidSerial))
					{
						SM3Device newDevice = new SM3Device(hidDevice);
						newDevice.open();
						lock (s_lock)
						{
							s_devices[serial] = newDevice;
						}
						return newDevice;
					}
				}
				return null;
			}
		}

		public static void removeDevice(string serial)
		{
			lock (s_lock)
			{
				s_devices.Remove(serial);
			}
		}

		/// <summary>
		/// Removes the device only if it is the one registered under its serial number.
		/// </summary>
		public static void removeDevice(ISM3Device device)
		{
			lock (s_lock)
			{
				ISM3Device registered;
				if (s_devices.TryGetValue(device.getSerialNumber(), out registered) && object.ReferenceEquals(registered, device))
					s_devices.Remove(device.getSerialNumber());
			}
		}
	}
}
