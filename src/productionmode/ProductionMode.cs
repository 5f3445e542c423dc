/*
 * Runs a password-protected production-mode session on an SM3 device: the constructor sends the
 * start command, then loads the factory-settings partition into in-memory fields. That partition
 * holds a 4-byte record length, a 4-byte CRC32 and then tag-length-value records. The string and
 * intro setters change only those in-memory copies. Dispose re-encodes every field in the same
 * layout, writes the partition back, sends the stop command and clears m_device. The other calls
 * (device parameters, sensor parameters, display values, date/time, USB test, system languages)
 * send a remote command and wait for the response at once. Every public method except Dispose
 * throws InvalidOperationException once m_device is null, so no call works after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using seldelio.sm3.intern;
using seldelio.sm3.intern.archive;
using seldelio.sm3.intern.archive.jcar;
using seldelio.sm3.intern.archive.tlv;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.lang;
using seldelio.sm3.intern.image;

namespace seldelio.sm3.productionmode
{
    /// <summary>
    /// One instance covers one production-mode session; the constructor is internal, and a non-null
    /// m_device is the only marker that the session is still active.
    /// </summary>
    public class ProductionMode : IDisposable
    {
        public const String dateFormat = "yyyyMMdd";
        /// <summary>
        /// Zero point for setDateTime, which sends the device the milliseconds elapsed since this
        /// value and rejects earlier times.
        /// </summary>
        private static readonly DateTime REF_DATE = new DateTime(2000, 1, 1);
        /// <summary>
        /// Device used for every command and partition access; Dispose sets it to null, and every
        /// other method checks it before doing anything.
        /// </summary>
        protected AbstractSM3Device m_device;
        /// <summary>
        /// Cached copies of factory-setting strings; they stay "" when flash holds no valid record,
        /// when a tag is missing or when its stored value has length zero.
        /// </summary>
        private String m_hardwareVersion = "";
        private String m_serialNumber = "";
        private String m_productionDate = "";
        private String m_lastCalibrationDate = "";
        private String m_chargeNumber = "";
        private String m_name = "";
        private String m_hostName = "";
        private String m_reserve = "";
        /// <summary>
        /// Thirteen intro lines, indexed 0 to 12, each paired with its own tag in the switch below
        /// and in Dispose.
        /// </summary>
        private String[] m_introText = new String[13];
        /// <summary>
        /// Intro image bytes in the converted form kept in flash; null means Dispose writes no
        /// image record at all.
        /// </summary>
        private byte[] m_introImage = null;

        /// <summary>
        /// Enters production mode before touching flash, then parses the factory settings; if the
        /// length or CRC check fails it returns early and leaves all fields at their defaults.
        /// </summary>
        internal ProductionMode(ISM3Device device, String password)
        {
            m_device = (AbstractSM3Device)device;
            // The password is sent as an ASCII string inside the start command; the partition
            // reads below run only after the device has answered this command.
            RemoteCommand rcEnter = new RemoteCommand(RemoteCommandIDs.COMMAND_START_PRODUCTION_MODE);
            rcEnter.writeASCIIString(password);
            m_device.writeCommandWaitForReponse(rcEnter);

            // Filled before any early return, so getIntroText never returns null even when flash
            // is empty or corrupt.
            for (int i = 0; i < 13; i++)
            {
                m_introText[i] = "";
            }

            // First four bytes hold the length of the records that follow the 8-byte header; on
            // big-endian hosts they are reversed so BitConverter reads them as little-endian.
            byte[] length = m_device.readPartition(PartitionType.FACTORY_SETTINGS, 4);
            if (!System.BitConverter.IsLittleEndian)
            {
                System.Array.Reverse(length);
            }
            // Records start after the 4-byte length and the 4-byte CRC, and eol is the offset just
            // past the last record byte.
            int address = 8;
            int eol = address + System.BitConverter.ToInt32(length, 0);
            // Rejects a stored length below 1 or one that would reach past offset 10000; for
            // example, a length of 120 gives eol 128, which passes, while a length of 0 gives eol
            // 8, which fails.
            if (eol < address + 1 || eol > 10000)
            {
                // inconsistant => assume no data in flash
                return;
            }

            // Reads the header plus all records in one call, eol bytes from the start of the
            // partition.
            byte[] record = m_device.readPartition(PartitionType.FACTORY_SETTINGS, eol);
            // CRC stored at offset 4 is compared with a CRC computed over bytes 8 to eol-1; with
            // eol 128 that covers 120 bytes.
            uint crc32 = System.BitConverter.ToUInt32(record, 4);
            Crc32 crc = new Crc32();
            crc.ComputeHash(record, address, eol - address);
            if (crc32 != crc.CrcValue)
            {
                // inconsistant => assume no data in flash
                return;
            }

            // Each record is a 2-byte big-endian tag, then a 2-byte big-endian length, then that
            // many value bytes.
            while (address < eol)
            {
                // Example: bytes 0x01 0x02 give tag 0x0102; the & 0x00FF masks stop sign extension
                // of byte values.
                int tag = (record[address] & 0x00FF) << 8 | (record[address + 1] & 0x00FF);
                // A tag of 0xFFFF ends parsing before eol is reached.
                if (tag == 0xFFFF)
                {
                    break;
                }
                address += 2;
                int valueLength = (record[address] & 0x00FF) << 8 | (record[address + 1] & 0x00FF);
                address += 2;
                String value;
                // A zero-length record assigns nothing, so the matching field keeps its default;
                // Dispose writes empty strings this way, and they read back as "".
                if (valueLength != 0)
                {
                    byte[] valueBytes = new byte[valueLength];
                    System.Array.Copy(record, address, valueBytes, 0, valueLength);
                    value = System.Text.Encoding.UTF8.GetString(valueBytes);
                    address += valueLength;
                    // Tags not listed here are skipped, because address has already moved past
                    // their value; a repeated tag overwrites the earlier value.
                    switch (tag)
                    {
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_HARDWARE_VERSION:
                            m_hardwareVersion = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_SERIAL_NUMBER:
                            m_serialNumber = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_PRODUCTION_DATE:
                            m_productionDate = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_LAST_CALIBRATION_DATE:
                            m_lastCalibrationDate = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_CHARGE_NUMBER:
                            m_chargeNumber = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_NAME:
                            m_name = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_HOST_NAME:
                            m_hostName = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_RESERVE:
                            m_reserve = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_0:
                            m_introText[0] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_1:
                            m_introText[1] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_2:
                            m_introText[2] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_3:
                            m_introText[3] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_4:
                            m_introText[4] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_5:
                            m_introText[5] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_6:
                            m_introText[6] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_7:
                            m_introText[7] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_8:
                            m_introText[8] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_9:
                            m_introText[9] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_10:
                            m_introText[10] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_11:
                            m_introText[11] = value;
                            break;
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_12:
                            m_introText[12] = value;
                            break;
                        // Raw value bytes are stored as is, not decoded, so the image round-trips
                        // through Dispose unchanged.
                        case FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_IMAGE:
                            m_introImage = valueBytes;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Empty finalizer: unsaved changes reach the device only through an explicit Dispose.
        /// </summary>
        ~ProductionMode()
        {
        }

        /// <summary>
        /// Writes every cached setting back to flash as a fresh record, then leaves production
        /// mode; a second call does nothing because m_device is then null.
        /// </summary>
        public virtual void Dispose() 
        {
            if (m_device != null)
            {
                // Writing starts at offset 8, so bytes 0 to 7 are zero-filled placeholders for the
                // length and CRC, which are filled in once the record size is known.
                MemoryStream buffer = new MemoryStream();
                buffer.Position = 8;
                // Every string record uses a zero high tag byte and a zero high length byte, so
                // the tag constants and each value length must fit in one byte.
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_HARDWARE_VERSION);
                byte[] tlvValue = System.Text.Encoding.UTF8.GetBytes(m_hardwareVersion);
                buffer.WriteByte(0);
                // Only the low byte of the UTF-8 length is stored; the setters cap most strings at
                // 16 characters, and the reader takes the two bytes as one big-endian length.
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_SERIAL_NUMBER);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_serialNumber);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_PRODUCTION_DATE);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_productionDate);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_LAST_CALIBRATION_DATE);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_lastCalibrationDate);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_CHARGE_NUMBER);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_chargeNumber);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_NAME);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_name);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_HOST_NAME);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_hostName);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                buffer.WriteByte(0);
                buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_RESERVE);
                tlvValue = System.Text.Encoding.UTF8.GetBytes(m_reserve);
                buffer.WriteByte(0);
                buffer.WriteByte((byte)tlvValue.Length);
                buffer.Write(tlvValue, 0, tlvValue.Length);
                // All 13 intro lines are written, empty ones with length 0; tags are INTRO_TEXT_0
                // plus the line index, so these tags must be consecutive for the reader's switch
                // to map them back.
                for (int i = 0; i < 13; i++)
                {
                    buffer.WriteByte(0);
                    buffer.WriteByte((byte)(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_0 + i));
                    tlvValue = System.Text.Encoding.UTF8.GetBytes(m_introText[i]);
                    buffer.WriteByte(0);
                    buffer.WriteByte((byte)tlvValue.Length);
                    buffer.Write(tlvValue, 0, tlvValue.Length);
                }
                // The image record is written only when an image is present; null leaves it out,
                // and the next constructor run then keeps m_introImage null.
                if (m_introImage != null)
                {
                    buffer.WriteByte(0);
                    buffer.WriteByte(FactorySettingTags.SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_IMAGE);
                    // Unlike the strings, the image length uses both bytes, high byte first,
                    // matching the 2-byte big-endian length the constructor reads.
                    buffer.WriteByte((byte)(m_introImage.Length >> 8));
                    buffer.WriteByte((byte)(m_introImage.Length));
                    buffer.Write(m_introImage, 0, m_introImage.Length);
                }
                // Length excludes the 8-byte header; for example, 158 buffered bytes give a record
                // length of 150.
                tlvValue = buffer.ToArray();
                int length = tlvValue.Length - 8;

                // Rewinds to overwrite the placeholder header: length at offset 0 and CRC at
                // offset 4, both little-endian.
                buffer.Position = 0;
                byte[] fieldBytes = System.BitConverter.GetBytes(length);
                if (!System.BitConverter.IsLittleEndian)
                {
                    System.Array.Reverse(fieldBytes);
                }
                buffer.Write(fieldBytes, 0, 4);
                Crc32 crc = new Crc32();
                // CRC is computed over the records only (offset 8 onward), the same range the
                // constructor checks.
                crc.ComputeHash(tlvValue, 8, length);
                fieldBytes = System.BitConverter.GetBytes(crc.CrcValue);
                if (!System.BitConverter.IsLittleEndian)
                {
                    System.Array.Reverse(fieldBytes);
                }
                buffer.Write(fieldBytes, 0, 4);
                // Taken again after the header write, because the earlier array still holds the
                // zero placeholders.
                tlvValue = buffer.ToArray();

                // If this write or the stop command throws, m_device is still set, so the session
                // stays active and Dispose can be called again.
                m_device.writePartition(PartitionType.FACTORY_SETTINGS, tlvValue);

                RemoteCommand rcExit = new RemoteCommand(RemoteCommandIDs.COMMAND_STOP_PRODUCTION_MODE);
                m_device.writeCommandWaitForReponse(rcExit);
                // m_device is cleared before exitProductionMode, so the object counts as closed
                // whether that call succeeds or throws.
                AbstractSM3Device tmp = m_device;
                m_device = null;
                try
                {
                    tmp.exitProductionMode();
                }
                catch (InvalidOperationException)
                {
                    // we are running on a software device;
                    // software device terminated itself.
                }

            }
        }

        /// <summary>
        /// Reads the assembly-option device parameter and casts the returned integer straight to
        /// the enum, without checking it against defined values.
        /// </summary>
        public virtual HardwareAssemblyOption getAssemblyOption()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_ASSEMBLY_OPTION);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return (HardwareAssemblyOption)result.readInt();
        }

        /// <summary>
        /// This getter and the similar ones below send GET_DEVICE_PARAMETER with a parameter id and
        /// return the first integer of the response.
        /// </summary>
        public int getBacklightBrightness()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BRIGHTNESS);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        public int getBacklightTime()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BACKLIGHT_TIME);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        public int getBatteryChargeCurrent()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BATTERY_CHARGE_CURRENT);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        public int getBatteryChargeState()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BATTERY_CHARGE_STATE);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        public int getBatteryVoltage()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BATTERY_VOLTAGE);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        /// <summary>
        /// This getter and the other string getters for factory settings return the cached value,
        /// including edits not yet written back by Dispose.
        /// </summary>
        public String getCalibrationDate()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_lastCalibrationDate;
        }

        public String getChargeNumber()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_chargeNumber;
        }

        public int getDisplayContrast()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_CONTRAST);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        /// <summary>
        /// Returns a pair: index 0 is the formatted numeric value and index 1 is the unit, both
        /// read from the device's display channel.
        /// </summary>
        public String[] getDisplayValue(int channelType)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            // Accepts channel types 0 to 16 inclusive, which is 17 values.
            if (channelType < 0 || channelType > 16)
            {
                throw new System.ArgumentOutOfRangeException("channelType");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_READ_DISPLAY_VALUE);
            rc.writeInt(channelType);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            // Both strings arrive as a 16-bit length followed by UTF-8 bytes, value first, then
            // unit.
            ushort valueLength = result.readUShort();
            String value = result.readUTF8String(valueLength);
            ushort unitLength = result.readUShort();
            String unit = result.readUTF8String(unitLength);

            // The byte after the unit string holds the number of decimal places, plus a sign flag
            // in bit 0x40.
            Byte decimals = result.readByte();
            bool negative = (decimals & 0x40) != 0;
            // Masking with 0xBF clears only the sign bit, so other high bits stay in the count.
            decimals = (byte)(decimals & 0xBF);
            // Example: value "12345" with flag byte 0x42 is negative with 2 decimals, which gives
            // "123.45" and then "-123.45" below.
            if (decimals > 0)
            {
                int index = value.Length - decimals;
                value = value.Substring(0, index) + "." + value.Substring(index);
            }
            if (negative)
            {
                value = "-" + value;
            }
            return new String[] { value, unit };
        }

        public String getHardwareVersion()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_hardwareVersion;
        }

        public String getHostName()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_hostName;
        }

        /// <summary>
        /// Valid lines are 0 to 12; returns the cached text, "" when the line is unset.
        /// </summary>
        public String getIntroText(int line)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (line < 0 || line > 12)
            {
                throw new System.ArgumentOutOfRangeException("line");
            }
            return m_introText[line];
        }

        public int getKeys()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_KEYPAD_CODE);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        public String getName()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_name;
        }

        public String getProductionDate()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_productionDate;
        }

        public String getReserve()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_reserve;
        }

        /// <summary>
        /// The parameter index is passed to the device unchecked; the device decides what is valid.
        /// </summary>
        public int getSensorParameter(int parameterIndex)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_SENSOR_PARAMETER);
            rc.writeInt(parameterIndex);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt();
        }

        public String getSerialNumber()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            return m_serialNumber;
        }

        /// <summary>
        /// Unlike the integer getters, this one reads the response as a UTF-8 string.
        /// </summary>
        public String getSoftwareVersion()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_SOFTWARE_VERSION);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readUTF8String();
        }

        /// <summary>
        /// Any nonzero response counts as charging.
        /// </summary>
        public bool isBatteryCharging()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BATTERY_CHARGER_ONOFF);
            RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
            return result.readInt() != 0;
        }

        /// <summary>
        /// Sends the command with no arguments and ignores the response.
        /// </summary>
        public void resetMinMax()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_RESET_MINMAX);
            m_device.writeCommandWaitForReponse(rc);
        }

        /// <summary>
        /// Brightness must be 0 to 100 and is sent to the device at once, not saved in the factory
        /// record.
        /// </summary>
        public void setBacklightBrightness(int brightness)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (brightness < 0 || brightness > 100)
            {
                throw new System.ArgumentOutOfRangeException("brightness");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BRIGHTNESS);
            rc.writeInt(brightness);
            m_device.writeCommandWaitForReponse(rc);
        }

        public void setBacklightTime(int time)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (time < 0 || time > 100)
            {
                throw new System.ArgumentOutOfRangeException("time");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_BACKLIGHT_TIME);
            rc.writeInt(time);
            m_device.writeCommandWaitForReponse(rc);
        }

        /// <summary>
        /// Only updates the cached value, which reaches flash when Dispose runs; the limit is 16
        /// characters, not UTF-8 bytes. The other factory-string setters follow the same pattern.
        /// </summary>
        public void setCalibrationDate(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_lastCalibrationDate = value;
        }

        public void setChargeNumber(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_chargeNumber = value;
        }

        public void setDisplayContrast(int contrast)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (contrast < 0 || contrast > 100)
            {
                throw new System.ArgumentOutOfRangeException("contrast");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_CONTRAST);
            rc.writeInt(contrast);
            m_device.writeCommandWaitForReponse(rc);
        }

        /// <summary>
        /// The enum value is sent as its integer value.
        /// </summary>
        public void setDisplayTestPattern(DisplayTestPattern testPattern)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_DISPLAY_TEST_PATTERN);
            rc.writeInt((int)testPattern);
            m_device.writeCommandWaitForReponse(rc);
        }

        public void setHardwareVersion(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_hardwareVersion = value;
        }

        public void setHostName(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_hostName = value;
        }

        public void setIntroText(int line, String text)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (line < 0 || line > 12)
            {
                throw new System.ArgumentOutOfRangeException("line");
            }
            if (text.Length > 21)
            {
                throw new System.ArgumentException("Parameter to long", "text");
            }
            m_introText[line] = text;
        }

        /// <summary>
        /// Converts the given image data before storing it, so the cached bytes are already in the
        /// form written to flash; null removes the image record on the next Dispose.
        /// </summary>
        public void setIntroImage(byte[] data)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (data != null)
            {
                m_introImage = BitmapTo1BitJcif0005Converter.create1BitJcif0005Data(data);
            }
            else
            {
                m_introImage = null;
            }
        }

        /// <summary>
        /// Sent as 1 for enabled and 0 for disabled.
        /// </summary>
        public void setKeysEnabled(bool enabled)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_DEVICE_PARAMETER);
            rc.writeInt(DeviceParameterIDs.SELDELIO_SM3_MODULES_PCC_DEVICE_PARAMETER_KEYPAD_ONOFF);
            rc.writeInt(enabled ? 1 : 0);
            m_device.writeCommandWaitForReponse(rc);
        }

        public void setName(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_name = value;
        }

        public void setProductionDate(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_productionDate = value;
        }

        public void setReserve(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_reserve = value;
        }

        public void setSensorParameter(int parameterIndex, int value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_SENSOR_PARAMETER);
            rc.writeInt(parameterIndex);
            rc.writeInt(value);
            m_device.writeCommandWaitForReponse(rc);
        }

        public void setSerialNumber(String value)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (value.Length > 16)
            {
                throw new System.ArgumentException("Parameter to long", "value");
            }
            m_serialNumber = value;
        }

        /// <summary>
        /// Sends the time as whole milliseconds since REF_DATE; for example, one day after REF_DATE
        /// gives 86,400,000, and any fraction of a millisecond is dropped by the cast.
        /// </summary>
        public void setDateTime(DateTime dateTime)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (dateTime < REF_DATE)
            {
                throw new System.ArgumentException("Date time before " + REF_DATE, "dateTime");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_SET_DATETIME);
            rc.writeLong(((long)((dateTime - REF_DATE).TotalMilliseconds)));
            m_device.writeCommandWaitForReponse(rc);
        }

        /// <summary>
        /// Echo-style USB test: sends up to 1024 characters and returns the device's string reply.
        /// </summary>
        public String testUSB(String data)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (data.Length > 1024)
            {
                throw new System.ArgumentException("Parameter to long", "data");
            }
            RemoteCommand rc = new RemoteCommand(RemoteCommandIDs.COMMAND_TEST_USB);
            rc.writeUTF8String(data);
            // Retries with no limit while the device reports USBNotReadyException, waiting 100 ms
            // between tries; any other exception ends the loop.
            for (; ; )
            {
                try
                {
                    RemoteCommand result = m_device.writeCommandWaitForReponse(rc);
                    return result.readUTF8String();
                }
                catch (USBNotReadyException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Builds a JCAR5 archive with one TLV file per language and writes it straight to the
        /// hardwired-languages partition, at most 5 languages; an empty list still writes an
        /// archive with no entries.
        /// </summary>
        public void writeSystemLanguages(IList<String> languages)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("production mode not active");
            }
            if (languages.Count > 5)
            {
                throw new System.ArgumentException("maximal 5 system languages are allowed, but given: " + languages.Count);
            }
            // Keys are the generated language file names, so two inputs that resolve to the same
            // locale collide here.
            Dictionary<String, Stream> streams = new Dictionary<String, Stream>(languages.Count);
            foreach (String language in languages)
            {
                String locale;
                // Parses one language text into key/value pairs and yields its locale through the
                // out parameter.
                Dictionary<String, String> props = LanguageFile.parseLanguage(language, out locale);
                IProperties propertiesRoot = PropertiesFactory.createEmpty();
                // Pairs go under a "tlv" child of an empty root, and the whole root is serialized.
                IProperties propertiesTlv = propertiesRoot.getProperties("tlv");
                propertiesTlv.putAll(props);
                MemoryStream tlvStream = new MemoryStream();
                TLVWriter.createTLV(tlvStream, propertiesRoot);
                tlvStream.Flush();
                String fileName = LanguageFile.createLanguageFileName(locale);
                // A duplicate aborts the whole call before the partition write, so nothing reaches
                // the device.
                if (streams.ContainsKey(fileName))
                {
                    throw new System.ArgumentException("duplicate locale '" + locale + "'");
                }
                streams.Add(fileName, tlvStream);
                // Rewound so the archive reads each stream from its first byte, not from the end
                // left by TLVWriter.
                tlvStream.Position = 0;
            }
            JCAR5Archive archive = new JCAR5Archive();
            MemoryStream jcarStream = new MemoryStream();
            // The archive gets its own empty properties; entries come only from the streams
            // dictionary.
            archive.createArchive(streams, jcarStream, PropertiesFactory.createEmpty());
            jcarStream.Flush();
            byte[] jcar = jcarStream.ToArray();

            // Written immediately, unlike factory settings, which wait for Dispose.
            m_device.writePartition(PartitionType.HARDWIRED_LANGUAGES, jcar);
        }
    }
}
