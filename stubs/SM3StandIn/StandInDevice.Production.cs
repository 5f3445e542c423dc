// Stand-in for an SM3 device: the commands of production mode (password, sensor parameters,
// min/max reset, clock, display values, USB test) and the values it reports there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using seldelio.sm3.intern;

namespace SM3StandIn
{
    public partial class StandInDevice
    {
        private readonly string m_password;
        private readonly Dictionary<int, int> m_sensorParameters = new Dictionary<int, int>();
        private bool m_productionMode;
        private int m_minMaxResets;
        private long m_dateTime;
        private bool m_usbNotReadyAnswered;

        /// <summary>
        /// Display settings as a device leaves the factory (brightness 0, backlight time 1,
        /// contrast 2), and the values it measures of itself and reports: battery charge
        /// current (3), voltage (4), charge state (5), charger on (6), pressed keys (8) and
        /// assembly option (12).
        /// </summary>
        private void initReportedParameters()
        {
            setParameter(0, 80);
            setParameter(1, 30);
            setParameter(2, 50);
            setParameter(3, 250);
            setParameter(4, 3700);
            setParameter(5, 80);
            setParameter(6, 1);
            setParameter(12, 1);
        }

        public bool isInProductionMode()
        {
            return m_productionMode;
        }

        public int getSensorParameter(int index)
        {
            int value;
            return m_sensorParameters.TryGetValue(index, out value) ? value : 0;
        }

        public int getMinMaxResets()
        {
            return m_minMaxResets;
        }

        /// <summary>The clock as set last, in milliseconds since 2000-01-01.</summary>
        public long getDateTime()
        {
            return m_dateTime;
        }

        private byte[] answerProductionCommand(int command, BinaryReader request, byte[] data)
        {
            switch (command)
            {
                case 0xC082:
                    m_productionMode = Encoding.ASCII.GetString(data) == m_password;
                    return m_productionMode ? reply() : result(RESULT_FAILED);
                case 0xC083:
                    m_productionMode = false;
                    return reply();
                case 0xC086:
                    return reply(BitConverter.GetBytes(getSensorParameter(request.ReadInt32())));
                case 0xC087:
                    m_sensorParameters[request.ReadInt32()] = request.ReadInt32();
                    return reply();
                case 0xC088:
                    m_minMaxResets++;
                    return reply();
                case 0xC089:
                    return getDisplayValue(request.ReadInt32());
                case 0xC093:
                    if (!m_usbNotReadyAnswered)
                    {
                        m_usbNotReadyAnswered = true;
                        return result(RESULT_USB_NOT_READY);
                    }
                    m_usbNotReadyAnswered = false;
                    return reply(data);
                case 0xC094:
                    m_dateTime = request.ReadInt64();
                    return reply();
                default:
                    return result(RESULT_NOT_FOUND);
            }
        }

        /// <summary>
        /// The channel's value as the display shows it: its digits, its unit, then the number of
        /// decimal places (2) with 0x40 set for a negative value.
        /// </summary>
        private byte[] getDisplayValue(int channelType)
        {
            float value;
            lock (m_channelValues)
            {
                value = channelType >= 1 && channelType <= 16 ? m_channelValues[channelType] : 0;
            }
            byte[] digits = Encoding.UTF8.GetBytes(((long)Math.Round(Math.Abs(value) * 100)).ToString("000", CultureInfo.InvariantCulture));
            UnitType unitType = channelType >= 1 && channelType <= 16 ? m_inputInfos[channelType - 1].unitType : UnitType.UNKNOWN;
            byte[] unit = Encoding.UTF8.GetBytes(unitType == UnitType.PRESSURE ? "bar" : unitType == UnitType.TEMPERATURE ? "°C" : "%");
            MemoryStream display = new MemoryStream();
            display.Write(BitConverter.GetBytes((ushort)digits.Length), 0, 2);
            display.Write(digits, 0, digits.Length);
            display.Write(BitConverter.GetBytes((ushort)unit.Length), 0, 2);
            display.Write(unit, 0, unit.Length);
            display.WriteByte((byte)(2 | (value < 0 ? 0x40 : 0)));
            return reply(display.ToArray());
        }
    }
}
