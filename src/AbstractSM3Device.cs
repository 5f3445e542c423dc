/*
 * Implements the host side of a request/reply protocol with an SM3 device over fixed-length
 * reports, and leaves the raw report read and write to subclasses through readFromDevice and
 * writeToDevice. open starts three background threads: one copies report payloads into inStream,
 * one splits that byte stream into frames (2-byte command id, 2-byte length, payload) and passes
 * each frame to the callback registered for its id, and one sends a heartbeat every second.
 * writeCommandWaitForReponse registers such a callback, frames the request into outStream, flushes
 * it as reports and blocks until the reply arrives or 10 seconds pass. Every mode change,
 * partition transfer and query goes through that method. Online and production modes exclude each
 * other, while parameter mode can be active with either. A lost reply or an I/O failure closes the
 * device and removes it from SM3DeviceManager.
 */
namespace seldelio.sm3
{
	using OnlineMode = seldelio.sm3.onlinemode.OnlineMode;
	using OnlineModeCallback = seldelio.sm3.onlinemode.OnlineModeCallback;
	using ParameterMode = seldelio.sm3.parametermode.ParameterMode;
	using DeviceType = seldelio.sm3.productionmode.DeviceType;
	using PartitionType = seldelio.sm3.productionmode.PartitionType;
	using ProductionMode = seldelio.sm3.productionmode.ProductionMode;
	using CommandCallBack = seldelio.sm3.intern.CommandCallBack;
	using Compatibility = seldelio.sm3.intern.Compatibility;
	using RemoteCommand = seldelio.sm3.intern.RemoteCommand;
	using RemoteCommandIDs = seldelio.sm3.intern.RemoteCommandIDs;
	using DeviceParameterIDs = seldelio.sm3.intern.DeviceParameterIDs;

	public abstract class AbstractSM3Device : ISM3Device
	{
		/// <summary>
		/// How long writeCommandWaitForReponse waits for a reply before it treats the device as
		/// disconnected.
		/// </summary>
		private readonly System.TimeSpan COMMAND_TIMEOUT = System.TimeSpan.FromMilliseconds(10000);

		/// <summary>
		/// Written into byte 0 of every outgoing report, so each report carries outputReportLen - 1
		/// bytes of stream data.
		/// </summary>
		protected const int outputReportId = 2;
		/// <summary>
		/// Payload bytes of incoming reports, without their first byte. deviceInputThreadProc fills
		/// it and readInStream drains it, and both lock on the queue itself.
		/// </summary>
		protected System.Collections.Generic.Queue<byte> inStream = new System.Collections.Generic.Queue<byte>();
		/// <summary>
		/// Holds framed outgoing bytes. It is filled and flushed only inside
		/// writeCommandWaitForReponse while that method holds lock(this).
		/// </summary>
		protected System.Collections.Generic.Queue<byte> outStream = new System.Collections.Generic.Queue<byte>();
		/// <summary>
		/// Maps a command id to the callback that receives the next incoming frame with that id, so
		/// only one request per id can wait for a reply at a time.
		/// </summary>
		private System.Collections.Generic.IDictionary<int, CommandCallBack> inCommandCallbacks = new System.Collections.Concurrent.ConcurrentDictionary<int, CommandCallBack>();
		protected string m_softwareVersion;
		protected string m_usbSerialNumber;
		protected bool m_isCompatible;
		protected OnlineMode m_onlineMode;
		protected ParameterMode m_parameterMode;
		protected ProductionMode m_productionMode;
		protected int inputReportLen;
		protected int outputReportLen;
		/// <summary>
		/// Starts true, so every command fails with DeviceDisconnectedException until open
		/// succeeds.
		/// </summary>
		protected bool closed = true;
		protected System.Threading.Thread deviceInputThread;
		protected System.Threading.Thread streamInputThread;
		private System.Threading.Thread connectionCheckThread;
		private string m_lastPassword;

		public AbstractSM3Device()
		{
			// Frames with command id 65535 go to this callback, which does nothing, so they are
			// consumed without effect.
			CommandCallBack noCommandCallback = new CommandCallBack(delegate(RemoteCommand callback_response) {
            });
			this.inCommandCallbacks[65535] = noCommandCallback;
		}

		~AbstractSM3Device()
		{
		}

		public virtual OnlineMode enterOnlineMode(System.TimeSpan interval, OnlineModeCallback callBack)
		{
			this.checkClosed();
			this.checkCompatible();
			// Returns the existing instance, so a second call ignores the new interval and
			// callback.
			if (this.m_onlineMode != null)
				return this.m_onlineMode;
			if (this.m_productionMode != null)
				throw new System.InvalidOperationException("can not switch to online mode when production mode is active");
			this.m_onlineMode = new OnlineMode(this, interval, callBack);
			return this.m_onlineMode;
		}

		public virtual ParameterMode enterParameterMode()
		{
			this.checkClosed();
			this.checkCompatible();
			if (this.m_parameterMode != null)
				return this.m_parameterMode;
			this.m_parameterMode = new ParameterMode(this);
			return this.m_parameterMode;
		}

		public virtual ProductionMode enterProductionMode(string password)
		{
			this.checkClosed();
			this.checkCompatible();
			// An already active production mode is returned as is, even when the password passed
			// now differs.
			if (this.m_productionMode != null)
				return this.m_productionMode;
			if (this.m_onlineMode != null)
				throw new System.InvalidOperationException("can not switch to production mode when online mode is active");
			this.m_productionMode = new ProductionMode(this, password);
			this.m_lastPassword = password;
			return this.m_productionMode;
		}

		public virtual void exitOnlineMode()
		{
			if (this.m_onlineMode == null)
				throw new System.InvalidOperationException("online mode not active");
			// The field is cleared before Dispose runs, so during Dispose the device already
			// reports that no online mode is active.
			OnlineMode tmpMode = this.m_onlineMode;
			this.m_onlineMode = null;
			tmpMode.Dispose();
		}

		public virtual void exitParameterMode()
		{
			if (this.m_parameterMode == null)
				throw new System.InvalidOperationException("parameter mode not active");
			this.m_parameterMode.Dispose();
			this.m_parameterMode = null;
		}

		public virtual void exitProductionMode()
		{
			if (this.m_productionMode == null)
				throw new System.InvalidOperationException("production mode not active");
			this.m_productionMode.Dispose();
			this.m_productionMode = null;
		}

		public virtual string getSerialNumber()
		{
			return this.m_usbSerialNumber;
		}

		public virtual ISM3Device reset()
		{
			this.checkClosed();
			this.checkCompatible();
			RemoteCommand resetMsg = new RemoteCommand(RemoteCommandIDs.COMMAND_RESET);
			// The device must acknowledge the reset before the local side closes its threads.
			this.writeCommandWaitForReponse(resetMsg);
			this.close();
			// Waits 10 seconds for the device to restart, then looks up a device with the same USB
			// serial number and returns that new object in place of this one.
			System.Threading.Thread.Sleep(10000);
			SM3DeviceManager.removeDevice(this.m_usbSerialNumber);
			ISM3Device newDevice = SM3DeviceManager.getDeviceByUSBSerialNumber(this.m_usbSerialNumber);
			if (newDevice == null)
				throw new DeviceDisconnectedException();
			return newDevice;
		}

		public virtual DeviceType getDeviceType()
		{
			this.checkClosed();
			this.checkCompatible();
			RemoteCommand newCommand = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
			newCommand.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_DEVICE_TYPE);
			RemoteCommand response = this.writeCommandWaitForReponse(newCommand);
			// The reply carries the type as an int, which is cast straight to DeviceType.
			return (DeviceType) response.readInt();
		}

		public virtual void writeFirmware(byte[] firmwareData)
		{
			this.writePartition(PartitionType.FIRMWARE, firmwareData);
		}

		public virtual void close()
		{
			// Calling close twice, or before open, does nothing.
			if (this.closed)
				return;
			if (this.m_onlineMode != null)
			{
				try
				{
					this.exitOnlineMode();
				}
				catch (System.InvalidOperationException)
				{
				}
			}
			if (this.m_parameterMode != null)
			{
				try
				{
					this.exitParameterMode();
				}
				catch (System.InvalidOperationException)
				{
				}
			}
			if (this.m_productionMode != null)
			{
				try
				{
					this.exitProductionMode();
				}
				catch (System.InvalidOperationException)
				{
				}
			}
			// Set before the threads are interrupted so that streamInputThreadProc and
			// connectionCheckThreadProc see it and leave their loops. A null deviceInputThread
			// means open never started the threads.
			this.closed = true;
			if (this.deviceInputThread == null)
				return;
			this.deviceInputThread.Interrupt();
			this.deviceInputThread.Join();
			this.streamInputThread.Interrupt();
			this.streamInputThread.Join();
			// close can run on the connection check thread itself, through a failed heartbeat or a
			// lost connection, and a thread that joins itself would never return.
			if (!object.ReferenceEquals(this.connectionCheckThread, System.Threading.Thread.CurrentThread))
			{
				this.connectionCheckThread.Interrupt();
				this.connectionCheckThread.Join();
			}
		}

		public virtual bool isConnected()
		{
			// The base version always reports connected. connectionCheckThreadProc closes the
			// device when this returns false or throws NativeException.
			return true;
		}

		protected virtual void checkClosed()
		{
			if (this.closed)
				throw new DeviceDisconnectedException("Device not connected or not opened");
		}

		protected virtual void checkCompatible()
		{
			if (!this.m_isCompatible)
				throw new DeviceIncompatibleException("Device found: " + this.m_softwareVersion + ", but should be: " + Compatibility.MINIMAL_DEVICE_SOFTWARE_VERSION);
		}

		public byte[] readPartition(PartitionType partitionType, int length)
		{
			// For example, asking for 3000 bytes and getting 1000 back requests 2000 next and
			// writes them at offset 1000. A reply longer than the bytes still wanted makes
			// Array.Copy throw.
			byte[] data = new byte[length];
			int writeOffset = 0;
			// Each reply may hold fewer bytes than asked for, so the remaining length is requested
			// again. A length of 0 sends nothing; an empty reply ends the read, and the bytes it
			// did not bring stay 0.
			while (length > 0)
			{
				RemoteCommand newCommand = new RemoteCommand(RemoteCommandIDs.COMMAND_READ_PARTITION);
				newCommand.writeInt((int) partitionType);
				newCommand.writeInt(length);
				RemoteCommand response = this.writeCommandWaitForReponse(newCommand);
				byte[] responseData = response.getData();
				int responsedataLen = responseData.Length;
				if (responsedataLen == 0)
					break;
				System.Array.Copy(responseData, 0, data, writeOffset, responsedataLen);
				writeOffset += responsedataLen;
				length -= responsedataLen;
			}
			return data;
		}

		public int writePartition(PartitionType partitionType, byte[] data)
		{
			int writeOffset = 0;
			int dataLen = data.Length;
			while (writeOffset < dataLen)
			{
				RemoteCommand newCommand = new RemoteCommand(RemoteCommandIDs.COMMAND_WRITE_PARTITION);
				newCommand.writeInt((int) partitionType);
				// Each request carries at most 1020 data bytes. 2500 bytes, all accepted, go out
				// as 1020, 1020 and 460.
				int writeSize = dataLen - writeOffset;
				if (writeSize > 1020)
					writeSize = 1020;
				for (int i = writeOffset; i < writeSize + writeOffset; i++)
					newCommand.writeByte(data[i]);
				RemoteCommand response = this.writeCommandWaitForReponse(newCommand);
				// The device answers with the number of bytes it took, so a partial write resends
				// the rest next time, and a reply of 0 stops the loop.
				int writtenBytes = response.readInt();
				if (writtenBytes == 0)
					break;
				writeOffset += writtenBytes;
			}
			// A write request with no data follows the chunks, and also goes alone when data is
			// empty. The return value counts only acknowledged bytes.
			RemoteCommand endPacketCommand = new RemoteCommand(RemoteCommandIDs.COMMAND_WRITE_PARTITION);
			endPacketCommand.writeInt((int) partitionType);
			this.writeCommandWaitForReponse(endPacketCommand);
			return writeOffset;
		}

		private void deviceInputThreadProc()
		{
			byte[] recBuffer = new byte[inputReportLen];
			try
			{
				while (true)
				{
					// Byte 0 of each report is skipped. Any exception, including an interrupt from
					// close, ends this thread silently.
					int recLen = this.readFromDevice(recBuffer, inputReportLen);
					if (recLen > 0)
					{
						lock (inStream)
						{
							for (int i = 1; i < recLen; i++)
								inStream.Enqueue(recBuffer[i]);
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
		}

		private int readInStream(byte[] data, int dstOffset, int len)
		{
			int count = 0;
			while (count < len)
			{
				// Polls every millisecond until a byte is queued, so a call blocks until all len
				// bytes have arrived. An interrupt during the sleep throws
				// ThreadInterruptedException, which ends streamInputThreadProc.
				while (inStream.Count < 1)
				{
					System.Threading.Thread.Sleep(1);
				}
				byte recByte;
				lock (inStream)
				{
					recByte = inStream.Dequeue();
					data[dstOffset + count] = recByte;
				}
				count++;
			}
			return len;
		}

		private void streamInputThreadProc()
		{
			try
			{
				while (true)
				{
					if (this.closed)
						return;
					byte[] tmpBuffer = new byte[4];
					this.readInStream(tmpBuffer, 0, 4);
					byte cmdByteLow = tmpBuffer[0];
					byte cmdByteHigh = tmpBuffer[1];
					byte lenByteLow = tmpBuffer[2];
					byte lenByteHigh = tmpBuffer[3];
					// Both fields are little-endian, so bytes 05 01 03 00 give command 0x0105 and
					// a payload length of 3.
					int cmd = (cmdByteHigh << 8) | (cmdByteLow & 0xff);
					int len = (lenByteHigh << 8) | (lenByteLow & 0xff);
					RemoteCommand newCommand = new RemoteCommand(cmd);
					byte[] tmpData = new byte[1];
					for (int i = 0; i < len; i++)
					{
						readInStream(tmpData, 0, 1);
						newCommand.writeByte(tmpData[0]);
					}
					newCommand.complete();
					try
					{
						// The IDictionary indexer throws KeyNotFoundException for an id with no
						// callback, so a frame that nobody is waiting for is dropped.
						CommandCallBack callback = this.inCommandCallbacks[cmd];
						if (callback != null)
							callback(newCommand);
					}
					catch (System.Collections.Generic.KeyNotFoundException)
					{
					}
				}
			}
			catch (System.Threading.ThreadInterruptedException)
			{
			}
		}

		private void writeOutStream(int command, int len, byte[] data, int srcOffset)
		{
			// Builds the same framing that streamInputThreadProc parses: command low byte, command
			// high byte, length low byte, length high byte, then the payload.
			outStream.Enqueue((byte) (command & 0xff));
			outStream.Enqueue((byte) (command >> 8));
			outStream.Enqueue((byte) (len & 0xff));
			outStream.Enqueue((byte) (len >> 8));
			for (int i = 0; i < len; i++)
				outStream.Enqueue(data[i + srcOffset]);
		}

		internal RemoteCommand writeCommandWaitForReponse(RemoteCommand cmd)
		{
			if (this.closed)
				throw new DeviceDisconnectedException();
			try
			{
				// Serializes commands per device, so outStream is used by only one caller at a
				// time and a command id is never registered twice from here.
				lock (this)
				{
					int command = cmd.getCommand();
					int len = cmd.getLength();
					RemoteCommand response = null;
					object syncObject = new object();
					// Runs on the stream input thread. It unregisters itself, hands the reply to
					// the waiting caller and wakes it.
					CommandCallBack callback = new CommandCallBack(delegate(RemoteCommand callback_response) {
						this.inCommandCallbacks.Remove(callback_response.getCommand());
						response = callback_response;
						lock (syncObject)
						{
							System.Threading.Monitor.PulseAll(syncObject);
						}
					});
					// The callback is registered and the request is sent while syncObject is held,
					// and Monitor.Wait releases that lock. A fast reply therefore blocks in the
					// callback until the caller is waiting, and its pulse cannot be lost.
					lock (syncObject)
					{
						this.inCommandCallbacks.Add(command, callback);
						this.writeOutStream(command, len, cmd.getData(), 0);
						this.flushOutStream();
						bool pulsed;
						try
						{
							pulsed = System.Threading.Monitor.Wait(syncObject, COMMAND_TIMEOUT);
						}
						catch (System.Threading.ThreadInterruptedException)
						{
							pulsed = false;
						}
						try
						{
							// Removes the callback if no reply came, so that a late reply is
							// dropped and the id can be registered again.
							this.inCommandCallbacks.Remove(command);
						}
						catch (System.Collections.Generic.KeyNotFoundException)
						{
						}
						if (!pulsed)
							throw new DeviceDisconnectedException();
					}
					if (response != null)
						response.filter();
					return response;
				}
			}
			catch (DeviceDisconnectedException e)
			{
				// A timeout or interrupt is treated as a lost device: the device is closed and
				// unregistered before the exception reaches the caller.
				this.close();
				SM3DeviceManager.removeDevice(this);
				throw e;
			}
		}

		private void flushOutStream()
		{
			byte[] sendBuffer = new byte[outputReportLen];
			try
			{
				// With an empty outStream the loop never runs, free stays 0 and nothing is sent.
				int free = 0;
				int index = 1;
				sendBuffer[0] = outputReportId;
				while (outStream.Count > 0)
				{
					free = outputReportLen - 1;
					index = 1;
					while ((free > 0) && (outStream.Count > 0))
					{
						sendBuffer[index++] = outStream.Dequeue();
						free--;
					}
					// A report is sent only when it is full. A partly filled last report leaves
					// the loop with free set to its unused slots, which are padded below.
					if (free == 0)
						this.writeToDevice(sendBuffer, outputReportLen);
				}
				if (free <= 0)
					return;
				// The padding is a frame of its own: command bytes 0xff 0xff, then a length equal
				// to the zero bytes that follow, up to the end of the report. When fewer than 4
				// slots are free, the frame header is split across this report and one more
				// zero-filled report.
				short endPacketLen = 0;
				switch (free)
				{
					case 0:
						// nothing to do
						break;
					case 1:
						// For example, with outputReportLen 64 and one slot free: 0xff goes into
						// slot 63 of this report, then 0xff, 60 and 0 go into slots 1 to 3 of the
						// next report, followed by 60 zero bytes in slots 4 to 63.
						endPacketLen = (short) (outputReportLen - 4);
						sendBuffer[index++] = 0xff;
						this.writeToDevice(sendBuffer, outputReportLen);
						index = 1;
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = (byte) endPacketLen;
						sendBuffer[index++] = 0;
						while (index < outputReportLen)
							sendBuffer[index++] = (byte) 0x0;
						this.writeToDevice(sendBuffer, outputReportLen);
						break;
					case 2:
						endPacketLen = (short) (outputReportLen - 3);
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = 0xff;
						this.writeToDevice(sendBuffer, outputReportLen);
						index = 1;
						sendBuffer[index++] = (byte) endPacketLen;
						sendBuffer[index++] = 0;
						while (index < outputReportLen)
							sendBuffer[index++] = (byte) 0x0;
						this.writeToDevice(sendBuffer, outputReportLen);
						break;
					case 3:
						endPacketLen = (short)(outputReportLen - 2);
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = (byte) endPacketLen;
						this.writeToDevice(sendBuffer, outputReportLen);
						index = 1;
						sendBuffer[index++] = 0;
						while (index < outputReportLen)
							sendBuffer[index++] = (byte) 0x0;
						this.writeToDevice(sendBuffer, outputReportLen);
						break;
					case 4:
						// last command is only 4 bytes long
						endPacketLen = 0;
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = (byte) endPacketLen;
						sendBuffer[index++] = (byte) (endPacketLen >> 8);
						this.writeToDevice(sendBuffer, outputReportLen);
						break;
					default:
						// no special case
						endPacketLen = (short) (outputReportLen - (index + 4));
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = 0xff;
						sendBuffer[index++] = (byte) endPacketLen;
						sendBuffer[index++] = 0;
						while (index < outputReportLen)
							sendBuffer[index++] = (byte) 0x0;
						this.writeToDevice(sendBuffer, outputReportLen);
						break;
				}
			}
			catch (System.ObjectDisposedException)
			{
				// A disposed or failing handle means the device is gone, so it is closed,
				// unregistered and reported as disconnected.
				this.close();
				SM3DeviceManager.removeDevice(this);
				throw new DeviceDisconnectedException();
			}
			catch (System.IO.IOException)
			{
				this.close();
				SM3DeviceManager.removeDevice(this);
				throw new DeviceDisconnectedException();
			}
		}

		protected abstract int readFromDevice(byte[] data, int len);

		protected abstract int writeToDevice(byte[] data, int len);

		private void connectionCheckThreadProc()
		{
			while (!this.closed)
			{
				try
				{
					bool isConnected = false;
					try
					{
						isConnected = this.isConnected();
					}
					catch (NativeException)
					{
					}
					if (!isConnected)
					{
						this.close();
						SM3DeviceManager.removeDevice(this);
					}
					else
					{
						try
						{
							RemoteCommand checkCommand = new RemoteCommand(RemoteCommandIDs.COMMAND_HEART_BEAT);
							this.writeCommandWaitForReponse(checkCommand);
						}
						catch (System.Exception)
						{
							// Clears the heartbeat callback after a failed heartbeat so that the
							// next heartbeat can register it again.
							this.inCommandCallbacks.Remove(RemoteCommandIDs.COMMAND_HEART_BEAT);
						}
					}
					// An interrupt from close during this sleep is caught, and the loop then stops
					// because close has already set closed.
					System.Threading.Thread.Sleep(1000);
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}
			}
		}

		public virtual void open()
		{
			if (!this.closed)
				return;
			// Cleared before the threads start, because streamInputThreadProc returns at once
			// while closed is true.
			this.closed = false;
			this.deviceInputThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.deviceInputThreadProc));
			this.streamInputThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.streamInputThreadProc));
			this.connectionCheckThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.connectionCheckThreadProc));
			this.deviceInputThread.Name = "DeviceInputThread " + this.m_usbSerialNumber;
			// Background threads do not keep the process alive if the device is never closed.
			this.deviceInputThread.IsBackground = true;
			this.deviceInputThread.Start();
			this.streamInputThread.Name = "StreamInputThread " + this.m_usbSerialNumber;
			this.streamInputThread.IsBackground = true;
			this.streamInputThread.Start();
			this.connectionCheckThread.Name = "ConnectionCheck " + this.m_usbSerialNumber;
			this.connectionCheckThread.IsBackground = true;
			this.connectionCheckThread.Start();
			RemoteCommand readSofwareVersion = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
			readSofwareVersion.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_SOFTWARE_VERSION);
			// The first command needs the input threads already running, because its reply arrives
			// through them.
			RemoteCommand response = this.writeCommandWaitForReponse(readSofwareVersion);
			this.m_softwareVersion = response.readUTF8String();
			this.m_isCompatible = Compatibility.isCompatible(this.m_softwareVersion);
			try
			{
				this.checkCompatible();
			}
			catch (DeviceIncompatibleException)
			{
				// An incompatible device is closed again, so open either leaves a usable device or
				// throws.
				this.close();
				throw;
			}
		}
	}
}
