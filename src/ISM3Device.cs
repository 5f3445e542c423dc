namespace seldelio.sm3
{
	using OnlineMode = seldelio.sm3.onlinemode.OnlineMode;
	using OnlineModeCallback = seldelio.sm3.onlinemode.OnlineModeCallback;
	using ParameterMode = seldelio.sm3.parametermode.ParameterMode;
	using DeviceType = seldelio.sm3.productionmode.DeviceType;
	using PartitionType = seldelio.sm3.productionmode.PartitionType;
	using ProductionMode = seldelio.sm3.productionmode.ProductionMode;

	/// <summary>
	/// An SM3 device found by its USB serial number (see SM3DeviceManager).
	/// </summary>
	public interface ISM3Device
	{
		OnlineMode enterOnlineMode(System.TimeSpan interval, OnlineModeCallback callBack);

		ParameterMode enterParameterMode();

		ProductionMode enterProductionMode(string password);

		void exitOnlineMode();

		void exitParameterMode();

		void exitProductionMode();

		string getSerialNumber();

		/// <summary>
		/// Resets the device and returns the new object for it; this one stays closed.
		/// </summary>
		ISM3Device reset();

		DeviceType getDeviceType();

		void writeFirmware(byte[] firmwareData);

		void close();

		bool isConnected();

		byte[] readPartition(PartitionType partitionType, int length);

		int writePartition(PartitionType partitionType, byte[] data);
	}
}
