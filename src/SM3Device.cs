namespace seldelio.sm3
{
	using HidSharp;

	/// <summary>
	/// An SM3 reached through a USB HID device.
	/// </summary>
	public class SM3Device : AbstractSM3Device
	{
		private readonly HidDevice m_hidDevice;
		private HidStream m_stream;

		internal SM3Device(HidDevice hidDevice)
		{
			this.m_hidDevice = hidDevice;
			this.m_usbSerialNumber = hidDevice.GetSerialNumber();
			this.inputReportLen = hidDevice.GetMaxInputReportLength();
			this.outputReportLen = hidDevice.GetMaxOutputReportLength();
		}

		public override void open()
		{
			if (!this.closed)
				return;
			this.m_stream = this.m_hidDevice.Open();
			base.open();
		}

		public override void close()
		{
			base.close();
			SM3DeviceManager.removeDevice(this);
			if (this.m_stream != null)
			{
				this.m_stream.Close();
			}
		}

		/// <summary>
		/// Reads one input report; 0 when none came before the stream's read timeout.
		/// </summary>
		protected override int readFromDevice(byte[] data, int len)
		{
			try
			{
				return this.m_stream.Read(data, 0, len);
			}
			catch (System.TimeoutException)
			{
				return 0;
			}
		}

		protected override int writeToDevice(byte[] data, int len)
		{
			this.m_stream.Write(data, 0, len);
			return len;
		}
	}
}
