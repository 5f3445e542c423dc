// Stand-in for an SM3 device: the commands of parameter mode and online mode (user settings,
// input infos, measurements, live values).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Text;
using seldelio.sm3.intern;
using seldelio.sm3.onlinemode;
using seldelio.sm3.productionmode;

namespace SM3StandIn
{
    public partial class StandInDevice
    {
        private const int MEASUREMENTS_PER_FRAGMENT = 2;
        private const int DETAIL_CHUNK_LENGTH = 24;
        private static readonly DateTime REF_DATE = new DateTime(2000, 1, 1);

        /// <summary>The device's measurements: name, start and text.</summary>
        public static readonly (string name, DateTime date, string text)[] MEASUREMENTS =
        {
            ("M0001", new DateTime(2026, 3, 1, 8, 30, 0), "time;IN1 [bar]\n0.0;12.5\n0.5;12.7\n1.0;12.9\n"),
            ("M0002", new DateTime(2026, 3, 2, 9, 15, 30), "time;IN1 [bar]\n0.0;3.25\n"),
            ("M0003", new DateTime(2026, 4, 11, 17, 45, 10), "time;IN1T [°C]\n0.0;21.5\n0.5;21.75\n")
        };

        /// <summary>Per input 0..15: unit type, then af, at, min, max, scale, offset.</summary>
        private readonly (UnitType unitType, float[] values)[] m_inputInfos = new (UnitType, float[])[16];
        /// <summary>Live value per channel type 1..16, as online mode and the display show it.</summary>
        private readonly float[] m_channelValues = new float[17];
        private OnlineModeErrorCode m_onlineState = OnlineModeErrorCode.NO_PROBLEM;
        private long m_onlineInterval;
        private int m_measurementIndex;
        private string m_detailName;
        private int m_detailOffset;
        private bool m_detailNotReadyAnswered;

        /// <summary>
        /// A pressure (input 0), a temperature (input 1) and an external 4-20 mA input (input 4);
        /// the others are not there.
        /// </summary>
        private void initChannels()
        {
            for (int i = 0; i < 16; i++)
                m_inputInfos[i] = (UnitType.UNKNOWN, new float[6]);
            m_inputInfos[0] = (UnitType.PRESSURE, new float[] { 0, 0, -1, 600, 1, 0 });
            m_inputInfos[1] = (UnitType.TEMPERATURE, new float[] { 0, 0, -20.5f, 120, 1, 0 });
            m_inputInfos[4] = (UnitType.EXTERNAL, new float[] { 0, 100, 4, 20, 1, 0 });
            m_channelValues[1] = 12.5f;
            m_channelValues[2] = 21.5f;
            m_channelValues[5] = 40f;
        }

        public void setOnlineState(OnlineModeErrorCode state)
        {
            m_onlineState = state;
        }

        public void setChannelValue(int channelType, float value)
        {
            lock (m_channelValues)
            {
                m_channelValues[channelType] = value;
            }
        }

        /// <summary>The interval online mode was started with, in microseconds; 0 when stopped.</summary>
        public long getOnlineInterval()
        {
            return m_onlineInterval;
        }

        /// <summary>
        /// USER_SETTINGS as a device leaves the factory: records of a big-endian id and length and
        /// a little-endian value, behind the little-endian payload length and its CRC-32.
        /// </summary>
        private byte[] createUserSettings()
        {
            bool can = m_deviceType == DeviceType.CAN;
            MemoryStream records = new MemoryStream();
            addRecord(records, 1, BitConverter.GetBytes(0));
            addRecord(records, 2, BitConverter.GetBytes(30L * 60000000));
            addRecord(records, 3, new byte[] { 50 });
            addRecord(records, 4, new byte[] { 80 });
            addRecord(records, 5, BitConverter.GetBytes(30L * 1000000));
            addRecord(records, 14, Encoding.UTF8.GetBytes("%"));
            addRecord(records, 30, BitConverter.GetBytes(1));
            addRecord(records, 31, BitConverter.GetBytes(2));
            addRecord(records, 32, BitConverter.GetBytes(5));
            addRecord(records, 33, BitConverter.GetBytes(0));
            addRecord(records, 70, BitConverter.GetBytes(0));
            addRecord(records, 80, BitConverter.GetBytes(500000L));
            addRecord(records, 90, BitConverter.GetBytes(can ? 4 : 2));
            addRecord(records, 91, BitConverter.GetBytes(can ? 4 : 2));
            addRecord(records, 92, new byte[] { (byte)m_deviceType });
            return withHeader(records.ToArray());
        }

        private static void addRecord(MemoryStream records, int id, byte[] value)
        {
            records.Write(new byte[] { (byte)(id >> 8), (byte)id, (byte)(value.Length >> 8), (byte)value.Length }, 0, 4);
            records.Write(value, 0, value.Length);
        }

        internal static byte[] withHeader(byte[] payload)
        {
            MemoryStream partition = new MemoryStream();
            partition.Write(BitConverter.GetBytes(payload.Length), 0, 4);
            partition.Write(BitConverter.GetBytes(Crc32.HashToUInt32(payload)), 0, 4);
            partition.Write(payload, 0, payload.Length);
            return partition.ToArray();
        }

        /// <summary>
        /// True when the partition holds a length and a matching CRC-32 of that many bytes.
        /// </summary>
        internal static bool hasValidHeader(byte[] partition)
        {
            if (partition.Length < 8)
                return false;
            int length = BitConverter.ToInt32(partition, 0);
            return length > 0 && length <= partition.Length - 8
                && BitConverter.ToUInt32(partition, 4) == Crc32.HashToUInt32(new ReadOnlySpan<byte>(partition, 8, length));
        }

        private byte[] answerModeCommand(int command, BinaryReader request, byte[] data)
        {
            switch (command)
            {
                case 0xC08C:
                    return getInputInfo(request.ReadInt32());
                case 0xC08D:
                    return hasValidHeader(getPartition(PartitionType.USER_SETTINGS)) ? reply() : result(RESULT_FAILED);
                case 0xC08E:
                    m_onlineInterval = request.ReadInt64();
                    return reply();
                case 0xC08F:
                    m_onlineInterval = 0;
                    return reply();
                case 0xC090:
                    return getOnlineValues();
                case 0xC091:
                    return readMeasurementDetail(Encoding.UTF8.GetString(data));
                case 0xC092:
                    return readMeasurements(request.ReadByte() == 1);
                default:
                    return answerProductionCommand(command, request, data);
            }
        }

        private byte[] getInputInfo(int index)
        {
            MemoryStream info = new MemoryStream();
            info.Write(BitConverter.GetBytes((int)m_inputInfos[index].unitType), 0, 4);
            foreach (float value in m_inputInfos[index].values)
                info.Write(BitConverter.GetBytes(value), 0, 4);
            return reply(info.ToArray());
        }

        /// <summary>
        /// The state, then each known channel's type and value; every poll moves the values on.
        /// </summary>
        private byte[] getOnlineValues()
        {
            MemoryStream values = new MemoryStream();
            values.WriteByte((byte)m_onlineState);
            List<int> channels = new List<int>();
            for (int i = 0; i < 16; i++)
            {
                if (m_inputInfos[i].unitType != UnitType.UNKNOWN)
                    channels.Add(i + 1);
            }
            values.Write(BitConverter.GetBytes((ushort)channels.Count), 0, 2);
            lock (m_channelValues)
            {
                foreach (int channel in channels)
                {
                    values.Write(BitConverter.GetBytes(channel), 0, 4);
                    values.Write(BitConverter.GetBytes(m_channelValues[channel]), 0, 4);
                    m_channelValues[channel] += 0.25f;
                }
            }
            return reply(values.ToArray());
        }

        /// <summary>
        /// A fragment of at most MEASUREMENTS_PER_FRAGMENT names with their start in microseconds
        /// since 2000; the first request (1) starts over, and a count of 0 ends the list.
        /// </summary>
        private byte[] readMeasurements(bool first)
        {
            if (first)
                m_measurementIndex = 0;
            MemoryStream fragment = new MemoryStream();
            int count = Math.Min(MEASUREMENTS_PER_FRAGMENT, MEASUREMENTS.Length - m_measurementIndex);
            fragment.Write(BitConverter.GetBytes((ushort)count), 0, 2);
            for (int i = 0; i < count; i++)
            {
                var measurement = MEASUREMENTS[m_measurementIndex++];
                byte[] name = Encoding.UTF8.GetBytes(measurement.name);
                fragment.Write(BitConverter.GetBytes((ushort)name.Length), 0, 2);
                fragment.Write(name, 0, name.Length);
                fragment.Write(BitConverter.GetBytes((measurement.date - REF_DATE).Ticks / 10), 0, 8);
            }
            return reply(fragment.ToArray());
        }

        /// <summary>
        /// The text of a measurement in chunks (state 0), then state 1. A new read is first
        /// answered once with USB not ready; an unknown name fails.
        /// </summary>
        private byte[] readMeasurementDetail(string name)
        {
            int index = Array.FindIndex(MEASUREMENTS, m => m.name == name);
            if (index < 0)
                return result(RESULT_FAILED);
            if (name != m_detailName)
            {
                m_detailName = name;
                m_detailOffset = 0;
            }
            if (m_detailOffset == 0 && !m_detailNotReadyAnswered)
            {
                m_detailNotReadyAnswered = true;
                return result(RESULT_USB_NOT_READY);
            }
            string text = MEASUREMENTS[index].text;
            if (m_detailOffset >= text.Length)
            {
                m_detailName = null;
                m_detailNotReadyAnswered = false;
                return reply(new byte[] { 1 });
            }
            string chunk = text.Substring(m_detailOffset, Math.Min(DETAIL_CHUNK_LENGTH, text.Length - m_detailOffset));
            m_detailOffset += chunk.Length;
            return reply(new byte[] { 0 }, Encoding.UTF8.GetBytes(chunk));
        }
    }
}
