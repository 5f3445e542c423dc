// Stand-in for an SM3 device attached over USB HID. It answers the device's side of the
// protocol that seldelio.sm3 speaks, from a state that outlives its streams (partitions,
// parameters), so a device opened again after a reset keeps what was written to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HidSharp;
using seldelio.sm3.productionmode;

namespace SM3StandIn
{
    public partial class StandInDevice : HidDevice
    {
        public const int REPORT_LENGTH = 65;
        /// <summary>Largest partition chunk one read reply carries.</summary>
        private const int MAX_READ_CHUNK = 256;

        internal const int RESULT_SUCCESS = 0;
        internal const int RESULT_FAILED = -1;
        internal const int RESULT_USB_NOT_READY = -8;
        internal const int RESULT_NOT_FOUND = -99;

        private readonly string m_serialNumber;
        private readonly DeviceType m_deviceType;
        private readonly string m_softwareVersion;
        private readonly Dictionary<PartitionType, byte[]> m_partitions = new Dictionary<PartitionType, byte[]>();
        private readonly Dictionary<PartitionType, MemoryStream> m_partitionWrites = new Dictionary<PartitionType, MemoryStream>();
        /// <summary>Per partition: the offset and the length left of the read under way.</summary>
        private readonly Dictionary<PartitionType, int[]> m_readTransfers = new Dictionary<PartitionType, int[]>();
        private readonly Dictionary<int, int> m_parameters = new Dictionary<int, int>();
        private volatile bool m_answering = true;
        private int[] m_nextResult;

        public StandInDevice(string serialNumber, DeviceType deviceType, string softwareVersion, string password = "factory")
        {
            m_serialNumber = serialNumber;
            m_deviceType = deviceType;
            m_softwareVersion = softwareVersion;
            m_password = password;
            m_partitions[PartitionType.USER_SETTINGS] = createUserSettings();
            initChannels();
            initReportedParameters();
        }

        /// <summary>
        /// False makes the device take commands without answering any, as a device that was
        /// pulled out.
        /// </summary>
        public void setAnswering(bool answering)
        {
            m_answering = answering;
        }

        /// <summary>
        /// The next frame of that command is answered with this bare result code only.
        /// </summary>
        public void answerNextWith(int command, int resultCode)
        {
            m_nextResult = new int[] { command, resultCode };
        }

        public byte[] getPartition(PartitionType partitionType)
        {
            lock (m_partitions)
            {
                byte[] data;
                return m_partitions.TryGetValue(partitionType, out data) ? data : new byte[0];
            }
        }

        public int getParameter(int selector)
        {
            lock (m_parameters)
            {
                int value;
                return m_parameters.TryGetValue(selector, out value) ? value : 0;
            }
        }

        public void setParameter(int selector, int value)
        {
            lock (m_parameters)
            {
                m_parameters[selector] = value;
            }
        }

        /// <summary>
        /// The answer to one command: a little-endian result code, then the reply data; null for
        /// no answer.
        /// </summary>
        internal byte[] answer(int command, byte[] data)
        {
            if (!m_answering)
                return null;
            int[] nextResult = m_nextResult;
            if (nextResult != null && nextResult[0] == command)
            {
                m_nextResult = null;
                return result(nextResult[1]);
            }
            BinaryReader request = new BinaryReader(new MemoryStream(data));
            switch (command)
            {
                case 0xC081: // reset
                case 0xC0AA: // heartbeat
                    return reply();
                case 0xC084:
                    return getDeviceParameter(request.ReadInt32());
                case 0xC085:
                    setParameter(request.ReadInt32(), request.ReadInt32());
                    return reply();
                case 0xC08A:
                    return readPartition((PartitionType)request.ReadInt32(), request.ReadInt32());
                case 0xC08B:
                    return writePartition((PartitionType)request.ReadInt32(), request.ReadBytes(data.Length - 4));
                default:
                    return answerModeCommand(command, request, data);
            }
        }

        private byte[] getDeviceParameter(int selector)
        {
            switch (selector)
            {
                case 10:
                    return reply(BitConverter.GetBytes((int)m_deviceType));
                case 11:
                    return reply(Encoding.UTF8.GetBytes(m_softwareVersion));
                default:
                    return reply(BitConverter.GetBytes(getParameter(selector)));
            }
        }

        /// <summary>
        /// A read of n bytes is served in chunks of at most MAX_READ_CHUNK bytes: the host asks
        /// again for what is left, and such a request goes on where the last one stopped; any
        /// other starts at the beginning. Past what was written the flash reads erased (0xFF).
        /// </summary>
        private byte[] readPartition(PartitionType partitionType, int length)
        {
            byte[] stored = getPartition(partitionType);
            int[] transfer;
            if (!m_readTransfers.TryGetValue(partitionType, out transfer) || transfer[1] != length)
                transfer = new int[] { 0, length };
            byte[] chunk = new byte[Math.Min(length, MAX_READ_CHUNK)];
            for (int i = 0; i < chunk.Length; i++)
                chunk[i] = transfer[0] + i < stored.Length ? stored[transfer[0] + i] : (byte)0xFF;
            m_readTransfers[partitionType] = new int[] { transfer[0] + chunk.Length, length - chunk.Length };
            return reply(chunk);
        }

        /// <summary>
        /// A chunk is taken whole and answered with its length; the end packet, with no data,
        /// makes the written bytes the partition's content.
        /// </summary>
        private byte[] writePartition(PartitionType partitionType, byte[] chunk)
        {
            lock (m_partitions)
            {
                MemoryStream pending;
                if (!m_partitionWrites.TryGetValue(partitionType, out pending))
                {
                    pending = new MemoryStream();
                    m_partitionWrites[partitionType] = pending;
                }
                if (chunk.Length > 0)
                {
                    pending.Write(chunk, 0, chunk.Length);
                    return reply(BitConverter.GetBytes(chunk.Length));
                }
                m_partitions[partitionType] = pending.ToArray();
                m_partitionWrites.Remove(partitionType);
                return reply();
            }
        }

        internal static byte[] reply(params byte[][] data)
        {
            MemoryStream answer = new MemoryStream();
            answer.Write(BitConverter.GetBytes(RESULT_SUCCESS), 0, 4);
            foreach (byte[] part in data)
                answer.Write(part, 0, part.Length);
            return answer.ToArray();
        }

        internal static byte[] result(int resultCode)
        {
            return BitConverter.GetBytes(resultCode);
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            return new StandInStream(this);
        }

        public override string GetSerialNumber(GetStringFlags flags) { return m_serialNumber; }
        public override string GetFileSystemName() { return "standin:" + m_serialNumber; }
        public override string GetFriendlyName() { return "SM3 stand-in " + m_serialNumber; }
        public override string DevicePath { get { return "standin:" + m_serialNumber; } }
        public override int GetMaxInputReportLength() { return REPORT_LENGTH; }
        public override int GetMaxOutputReportLength() { return REPORT_LENGTH; }
        public override int GetMaxFeatureReportLength() { return 0; }
        public override int ProductID { get { return 0x0003; } }
        public override int VendorID { get { return 0x5E1D; } }
        public override int ReleaseNumberBcd { get { return 0x0100; } }
    }
}
