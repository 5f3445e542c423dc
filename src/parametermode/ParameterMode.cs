/*
 * Keeps a device in parameter mode and moves its stored user settings, measurement list and custom
 * language data between the device and text or XML forms. The constructor reads the user settings
 * partition at once, and the many private fields then serve as shared state. readUserSettings
 * decodes the partition's tagged records into those fields and renders them as an XML document
 * closed by a checksum element. writeUserSettings first refreshes the fields from the device,
 * overlays and range-checks the values found in an XML document of the same shape, and encodes all
 * fields back into a partition image with a length and Crc32 header before sending a reload
 * command. Dispose leaves parameter mode and clears the device reference, after which every other
 * public instance method throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using ILOG.J2CsMapping.Collections;
using seldelio.sm3.intern;
using seldelio.sm3.intern.archive.jcar;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.tlv;
using seldelio.sm3.lang;
using seldelio.sm3.productionmode;
using Properties = seldelio.sm3.intern.archive.properties.IProperties;

namespace seldelio.sm3.parametermode
{
    /// <summary>
    /// <para>Still so far not supported:</para>
    /// <para>
    ///  - serial connector parameters</para>
    /// <para>
    ///  - sensor/controller configuration data
    /// </para>
    /// </summary>
    public class ParameterMode : IDisposable
    {
        /// <summary>
        /// Fixed en-US culture for every float written to or parsed from the settings XML, so the
        /// decimal separator is always a point whatever the host's culture, and a document written
        /// by readUserSettings on one machine parses the same way in writeUserSettings on another.
        /// Integer values are converted without it.
        /// </summary>
        private static CultureInfo cultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// Upper limits for the sensor count and the channels per sensor. writeUserSettings checks
        /// them only when the version held in m_deviceVersion is ANALOG or CAN. The ANALOG pair
        /// also seeds m_maxSensors and m_maxChannels before any device data is read.
        /// </summary>
        private const uint MAX_ANALOG_SENSORS = 2;
        private const uint MAX_CAN_SENSORS = 4;
        private const uint MAX_CHANNELS_PER_ANALOG_SENSOR = 2;
        private const uint MAX_CHANNELS_PER_CAN_SENSOR = 4;
        private const uint MAX_UNIT_LENGTH = 5;
        /// <summary>
        /// Highest display line channel code. Codes group four channels per sensor (1 to 4 for
        /// sensor 0, 5 to 8 for sensor 1, and so on), so 16 is the last channel of the fourth
        /// sensor; 0 means the line is off and skips this check.
        /// </summary>
        private const uint MAX_CHANNEL_VALUE = 16;
        /// <summary>
        /// Highest calculation setting writeUserSettings accepts; 0 means no calculation, and which
        /// values from 1 to 24 are allowed also depends on m_maxSensors.
        /// </summary>
        private const uint MAX_CALCULATION_VALUE = 24;
        /// <summary>
        /// Inclusive upper bounds for the unit selectors and the language index: writeUserSettings
        /// accepts 0 through the given value, so pressure takes 0 to 4, the other units 0 or 1, and
        /// language 0 to 5.
        /// </summary>
        private const uint MAX_UNIT_PRESSURE = 4;
        private const uint MAX_UNIT_TEMPERATURE = 1;
        private const uint MAX_UNIT_FLOW = 1;
        private const uint MAX_UNIT_SPEED = 1;
        private const uint MAX_UNIT_POWER = 1;
        private const uint MAX_UNIT_CODE = 1;
        private const uint MAX_LANGUAGE = 5;

        /// <summary>
        /// State byte leading each measurement detail answer: 1 ends the loop, 0 carries another
        /// text chunk. readMeasurementsAsDictionary reuses the same two values as its request byte,
        /// sending 1 on the first request and 0 on each continuation.
        /// </summary>
        private const byte RM_STATE_NORMAL = 0;
        private const byte RM_STATE_END_OF_DATA = 1;

        /// <summary>
        /// Element names of the settings XML. readUserSettings writes them and writeUserSettings
        /// looks them up by the same constants, so renaming one changes both sides. A document
        /// saved under the old name then loses that value without any error, because absent
        /// elements are skipped.
        /// </summary>
        private const String SM_PROJECT_PROPERTIES_ELEMENT_NAME = "SMProjectProperties";
        private const String OBJ_VERSION_ELEMENT_NAME = "objVersion";
        private const String DEVICE_VERSION_ELEMENT_NAME = "deviceVersion";
        private const String MAX_COUNT_SENSORS_ELEMENT_NAME = "maxCountSensors";
        private const String MAX_COUNT_CHANNELS_ELEMENT_NAME = "maxCountChannels";
        private const String DISP_ELEMENT_NAME = "disp";
        private const String AUTOPOWER_TIME_ELEMENT_NAME = "autopowerTime";
        private const String CONTRAST_ELEMENT_NAME = "contrast";
        private const String ILLUMINATION_TIME_ELEMENT_NAME = "illuminationTime";
        private const String AUX1_SIGNAL_FROM_ELEMENT_NAME = "aux1SignalFrom";
        private const String AUX1_SIGNAL_TO_ELEMENT_NAME = "aux1SignalTo";
        private const String AUX1_VAL_FROM_ELEMENT_NAME = "aux1ValFrom";
        private const String AUX1_VAL_TO_ELEMENT_NAME = "aux1ValTo";
        private const String AUX1_VAL_UNIT_ELEMENT_NAME = "aux1ValUnit";
        private const String AUX1_BASE_FACTOR_ELEMENT_NAME = "aux1BaseFactor";
        private const String AUX1_BASE_OFFSET_ELEMENT_NAME = "aux1BaseOffset";
        private const String AUX1_BASE_SCALE_ELEMENT_NAME = "aux1BaseScale";
        private const String AUX2_SIGNAL_FROM_ELEMENT_NAME = "aux2SignalFrom";
        private const String AUX2_SIGNAL_TO_ELEMENT_NAME = "aux2SignalTo";
        private const String AUX2_VAL_FROM_ELEMENT_NAME = "aux2ValFrom";
        private const String AUX2_VAL_TO_ELEMENT_NAME = "aux2ValTo";
        private const String AUX2_VAL_UNIT_ELEMENT_NAME = "aux2ValUnit";
        private const String AUX2_BASE_FACTOR_ELEMENT_NAME = "aux2BaseFactor";
        private const String AUX2_BASE_OFFSET_ELEMENT_NAME = "aux2BaseOffset";
        private const String AUX2_BASE_SCALE_ELEMENT_NAME = "aux2BaseScale";
        private const String DISP_LINE1_ELEMENT_NAME = "dispLine1";
        private const String DISP_LINE2_ELEMENT_NAME = "dispLine2";
        private const String DISP_LINE3_ELEMENT_NAME = "dispLine3";
        private const String DISP_LINE4_ELEMENT_NAME = "dispLine4";
        private const String CALC_ELEMENT_NAME = "calc";
        private const String UNIT_PRESSURE_ELEMENT_NAME = "unitPressure";
        private const String UNIT_TEMP_ELEMENT_NAME = "unitTemp";
        private const String UNIT_FLOW_ELEMENT_NAME = "unitFlow";
        private const String UNIT_SPEED_ELEMENT_NAME = "unitSpeed";
        private const String UNIT_POWER_ELEMENT_NAME = "unitPower";
        private const String UNIT_CODE_ELEMENT_NAME = "unitCode";
        private const String SM_INPUT_DESCRIPTIONS_ELEMENT_NAME = "SMInputDescriptions";
        private const String SM_INPUT_DESCRIPTION_ELEMENT_NAME = "SMInputDescription";
        private const String INPUT_TYPE_ELEMENT_NAME = "inputType";
        private const String UNIT_ELEMENT_NAME = "unit";
        private const String LOWER_RANGE_ELEMENT_NAME = "lowerRange";
        private const String UPPER_RANGE_ELEMENT_NAME = "upperRange";
        private const String LANGUAGE_ELEMENT_NAME = "language";
        private const String CS_ELEMENT_NAME = "cs";

        /// <summary>
        /// Names for the directory XML built by readMeasurements; each entry element carries the
        /// type, name and dateTime attributes.
        /// </summary>
        private const String DIRECTORY_ELEMENT_NAME = "Directory";
        private const String DIRECTORY_ENTRIES_ELEMENT_NAME = "directoryEntries";
        private const String DIRECTORY_ENTRY_ELEMENT_NAME = "directoryEntry";
        private const String TYPE_ATTRIBUTE_NAME = "type";
        private const String NAME_ATTRIBUTE_NAME = "name";
        private const String SIZE_ATTRIBUTE_NAME = "size";
        private const String DATETIME_ATTRIBUTE_NAME = "dateTime";
        /// <summary>
        /// Together these two form the leading &lt;?xml version="1.0"?&gt; declaration placed
        /// before the root element of both XML outputs.
        /// </summary>
        private const String PROCESSING_INSTRUCTION_FIRST = "xml";
        private const String PROCESSING_INSTRUCTION_LAST = "version=\"1.0\"";
        private const String XMLNS_XSI_ATTRIBUTE_NAME = "xmlns:xsi";
        private const String XMLNS_XSI_VALUE = "http://www.w3.org/2001/XMLSchema-instance";
        private const String XMLNS_XSD_ATTRIBUTE_NAME = "xmlns:xsd";
        private const String XMLNS_XSD_VALUE = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Version written into the objVersion element of both XML outputs and of every input
        /// description. writeUserSettings rejects any document whose objVersion text is not exactly
        /// this string.
        /// </summary>
        private const String OBJ_VERSION_VALUE = "1";
        private const String INPUT_DESCRIPTION_OBJ_VERSION_VALUE = "1";

        /// <summary>
        /// Entry name under which the TLV language data is stored inside the archive that
        /// writeCustomLanguage sends to the device.
        /// </summary>
        private const String CUSTOM_LANGUAGE_FILE_NAME = "LanguageResourceSM_5.tlv";

        /// <summary>
        /// Device link for parameter mode; it is null after Dispose. Every public instance method
        /// except Dispose checks it first and throws InvalidOperationException when it is null.
        /// </summary>
        protected AbstractSM3Device m_device;

        // user settings data
        private UInt32 m_valueType;
        /// <summary>
        /// Auto power-off time in the unit of the XML autopowerTime element. The partition stores
        /// it 60,000,000 times larger: readUserSettings divides by that factor and
        /// writeUserSettings multiplies, so the default 30 is written as 1,800,000,000, and any
        /// remainder in the device value is truncated on read.
        /// </summary>
        private UInt64 m_autoPowerOffTime = 30;
        /// <summary>
        /// Display contrast and backlight brightness, both clamped to 100 when read. Contrast is
        /// exposed in the XML; brightness is not, so it only travels from the device back into the
        /// next partition written.
        /// </summary>
        private byte m_displayContrast = 50;
        private byte m_backlightBrightness = 80;
        /// <summary>
        /// Backlight time, exposed as the illuminationTime element. The partition stores it
        /// 1,000,000 times larger, so the default 30 goes out as 30,000,000.
        /// </summary>
        private UInt64 m_backlightTime = 30;
        /// <summary>
        /// Aux1 settings, mapped to the aux1 elements and the EXTERNAL1 tags: the sf/st pair
        /// becomes signalFrom/signalTo and the af/at pair valFrom/valTo. m_unitA also becomes the
        /// unit of inputs 0 to 3 in the input descriptions.
        /// </summary>
        private float m_sfValueA = 0.0f;
        private float m_stValueA = 3000.0f;
        private float m_afValueA = 0.0f;
        private float m_atValueA = 100.0f;
        private String m_unitA = "%";
        private float m_factorA = 1.0f;
        private float m_offsetA = 0.0f;
        private Scales m_scaleA;
        /// <summary>
        /// The same set for aux2 (aux2 elements, EXTERNAL2 tags); m_unitB labels inputs 4 to 7.
        /// </summary>
        private float m_sfValueB = 0.0f;
        private float m_stValueB = 3000.0f;
        private float m_afValueB = 0.0f;
        private float m_atValueB = 100.0f;
        private String m_unitB = "%";
        private float m_factorB = 1.0f;
        private float m_offsetB = 0.0f;
        private Scales m_scaleB;
        /// <summary>
        /// Channel code shown on each of the four display lines, dispLine1 to dispLine4, with 0
        /// leaving a line empty. Any nonzero calculation accepted by writeUserSettings forces the
        /// fourth entry to 0.
        /// </summary>
        private UInt32[] m_channelType = new UInt32[4];
        private UInt32 m_calculationType;
        private UInt32 m_pressureUnit;
        private UInt32 m_temperatureUnit;
        private UInt32 m_flowUnit;
        private UInt32 m_speedUnit;
        private UInt32 m_powerUnit;
        private UInt32 m_codeUnit;
        /// <summary>
        /// Raw bytes of the driver configuration record, kept only to be written back.
        /// readUserSettings resets it to null before the walk, so it stays null when the device has
        /// no such record, and writeUserSettings then omits the record.
        /// </summary>
        private byte[] m_driverConfigurationData;
        private UInt32 m_language;
        /// <summary>
        /// Blink interval, not part of the XML. The partition stores it 1000 times larger, so the
        /// default 500 is written as 500,000.
        /// </summary>
        private long m_blinkInterval = 500;
        /// <summary>
        /// Sensor count and channels per sensor, against which writeUserSettings validates the
        /// display lines and the calculation. They come from the device, or from the XML when it
        /// holds them.
        /// </summary>
        private UInt32 m_maxSensors = MAX_ANALOG_SENSORS;
        private UInt32 m_maxChannels = MAX_CHANNELS_PER_ANALOG_SENSOR;
        /// <summary>
        /// Device version read from the partition. It is rendered as deviceVersion, compared with
        /// the XML's value on write, and chooses the ANALOG or CAN limits, but it is never taken
        /// from the XML.
        /// </summary>
        private byte m_deviceVersion;
        /// <summary>
        /// Values that only round-trip: read from the partition and written back unchanged, with no
        /// XML element.
        /// </summary>
        private UInt32 m_dateFormat;
        private UInt32 m_massStorageIndex;
        private UInt32 m_measurementFileCounter;

        /// <summary>
        /// Takes the device as AbstractSM3Device; the cast throws InvalidCastException for any
        /// other ISM3Device implementation. The constructor ends by reading the user settings, so a
        /// partition that fails the length or checksum test makes construction fail with
        /// CommandFailedException.
        /// </summary>
        internal ParameterMode(ISM3Device device)
        {
            this.m_device = (AbstractSM3Device)device;
            // Display line defaults 1, 5 and 9 are channel 1 of sensors 0, 1 and 2, with line four
            // off. They remain only if the partition has no record for a line.
            this.m_channelType[0] = 1;
            this.m_channelType[1] = 5;
            this.m_channelType[2] = 9;
            this.m_channelType[3] = 0;

            readUserSettings();
        }

        public virtual void Dispose()
        {
            // Copies the reference and clears the field before calling exitParameterMode, so the
            // object counts as inactive even if that call throws; a second Dispose then finds null
            // and does nothing.
            if (m_device != null)
            {
                AbstractSM3Device saveDevice = m_device;
                m_device = null;
                try
                {
                    // An InvalidOperationException from leaving parameter mode is swallowed. Other
                    // exception types still reach the caller, after the field has already been
                    // cleared.
                    saveDevice.exitParameterMode();
                }
                catch (InvalidOperationException) { }
            }
        }

        ~ParameterMode()
        {
        }

        /// <summary>
        /// Read the detail data of a measurement on the device.
        /// </summary>
        /// <returns>the measurement detail data.</returns>
        public String readMeasurementDetail(String name)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("parameter mode not active");
            }

            StringBuilder result = new StringBuilder();

            // Sends the same request, carrying the measurement name, over and over, and the device
            // answers each one with a state byte. State 1 ends the loop, state 0 adds the
            // following text chunk to the result, and any other state adds nothing and asks again.
            // There is no iteration limit, so the loop ends only on state 1 or on an exception
            // other than USBNotReadyException.
            while (true)
            {
                RemoteCommand rcRead = new RemoteCommand(RemoteCommandIDs.COMMAND_READ_MEASUREMENT_DETAIL);
                rcRead.writeUTF8String(name);
                try
                {
                    RemoteCommand rcAnswer = m_device.writeCommandWaitForReponse(rcRead);

                    byte state = rcAnswer.readByte();
                    if (state == RM_STATE_END_OF_DATA)
                    {
                        break;
                    }
                    else if (state == RM_STATE_NORMAL)
                    {
                        // The chunk is read without an explicit length, unlike the names in
                        // readMeasurementsAsDictionary, which arrive with a 16-bit length in
                        // front.
                        result.Append(rcAnswer.readUTF8String());
                    }
                }
                catch (USBNotReadyException)
                {
                    // A USBNotReadyException is not treated as an error here: the thread waits 100
                    // ms, and the loop rebuilds and resends the request.
                    Thread.Sleep(100);
                }
            }

            // Chunks are joined in arrival order with no separator; if the first answer already
            // has state 1, the result is empty.
            return result.ToString();
        }

        /// <summary>
        /// Read the directory on the device.
        /// </summary>
        /// <returns>the directory in a xml format.</returns>
        public String readMeasurements()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("parameter mode not active");
            }

            // The measurement list is fetched first, so any device error surfaces before any XML
            // is built.
            IDictionary<String, DateTime> dict = readMeasurementsAsDictionary();

            XmlDocument xmlMeasurements = new XmlDocument();

            XmlProcessingInstruction xmlPi = xmlMeasurements.CreateProcessingInstruction(PROCESSING_INSTRUCTION_FIRST,
                    PROCESSING_INSTRUCTION_LAST);
            xmlMeasurements.AppendChild(xmlPi);

            // Root element Directory with the XML Schema namespace declarations, then an
            // objVersion of 1 and a directoryEntries container for the entries.
            XmlElement xmlDirectory = xmlMeasurements.CreateElement(DIRECTORY_ELEMENT_NAME);
            xmlMeasurements.AppendChild(xmlDirectory);
            xmlDirectory.SetAttribute(XMLNS_XSI_ATTRIBUTE_NAME, XMLNS_XSI_VALUE);
            xmlDirectory.SetAttribute(XMLNS_XSD_ATTRIBUTE_NAME, XMLNS_XSD_VALUE);

            XmlElement xmlObjVersion = xmlMeasurements.CreateElement(OBJ_VERSION_ELEMENT_NAME);
            xmlObjVersion.AppendChild(xmlMeasurements.CreateTextNode(OBJ_VERSION_VALUE));
            xmlDirectory.AppendChild(xmlObjVersion);

            XmlElement xmlDirectoryEntries = xmlMeasurements.CreateElement(DIRECTORY_ENTRIES_ELEMENT_NAME);
            xmlDirectory.AppendChild(xmlDirectoryEntries);

            // One directoryEntry per measurement, in the dictionary's enumeration order rather
            // than sorted by name or date. Every entry gets type 1, and no size attribute is
            // written.
            for (IEnumerator<String> iter = dict.Keys.GetEnumerator(); iter.MoveNext(); )
            {
                String name = iter.Current;
                XmlElement entry = xmlMeasurements.CreateElement(DIRECTORY_ENTRY_ELEMENT_NAME);
                entry.SetAttribute(TYPE_ATTRIBUTE_NAME, "1");
                entry.SetAttribute(NAME_ATTRIBUTE_NAME, name);
                // The date is rendered as year-month-day, a literal T, then 24-hour time to whole
                // seconds, e.g. 2000-01-02T00:00:00; milliseconds are dropped.
                entry.SetAttribute(DATETIME_ATTRIBUTE_NAME, dict[name].ToString("yyyy-MM-ddTHH:mm:ss"));
                xmlDirectoryEntries.AppendChild(entry);
            }

            MemoryStream ms = new MemoryStream();
            xmlMeasurements.Save(ms);

            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public IDictionary<String, DateTime> readMeasurementsAsDictionary()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("parameter mode not active");
            }

            // The first request carries state byte 1. After every non-empty answer it is replaced
            // by a request carrying 0, which asks for the next fragment.
            RemoteCommand rcRead = new RemoteCommand(RemoteCommandIDs.COMMAND_READ_MEASUREMENTS);
            rcRead.writeByte(RM_STATE_END_OF_DATA);

            IDictionary<String, DateTime> measurements = new Dictionary<String, DateTime>();

            while (true)
            {
                try
                {
                    RemoteCommand rcAnswer = m_device.writeCommandWaitForReponse(rcRead);

                    // Each answer starts with an unsigned 16-bit count. A count of 0 ends the
                    // listing, so an empty device yields an empty dictionary after one round trip.
                    ushort count = rcAnswer.readUShort();
                    if (count == 0)
                    {
                        break;
                    }
                    for (int i = 0; i < count; ++i)
                    {
                        // Each entry is a 16-bit name length, that many UTF-8 bytes of name, and a
                        // 64-bit timestamp.
                        ushort nameLen = rcAnswer.readUShort();
                        String name = rcAnswer.readUTF8String(nameLen);
                        // The timestamp is divided by 1000 and added as milliseconds to midnight
                        // of 1 January 2000, so 86,400,000,000 becomes 86,400,000 ms, which is 2
                        // January 2000. The sub-millisecond part is truncated and the DateTime
                        // kind is unspecified. A name seen twice keeps the later date.
                        measurements[name] = new DateTime(2000, 1, 1).AddMilliseconds(rcAnswer.readLong() / 1000);
                    }

                    // next fragmant request
                    rcRead = new RemoteCommand(RemoteCommandIDs.COMMAND_READ_MEASUREMENTS);
                    rcRead.writeByte(RM_STATE_NORMAL); //continue reading
                }
                catch (USBNotReadyException)
                {
                    // After a USBNotReadyException the same request object is sent again after 100
                    // ms. A failed first request therefore repeats with byte 1, and a failed
                    // continuation with byte 0.
                    Thread.Sleep(100);
                }
            }

            return measurements;
        }

        /// <summary>
        /// Reads and verifies the user settings partition and decodes its records into the fields.
        /// It then renders those fields, plus the device's input descriptions, as the
        /// SMProjectProperties XML with a trailing cs checksum. Fields without a record keep their
        /// current values, so right after construction they hold the declared defaults.
        /// writeUserSettings calls this method too and ignores the returned string.
        /// </summary>
        public String readUserSettings()
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("parameter mode not active");
            }

            // Only the first four bytes are read at first, to learn the payload length. On a
            // big-endian host they are reversed so that ToInt32 reads them as a little-endian
            // number, the byte order writeUserSettings stores.
            byte[] data = m_device.readPartition(PartitionType.USER_SETTINGS, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }

            // The partition starts with an 8-byte header: the payload length at 0, the Crc32 of
            // the payload at 4, and the payload from 8. max is the total size, so a payload length
            // of 21 gives max = 29.
            int offset = 8;
            int max = offset + BitConverter.ToInt32(data, 0);
            // A payload of at least one byte and a total of at most 10000 bytes are required. A
            // negative or oversized length is treated like corrupt data and throws before the full
            // read.
            if (max < offset + 1 || max > 10000) /* aktuelle testsettings 5 + 16 =21, 255=325 */
            {
                throw new CommandFailedException();
            }

            // The second read fetches header and payload together, max bytes in all.
            data = m_device.readPartition(PartitionType.USER_SETTINGS, max);
            UInt32 referenceCrc = BitConverter.ToUInt32(data, 4);

            var crc = new Crc32();
            // The Crc32 covers the payload only, bytes 8 to max-1, not the header. Any mismatch
            // with the stored value throws before a single field is changed.
            crc.ComputeHash(data, offset, max - offset);
            
            if (referenceCrc != crc.CrcValue)
            {
                throw new CommandFailedException();
            }

            m_driverConfigurationData = null;

            // The payload is a list of records: a 2-byte big-endian id, a 2-byte big-endian
            // length, then that many bytes. Id 0xFFFF ends the list early. offset is moved past
            // the data before the switch, so unknown ids are skipped without breaking the walk.
            while (offset < max)
            {
                ushort parameter = (ushort)((data[offset++] << 8) | data[offset++]);
                if (parameter == 0xffff)
                {
                    break;
                }

                ushort parameterLen = (ushort)((data[offset++] << 8) | data[offset++]);
                // A zero-length record has only its header, which offset has already passed, so it
                // is skipped without touching any field.
                if (parameterLen == 0)
                {
                    continue;
                }

                // The record's bytes are loaded into a RemoteCommand with id 0 that serves as a
                // reader for the typed reads in the switch. A tag that repeats overwrites the
                // earlier value, so the last record wins.
                RemoteCommand parameterData = new RemoteCommand(0);
                parameterData.setData(data, offset, parameterLen);
                offset += parameterLen;

                switch (parameter)
                {
                    case SettingTags.SETTINGS_STORAGE_TAG_VALUE_TYPE:
                        m_valueType = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_AUTOPOWER_OFF_TIME:
                        m_autoPowerOffTime = parameterData.readULong() / 60000000;
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_DISPLAY_CONTRAST:
                        m_displayContrast = parameterData.readByte();
                        // Stored values above 100 are clamped, e.g. 150 becomes 100, and
                        // writeUserSettings then writes the clamped value back; brightness below
                        // gets the same treatment.
                        if (m_displayContrast > 100)
                        {
                            m_displayContrast = 100;
                        }
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_BACKLIGHT_BRIGHTNESS:
                        m_backlightBrightness = parameterData.readByte();
                        if (m_backlightBrightness > 100)
                        {
                            m_backlightBrightness = 100;
                        }
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_BACKLIGHT_TIME:
                        m_backlightTime = parameterData.readULong() / 1000000;
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_SF:
                        m_sfValueA = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_AF:
                        m_afValueA = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_ST:
                        m_stValueA = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_AT:
                        m_atValueA = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_UNIT:
                        m_unitA = parameterData.readUTF8String();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_FACTOR:
                        m_factorA = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_OFFSET:
                        m_offsetA = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_SCALE:
                        // The raw number is cast to Scales without checking that it is a defined
                        // member, and it is rendered back as that same number.
                        m_scaleA = (Scales)parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_SF:
                        m_sfValueB = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_AF:
                        m_afValueB = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_ST:
                        m_stValueB = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_AT:
                        m_atValueB = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_UNIT:
                        m_unitB = parameterData.readUTF8String();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_FACTOR:
                        m_factorB = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_OFFSET:
                        m_offsetB = parameterData.readFloat();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_SCALE:
                        m_scaleB = (Scales)parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_0:
                        m_channelType[0] = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_1:
                        m_channelType[1] = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_2:
                        m_channelType[2] = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_3:
                        m_channelType[3] = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_CALCULATION_TYPE:
                        m_calculationType = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_PRESSURE_UNIT:
                        m_pressureUnit = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_TEMPERATURE_UNIT:
                        m_temperatureUnit = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_FLOW_UNIT:
                        m_flowUnit = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_SPEED_UNIT:
                        m_speedUnit = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_POWER_UNIT:
                        m_powerUnit = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_CODE_UNIT:
                        m_codeUnit = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_DRIVER_CONFIGURATION_DATA:
                        m_driverConfigurationData = parameterData.getData();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_LANGUAGE:
                        m_language = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_BLINK_INTERVAL:
                        // Divided by 1000, so a stored 500,000 gives the default 500.
                        m_blinkInterval = parameterData.readLong() / 1000;
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_MAX_SENSORS:
                        m_maxSensors = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_MAX_CHANNELS:
                        m_maxChannels = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_DEVICE_VERSION:
                        m_deviceVersion = parameterData.readByte();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_DATE_FORMAT:
                        m_dateFormat = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_MASS_STORAGE_INDEX:
                        m_massStorageIndex = parameterData.readUInt();
                        break;
                    case SettingTags.SETTINGS_STORAGE_TAG_MEASUREMENT_FILE_COUNTER:
                        m_measurementFileCounter = parameterData.readUInt();
                        break;
                }
            }

            // read inputinfos
            // The answers only feed the XML and are not stored.
            InputInfo[] inputinfo = InputUtils.readInputInfos(m_device);

            // The XML is built after the walk, so it shows the values just read, with defaults for
            // any missing records.
            XmlDocument xmlSettings = new XmlDocument();

            XmlProcessingInstruction xmlPi = xmlSettings.CreateProcessingInstruction(PROCESSING_INSTRUCTION_FIRST,
                    PROCESSING_INSTRUCTION_LAST);
            xmlSettings.AppendChild(xmlPi);

            // Root element with the XML Schema namespace declarations. Its children follow in a
            // fixed order, with the cs checksum element last.
            XmlElement xmlProjectProps = xmlSettings.CreateElement(SM_PROJECT_PROPERTIES_ELEMENT_NAME);
            xmlSettings.AppendChild(xmlProjectProps);
            xmlProjectProps.SetAttribute(XMLNS_XSI_ATTRIBUTE_NAME, XMLNS_XSI_VALUE);
            xmlProjectProps.SetAttribute(XMLNS_XSD_ATTRIBUTE_NAME, XMLNS_XSD_VALUE);

            XmlElement xmlObjVersion = xmlSettings.CreateElement(OBJ_VERSION_ELEMENT_NAME);
            xmlObjVersion.AppendChild(xmlSettings.CreateTextNode(OBJ_VERSION_VALUE));
            xmlProjectProps.AppendChild(xmlObjVersion);

            // deviceVersion, maxCountSensors and maxCountChannels are plain decimal numbers.
            // writeUserSettings uses the first only for comparison and the other two as new
            // limits.
            XmlElement xmlDeviceVersion = xmlSettings.CreateElement(DEVICE_VERSION_ELEMENT_NAME);
            xmlDeviceVersion.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_deviceVersion)));
            xmlProjectProps.AppendChild(xmlDeviceVersion);

            XmlElement xmlMaxSensors = xmlSettings.CreateElement(MAX_COUNT_SENSORS_ELEMENT_NAME);
            xmlMaxSensors.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_maxSensors)));
            xmlProjectProps.AppendChild(xmlMaxSensors);

            XmlElement xmlMaxChannels = xmlSettings.CreateElement(MAX_COUNT_CHANNELS_ELEMENT_NAME);
            xmlMaxChannels.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_maxChannels)));
            xmlProjectProps.AppendChild(xmlMaxChannels);

            // The disp element carries m_valueType, which writeUserSettings accepts from 0 to 4.
            XmlElement xmlDisp = xmlSettings.CreateElement(DISP_ELEMENT_NAME);
            xmlDisp.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_valueType)));
            xmlProjectProps.AppendChild(xmlDisp);

            XmlElement xmlAutopowerTime = xmlSettings.CreateElement(AUTOPOWER_TIME_ELEMENT_NAME);
            xmlAutopowerTime.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_autoPowerOffTime)));
            xmlProjectProps.AppendChild(xmlAutopowerTime);

            XmlElement xmlContrast = xmlSettings.CreateElement(CONTRAST_ELEMENT_NAME);
            xmlContrast.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_displayContrast)));
            xmlProjectProps.AppendChild(xmlContrast);

            // illuminationTime carries the backlight time field; brightness has no element.
            XmlElement xmlIlluminationTime = xmlSettings.CreateElement(ILLUMINATION_TIME_ELEMENT_NAME);
            xmlIlluminationTime.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_backlightTime)));
            xmlProjectProps.AppendChild(xmlIlluminationTime);

            XmlElement xmlAux1SignalFrom = xmlSettings.CreateElement(AUX1_SIGNAL_FROM_ELEMENT_NAME);
            // Float values go through the fixed en-US culture, so they use a decimal point, e.g.
            // 3000 or 0.5, and parse back identically.
            xmlAux1SignalFrom.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_sfValueA, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux1SignalFrom);

            XmlElement xmlAux1SignalTo = xmlSettings.CreateElement(AUX1_SIGNAL_TO_ELEMENT_NAME);
            xmlAux1SignalTo.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_stValueA, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux1SignalTo);

            XmlElement xmlAux1ValFrom = xmlSettings.CreateElement(AUX1_VAL_FROM_ELEMENT_NAME);
            xmlAux1ValFrom.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_afValueA, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux1ValFrom);

            XmlElement xmlAux1ValTo = xmlSettings.CreateElement(AUX1_VAL_TO_ELEMENT_NAME);
            xmlAux1ValTo.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_atValueA, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux1ValTo);

            XmlElement xmlAux1ValUnit = xmlSettings.CreateElement(AUX1_VAL_UNIT_ELEMENT_NAME);
            xmlAux1ValUnit.AppendChild(xmlSettings.CreateTextNode(m_unitA));
            xmlProjectProps.AppendChild(xmlAux1ValUnit);

            XmlElement xmlAux1BaseFactor = xmlSettings.CreateElement(AUX1_BASE_FACTOR_ELEMENT_NAME);
            xmlAux1BaseFactor.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_factorA, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux1BaseFactor);

            XmlElement xmlAux1BaseOffset = xmlSettings.CreateElement(AUX1_BASE_OFFSET_ELEMENT_NAME);
            xmlAux1BaseOffset.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_offsetA, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux1BaseOffset);

            XmlElement xmlAux1BaseScale = xmlSettings.CreateElement(AUX1_BASE_SCALE_ELEMENT_NAME);
            // The scale is written as the enum's underlying number, not its name, which matches
            // the UInt32 parse on write.
            xmlAux1BaseScale.AppendChild(xmlSettings.CreateTextNode(Convert.ToString((uint)m_scaleA)));
            xmlProjectProps.AppendChild(xmlAux1BaseScale);

            /* second aux only available for C500 and M200(C), to be ignored for D controller ? who knows */
            XmlElement xmlAux2SignalFrom = xmlSettings.CreateElement(AUX2_SIGNAL_FROM_ELEMENT_NAME);
            xmlAux2SignalFrom.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_sfValueB, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux2SignalFrom);

            XmlElement xmlAux2SignalTo = xmlSettings.CreateElement(AUX2_SIGNAL_TO_ELEMENT_NAME);
            xmlAux2SignalTo.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_stValueB, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux2SignalTo);

            XmlElement xmlAux2ValFrom = xmlSettings.CreateElement(AUX2_VAL_FROM_ELEMENT_NAME);
            xmlAux2ValFrom.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_afValueB, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux2ValFrom);

            XmlElement xmlAux2ValTo = xmlSettings.CreateElement(AUX2_VAL_TO_ELEMENT_NAME);
            xmlAux2ValTo.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_atValueB, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux2ValTo);

            XmlElement xmlAux2ValUnit = xmlSettings.CreateElement(AUX2_VAL_UNIT_ELEMENT_NAME);
            xmlAux2ValUnit.AppendChild(xmlSettings.CreateTextNode(m_unitB));
            xmlProjectProps.AppendChild(xmlAux2ValUnit);

            XmlElement xmlAux2BaseFactor = xmlSettings.CreateElement(AUX2_BASE_FACTOR_ELEMENT_NAME);
            xmlAux2BaseFactor.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_factorB, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux2BaseFactor);

            XmlElement xmlAux2BaseOffset = xmlSettings.CreateElement(AUX2_BASE_OFFSET_ELEMENT_NAME);
            xmlAux2BaseOffset.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_offsetB, cultureInfo)));
            xmlProjectProps.AppendChild(xmlAux2BaseOffset);

            XmlElement xmlAux2BaseScale = xmlSettings.CreateElement(AUX2_BASE_SCALE_ELEMENT_NAME);
            xmlAux2BaseScale.AppendChild(xmlSettings.CreateTextNode(Convert.ToString((uint)m_scaleB)));
            xmlProjectProps.AppendChild(xmlAux2BaseScale);

            // Display lines carry raw channel codes, with 0 for an empty line.
            XmlElement xmlDispLine1 = xmlSettings.CreateElement(DISP_LINE1_ELEMENT_NAME);
            xmlDispLine1.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_channelType[0])));
            xmlProjectProps.AppendChild(xmlDispLine1);

            XmlElement xmlDispLine2 = xmlSettings.CreateElement(DISP_LINE2_ELEMENT_NAME);
            xmlDispLine2.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_channelType[1])));
            xmlProjectProps.AppendChild(xmlDispLine2);

            XmlElement xmlDispLine3 = xmlSettings.CreateElement(DISP_LINE3_ELEMENT_NAME);
            xmlDispLine3.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_channelType[2])));
            xmlProjectProps.AppendChild(xmlDispLine3);

            XmlElement xmlDispLine4 = xmlSettings.CreateElement(DISP_LINE4_ELEMENT_NAME);
            xmlDispLine4.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_channelType[3])));
            xmlProjectProps.AppendChild(xmlDispLine4);

            XmlElement xmlCalc = xmlSettings.CreateElement(CALC_ELEMENT_NAME);
            xmlCalc.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_calculationType)));
            xmlProjectProps.AppendChild(xmlCalc);

            XmlElement xmlUnitPressure = xmlSettings.CreateElement(UNIT_PRESSURE_ELEMENT_NAME);
            xmlUnitPressure.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_pressureUnit)));
            xmlProjectProps.AppendChild(xmlUnitPressure);

            XmlElement xmlUnitTemp = xmlSettings.CreateElement(UNIT_TEMP_ELEMENT_NAME);
            xmlUnitTemp.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_temperatureUnit)));
            xmlProjectProps.AppendChild(xmlUnitTemp);

            XmlElement xmlUnitFlow = xmlSettings.CreateElement(UNIT_FLOW_ELEMENT_NAME);
            xmlUnitFlow.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_flowUnit)));
            xmlProjectProps.AppendChild(xmlUnitFlow);

            XmlElement xmlUnitSpeed = xmlSettings.CreateElement(UNIT_SPEED_ELEMENT_NAME);
            xmlUnitSpeed.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_speedUnit)));
            xmlProjectProps.AppendChild(xmlUnitSpeed);

            XmlElement xmlUnitPower = xmlSettings.CreateElement(UNIT_POWER_ELEMENT_NAME);
            xmlUnitPower.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_powerUnit)));
            xmlProjectProps.AppendChild(xmlUnitPower);

            XmlElement xmlUnitCode = xmlSettings.CreateElement(UNIT_CODE_ELEMENT_NAME);
            xmlUnitCode.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_codeUnit)));
            xmlProjectProps.AppendChild(xmlUnitCode);

            XmlElement xmlLanguage = xmlSettings.CreateElement(LANGUAGE_ELEMENT_NAME);
            xmlLanguage.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(m_language)));
            xmlProjectProps.AppendChild(xmlLanguage);

            // Input descriptions go into one container. Inputs whose unit type is UNKNOWN are left
            // out, so the container may be empty.
            XmlElement xmlSMInputDescriptions = xmlSettings.CreateElement(SM_INPUT_DESCRIPTIONS_ELEMENT_NAME);
            xmlProjectProps.AppendChild(xmlSMInputDescriptions);

            // Exactly 16 inputs are visited, so the array from readInputInfos must have at least
            // 16 entries.
            for (int i = 0; i < 16; ++i)
            {
                if (inputinfo[i].unitType != UnitType.UNKNOWN)
                {
                    XmlElement xmlInput = xmlSettings.CreateElement(SM_INPUT_DESCRIPTION_ELEMENT_NAME);
                    xmlSMInputDescriptions.AppendChild(xmlInput);

                    XmlElement xmlInputObjVersion = xmlSettings.CreateElement(OBJ_VERSION_ELEMENT_NAME);
                    xmlInputObjVersion.AppendChild(xmlSettings.CreateTextNode(INPUT_DESCRIPTION_OBJ_VERSION_VALUE));
                    xmlInput.AppendChild(xmlInputObjVersion);

                    XmlElement xmlInputType = xmlSettings.CreateElement(INPUT_TYPE_ELEMENT_NAME);
                    // Input numbers passed to getInputType are 1-based, so index 0 is input 1; the
                    // device version is cast to DeviceType for the lookup.
                    xmlInputType.AppendChild(xmlSettings.CreateTextNode(
                                    InputUtils.getInputType((DeviceType)m_deviceVersion, i + 1, inputinfo)));
                    xmlInput.AppendChild(xmlInputType);

                    String unitVal;
                    // Inputs are grouped by four: indexes 0 to 3 take the aux1 unit, 4 to 7 the
                    // aux2 unit, and 8 to 15 pass null. For example, index 5 gives 5/4 = 1 and so
                    // m_unitB. getUnitName receives the unit type as well.
                    if (i / 4 == 0)
                    {
                        unitVal = m_unitA;
                    }
                    else if (i / 4 == 1)
                    {
                        unitVal = m_unitB;
                    }
                    else
                    {
                        unitVal = null;
                    }
                    XmlElement xmlInputUnit = xmlSettings.CreateElement(UNIT_ELEMENT_NAME);
                    xmlInputUnit.AppendChild(xmlSettings.CreateTextNode(InputUtils.getUnitName(
                                    inputinfo[i].unitType, unitVal)));
                    xmlInput.AppendChild(xmlInputUnit);

                    float lowerRange, upperRange;
                    // EXTERNAL inputs report their af/at value range, and all others their min/max
                    // values.
                    if (inputinfo[i].unitType == UnitType.EXTERNAL)
                    {
                        lowerRange = inputinfo[i].afValue;
                        upperRange = inputinfo[i].atValue;
                    }
                    else
                    {
                        lowerRange = inputinfo[i].minValue;
                        upperRange = inputinfo[i].maxValue;
                    }
                    XmlElement xmlInputLowerRange = xmlSettings.CreateElement(LOWER_RANGE_ELEMENT_NAME);
                    xmlInputLowerRange.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(lowerRange, cultureInfo)));
                    xmlInput.AppendChild(xmlInputLowerRange);

                    XmlElement xmlInputUpperRange = xmlSettings.CreateElement(UPPER_RANGE_ELEMENT_NAME);
                    xmlInputUpperRange.AppendChild(xmlSettings.CreateTextNode(Convert.ToString(upperRange, cultureInfo)));
                    xmlInput.AppendChild(xmlInputUpperRange);
                }
            }

            // The cs element is created empty and appended last. The text the checksum covers,
            // everything before the final <cs>, is therefore complete when the first save runs.
            XmlElement xmlCS = xmlSettings.CreateElement(CS_ELEMENT_NAME);
            XmlText xmlCSData = xmlSettings.CreateTextNode("");
            xmlCS.AppendChild(xmlCSData);
            xmlProjectProps.AppendChild(xmlCS);

            // Two-pass save: the first save fixes the bytes before <cs>, and calcCS reduces them
            // to a number that becomes the element's text. The document is then saved again from
            // position 0. Filling in cs does not change the covered bytes. The number adds at
            // least one character, so the second save is longer and fully overwrites the first.
            MemoryStream tempMs = new MemoryStream();
            xmlSettings.Save(tempMs);
            xmlCSData.Value = Convert.ToString(calcCS(tempMs));
            tempMs.Position = 0;
            xmlSettings.Save(tempMs);

            return Encoding.UTF8.GetString(tempMs.ToArray());
        }

        /**
         * assumes that the custom language data is consistent with the current settings (e.g. PED versus Force P).
         **/
        public void writeCustomLanguage(String languageData)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("parameter mode not active");
            }

            // Archive entries keyed by name; this archive holds a single TLV file.
            Dictionary<String, Stream> entries = new Dictionary<String, Stream>(1);
            String deviceType;
            // The text is parsed into key/value pairs. The device type it reports through the out
            // parameter is not used further here.
            Dictionary<String, String> language = LanguageFile.parseLanguage(languageData, out deviceType);

            // All pairs go into the tlv section of an otherwise empty property set, which is then
            // written in TLV form to ms.
            Properties properties = PropertiesFactory.createEmpty();
            Properties section = properties.getProperties("tlv");
            section.putAll(language);

            MemoryStream ms = new MemoryStream();
            TLVWriter.createTLV(ms, properties);
            ms.Flush();
            entries.Add(CUSTOM_LANGUAGE_FILE_NAME, ms);

            // switch to begin
            ms.Position = 0;

            JCAR5Archive customLanguageArchive = new JCAR5Archive();

            MemoryStream archiveMs = new MemoryStream();
            // The archive is built in memory with empty archive properties, and the finished bytes
            // are written as the whole custom language partition.
            customLanguageArchive.createArchive(entries, archiveMs, PropertiesFactory.createEmpty());
            archiveMs.Flush();
            byte[] archiveData = archiveMs.ToArray();

            m_device.writePartition(PartitionType.CUSTOM_LANGUAGE, archiveData);
            // Only the in-memory language field is set here, to 5, the highest value
            // writeUserSettings accepts. This method writes no settings record.
            m_language = 5;
        }

        /// <summary>
        /// Applies an SMProjectProperties document to the device. The steps run in a fixed order:
        /// structure and objVersion check, optional checksum check, refresh from the device, device
        /// version check, then each element in turn, with the counts before the display lines and
        /// the calculation. Every element is optional, and an absent one leaves the field as read
        /// from the device. Failures throw ArgumentException or WrongDeviceException before
        /// anything is written, though fields assigned earlier in the same call stay changed in
        /// memory.
        /// </summary>
        public void writeUserSettings(String settings)
        {
            if (m_device == null)
            {
                throw new InvalidOperationException("parameter mode not active");
            }

            XmlDocument xmlSettings = new XmlDocument();
            // LoadXml throws an XmlException for text that is not well-formed XML, before any
            // other check runs.
            xmlSettings.LoadXml(settings);

            // The document indexer yields the root only if it is named SMProjectProperties, so any
            // other root is rejected.
            XmlNode projectProperties = xmlSettings[SM_PROJECT_PROPERTIES_ELEMENT_NAME];
            if (projectProperties == null)
            {
                throw new ArgumentException("SMProjectProperties tag not found", "settings");
            }

            XmlNode xmlObjVersion = projectProperties[OBJ_VERSION_ELEMENT_NAME];
            if (xmlObjVersion == null)
            {
                throw new ArgumentException("no objVersion specified", "settings");
            }
            // The comparison is on the exact inner text, so a value with surrounding whitespace
            // such as ' 1 ' is rejected too.
            if (!OBJ_VERSION_VALUE.Equals(xmlObjVersion.InnerText))
            {
                throw new ArgumentException("incompatible objVersion: " + xmlObjVersion.InnerText + ", but required: 1", "settings");
            }

            // The checksum is computed over the caller's string as UTF-8 bytes, the same way
            // readUserSettings computed it over the saved document. Everything before the last
            // <cs> must therefore be byte-for-byte unchanged: editing any earlier element, or
            // reformatting, changes the result.
            MemoryStream ms = new MemoryStream();
            byte[] msd = Encoding.UTF8.GetBytes(settings);
            ms.Write(msd, 0, msd.Length);
            ms.Position = 0;
            ulong calcedCS = calcCS(ms);

            // The cs element is optional; a document without it skips the checksum test entirely.
            XmlNode xmlCS = projectProperties[CS_ELEMENT_NAME];
            if (xmlCS != null)
            {
                // The mismatch ArgumentException is caught by the first handler and rethrown as
                // is, so only parse failures such as FormatException or OverflowException get the
                // can't parse message. The same two-handler pattern recurs for every validated
                // element below.
                try
                {
                    ulong cs = ulong.Parse(xmlCS.InnerText);
                    if (calcedCS != cs)
                    {
                        throw new ArgumentException("check sum error: " + cs + ", but required: " + calcedCS, "settings");
                    }
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse cs: " + xmlCS.InnerText, "settings");
                }
            }

            try
            {
                // The fields are refreshed from the device before the XML is applied. Elements
                // missing from the document therefore take the device's current values, and
                // round-trip-only fields such as brightness, blink interval and driver data are
                // current. If the read fails, the fields keep whatever they held and the call
                // continues.
                readUserSettings();
            }
            catch (Exception)
            {
                // ignore, assume new connected device
            }

            XmlNode xmlDeviceVersion = projectProperties[DEVICE_VERSION_ELEMENT_NAME];
            if (xmlDeviceVersion != null)
            {
                try
                {
                    // The XML's device version must parse as a byte and equal m_deviceVersion. A
                    // mismatch throws WrongDeviceException, which the first handler passes through
                    // unchanged; a non-numeric or out-of-range value becomes an ArgumentException.
                    byte deviceVersion = byte.Parse(xmlDeviceVersion.InnerText);
                    if (m_deviceVersion != deviceVersion)
                    {
                        throw new WrongDeviceException();
                    }
                }
                catch (WrongDeviceException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse device version: " + xmlDeviceVersion.InnerText, "settings");
                }
            }

            // set sensor and channel count; needs to be set before
            // disp/calc/inputinfo values are tested
            XmlNode xmlMaxCountSensors = projectProperties[MAX_COUNT_SENSORS_ELEMENT_NAME];
            if (xmlMaxCountSensors != null)
            {
                try
                {
                    UInt32 maxSensors = UInt32.Parse(xmlMaxCountSensors.InnerText);

                    // The limits follow the connected device's version, not the XML. ANALOG
                    // allows up to 2 sensors and CAN up to 4. Any other version has no
                    // upper bound here, and 0 is rejected for all.
                    if (maxSensors > MAX_ANALOG_SENSORS && m_deviceVersion == (byte)DeviceType.ANALOG)
                    {
                        throw new ArgumentException("analog device maximal sensors parameter to large: " + maxSensors
                                        + ", maximal allowed: " + MAX_ANALOG_SENSORS
                        , "settings");
                    }
                    if (maxSensors > MAX_CAN_SENSORS && m_deviceVersion == (byte)DeviceType.CAN)
                    {
                        throw new ArgumentException("can device maximal sensors parameter to large: " + maxSensors
                                        + ", maximal allowed: " + MAX_CAN_SENSORS
                        , "settings");
                    }
                    if (maxSensors == 0)
                    {
                        throw new ArgumentException("maximal sensors needs to be greater than 0: " + maxSensors
                        , "settings");
                    }
                    // Example: 3 is rejected on an ANALOG device (above 2) but stored on a CAN
                    // device, and 0 is rejected on any device.
                    m_maxSensors = maxSensors;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse max count sensors: " + xmlMaxCountSensors.InnerText, "settings");
                }
            }

            XmlNode xmlMaxCountChannels = projectProperties[MAX_COUNT_CHANNELS_ELEMENT_NAME];
            if (xmlMaxCountChannels != null)
            {
                try
                {
                    UInt32 maxChannels = UInt32.Parse(xmlMaxCountChannels.InnerText);

                    // Same scheme for channels per sensor: at most 2 for ANALOG and 4 for
                    // CAN.
                    if (maxChannels > MAX_CHANNELS_PER_ANALOG_SENSOR && m_deviceVersion == (byte)DeviceType.ANALOG)
                    {
                        throw new ArgumentException("analog device maximal channels per sensor parameter to large: " + maxChannels
                                        + ", maximal allowed: " + MAX_CHANNELS_PER_ANALOG_SENSOR
                        , "settings");
                    }
                    if (maxChannels > MAX_CHANNELS_PER_CAN_SENSOR && m_deviceVersion == (byte)DeviceType.CAN)
                    {
                        throw new ArgumentException("can device maximal channels per sensor parameter to large: " + maxChannels
                                        + ", maximal allowed: " + MAX_CHANNELS_PER_CAN_SENSOR
                        , "settings");
                    }
                    if (maxChannels == 0)
                    {
                        throw new ArgumentException("maximal channels per sensor needs to be greater than 0: " + maxChannels
                        , "settings");
                    }
                    // Example: maxCountChannels 3 fails on ANALOG (limit 2) and passes on CAN
                    // (limit 4); without the element, the value read from the device stays.
                    m_maxChannels = maxChannels;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse max count channels: " + xmlMaxCountChannels.InnerText, "settings");
                }
            }

            XmlNode xmlDisp = projectProperties[DISP_ELEMENT_NAME];
            if (xmlDisp != null)
            {
                try
                {
                    // Values 0 to 4 are accepted. A negative or non-numeric text fails
                    // UInt32.Parse and is reported as unparseable.
                    UInt32 disp = UInt32.Parse(xmlDisp.InnerText);
                    if (disp > 4)
                    {
                        throw new ArgumentException("disp out of range: " + disp + ", maximal allowed: " + 4, "settings");
                    }
                    m_valueType = disp;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse disp: " + xmlDisp.InnerText, "settings");
                }
            }

            XmlNode xmlAutopowerTime = projectProperties[AUTOPOWER_TIME_ELEMENT_NAME];
            if (xmlAutopowerTime != null)
            {
                try
                {
                    // Accepted up to 100 in the field's own unit. It is multiplied by 60,000,000
                    // on write, so 100 becomes 6,000,000,000, which fits the 64-bit record.
                    UInt64 autopowerTime = UInt64.Parse(xmlAutopowerTime.InnerText);
                    if (autopowerTime > 100)
                    {
                        throw new ArgumentException("auto power time out of range: " + autopowerTime + ", maximal allowed: " + 100, "settings");
                    }
                    m_autoPowerOffTime = autopowerTime;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse auto power time: " + xmlAutopowerTime.InnerText, "settings");
                }
            }

            XmlNode xmlContrast = projectProperties[CONTRAST_ELEMENT_NAME];
            if (xmlContrast != null)
            {
                try
                {
                    // byte.Parse rejects anything above 255 as unparseable, while 101 to 255 parse
                    // but fail the range check.
                    byte contrast = byte.Parse(xmlContrast.InnerText);
                    if (contrast > 100)
                    {
                        throw new ArgumentException("contrast out of range: " + contrast + ", maximal allowed: " + 100, "settings");
                    }
                    m_displayContrast = contrast;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse contrast: " + xmlContrast.InnerText, "settings");
                }
            }

            XmlNode xmlIlluminationTime = projectProperties[ILLUMINATION_TIME_ELEMENT_NAME];
            if (xmlIlluminationTime != null)
            {
                try
                {
                    // The same 0 to 100 rule as the auto power time; the value is multiplied by
                    // 1,000,000 on write.
                    UInt64 illuminationTime = UInt64.Parse(xmlIlluminationTime.InnerText);
                    if (illuminationTime > 100)
                    {
                        throw new ArgumentException("illumination time out of range: " + illuminationTime + ", maximal allowed: " + 100, "settings");
                    }
                    m_backlightTime = illuminationTime;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse illumination time: " + xmlIlluminationTime.InnerText, "settings");
                }
            }

            XmlNode xmlAux1SignalFrom = projectProperties[AUX1_SIGNAL_FROM_ELEMENT_NAME];
            if (xmlAux1SignalFrom != null)
            {
                try
                {
                    // Aux values are parsed with the en-US culture and have no range check, so a
                    // comma is not taken as a decimal separator.
                    m_sfValueA = float.Parse(xmlAux1SignalFrom.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 signal from: " + xmlAux1SignalFrom.InnerText, "settings");
                }
            }

            XmlNode xmlAux1SignalTo = projectProperties[AUX1_SIGNAL_TO_ELEMENT_NAME];
            if (xmlAux1SignalTo != null)
            {
                try
                {
                    m_stValueA = float.Parse(xmlAux1SignalTo.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 signal to: " + xmlAux1SignalTo.InnerText, "settings");
                }
            }

            XmlNode xmlAux1ValFrom = projectProperties[AUX1_VAL_FROM_ELEMENT_NAME];
            if (xmlAux1ValFrom != null)
            {
                try
                {
                    m_afValueA = float.Parse(xmlAux1ValFrom.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 val from: " + xmlAux1ValFrom.InnerText, "settings");
                }
            }

            XmlNode xmlAux1ValTo = projectProperties[AUX1_VAL_TO_ELEMENT_NAME];
            if (xmlAux1ValTo != null)
            {
                try
                {
                    m_atValueA = float.Parse(xmlAux1ValTo.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 val to: " + xmlAux1ValTo.InnerText, "settings");
                }
            }

            XmlNode xmlAux1ValUnit = projectProperties[AUX1_VAL_UNIT_ELEMENT_NAME];
            if (xmlAux1ValUnit != null)
            {
                String unit = xmlAux1ValUnit.InnerText;
                // Length is counted in UTF-16 characters, at most 5. The record later uses the
                // UTF-8 byte count, so a 5-character unit can take more than 5 bytes. There is no
                // parse step, so this check is the only failure.
                if (unit.Length > MAX_UNIT_LENGTH)
                {
                    throw new ArgumentException("aux1 val unit to long: " + unit.Length
                                    + ", maximal length allowed: " + MAX_UNIT_LENGTH
                    , "settings");
                }

                m_unitA = unit;
            }

            XmlNode xmlAux1BaseFactor = projectProperties[AUX1_BASE_FACTOR_ELEMENT_NAME];
            if (xmlAux1BaseFactor != null)
            {
                try
                {
                    m_factorA = float.Parse(xmlAux1BaseFactor.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 factor: " + xmlAux1BaseFactor.InnerText, "settings");
                }
            }

            XmlNode xmlAux1BaseOffset = projectProperties[AUX1_BASE_OFFSET_ELEMENT_NAME];
            if (xmlAux1BaseOffset != null)
            {
                try
                {
                    m_offsetA = float.Parse(xmlAux1BaseOffset.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 offset: " + xmlAux1BaseOffset.InnerText, "settings");
                }
            }

            XmlNode xmlAux1BaseScale = projectProperties[AUX1_BASE_SCALE_ELEMENT_NAME];
            if (xmlAux1BaseScale != null)
            {
                try
                {
                    // Any unsigned number is cast to Scales without checking that it is a defined
                    // member.
                    m_scaleA = (Scales)UInt32.Parse(xmlAux1BaseScale.InnerText);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux1 scale: " + xmlAux1BaseScale.InnerText, "settings");
                }
            }

            // second aux only available for C500 and M200(C), to be ignored for D controller ? who knows
            XmlNode xmlAux2SignalFrom = projectProperties[AUX2_SIGNAL_FROM_ELEMENT_NAME];
            // The aux2 elements follow the aux1 rules: culture-fixed floats without range checks,
            // a unit of at most 5 characters, and an unchecked scale number.
            if (xmlAux2SignalFrom != null)
            {
                try
                {
                    m_sfValueB = float.Parse(xmlAux2SignalFrom.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 signal from: " + xmlAux2SignalFrom.InnerText, "settings");
                }
            }

            XmlNode xmlAux2SignalTo = projectProperties[AUX2_SIGNAL_TO_ELEMENT_NAME];
            if (xmlAux2SignalTo != null)
            {
                try
                {
                    m_stValueB = float.Parse(xmlAux2SignalTo.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 signal to: " + xmlAux2SignalTo.InnerText, "settings");
                }
            }

            XmlNode xmlAux2ValFrom = projectProperties[AUX2_VAL_FROM_ELEMENT_NAME];
            if (xmlAux2ValFrom != null)
            {
                try
                {
                    m_afValueB = float.Parse(xmlAux2ValFrom.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 val from: " + xmlAux2ValFrom.InnerText, "settings");
                }
            }

            XmlNode xmlAux2ValTo = projectProperties[AUX2_VAL_TO_ELEMENT_NAME];
            if (xmlAux2ValTo != null)
            {
                try
                {
                    m_atValueB = float.Parse(xmlAux2ValTo.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 val to: " + xmlAux2ValTo.InnerText, "settings");
                }
            }

            XmlNode xmlAux2ValUnit = projectProperties[AUX2_VAL_UNIT_ELEMENT_NAME];
            if (xmlAux2ValUnit != null)
            {
                String unit = xmlAux2ValUnit.InnerText;
                if (unit.Length > MAX_UNIT_LENGTH)
                {
                    throw new ArgumentException("aux2 val unit to long: " + unit.Length
                                    + ", maximal length allowed: " + MAX_UNIT_LENGTH
                    , "settings");
                }
                m_unitB = unit;
            }

            XmlNode xmlAux2BaseFactor = projectProperties[AUX2_BASE_FACTOR_ELEMENT_NAME];
            if (xmlAux2BaseFactor != null)
            {
                try
                {
                    m_factorB = float.Parse(xmlAux2BaseFactor.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 factor: " + xmlAux2BaseFactor.InnerText, "settings");
                }
            }

            XmlNode xmlAux2BaseOffset = projectProperties[AUX2_BASE_OFFSET_ELEMENT_NAME];
            if (xmlAux2BaseOffset != null)
            {
                try
                {
                    m_offsetB = float.Parse(xmlAux2BaseOffset.InnerText, cultureInfo);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 offset: " + xmlAux2BaseOffset.InnerText, "settings");
                }
            }

            XmlNode xmlAux2BaseScale = projectProperties[AUX2_BASE_SCALE_ELEMENT_NAME];
            if (xmlAux2BaseScale != null)
            {
                try
                {
                    m_scaleB = (Scales)UInt32.Parse(xmlAux2BaseScale.InnerText);
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse aux2 scale: " + xmlAux2BaseScale.InnerText, "settings");
                }
            }

            XmlNode xmlDispLine1 = projectProperties[DISP_LINE1_ELEMENT_NAME];
            if (xmlDispLine1 != null)
            {
                try
                {
                    // Code 0 clears the line and skips every check. A nonzero code is split into a
                    // 0-based sensor index and a 1-based channel within that sensor, and each is
                    // checked against the current limits.
                    UInt32 channelType = UInt32.Parse(xmlDispLine1.InnerText);
                    if (channelType > 0)
                    {
                        if (channelType > MAX_CHANNEL_VALUE)
                        {
                            throw new ArgumentException("disp line1 out of range: " + channelType
                                            + ", maximal allowed: " + MAX_CHANNEL_VALUE
                            , "settings");
                        }

                        // Worked example: code 7 gives sensor (7-1)/4 = 1 and channel 7 - 1*4 = 3.
                        // With two sensors and two channels per sensor, the sensor passes but
                        // channel 3 > 2 is rejected. Code 9 gives sensor 2, which needs
                        // m_maxSensors of at least 3.
                        UInt32 sensorNo = (channelType - 1) / 4;
                        if (sensorNo >= m_maxSensors)
                        {
                            throw new ArgumentException("disp line1 violate maximal sensors value: " + channelType
                                            + ", maximal sensors: " + m_maxSensors
                            , "settings");
                        }
                        UInt32 channelNo = channelType - sensorNo * 4;
                        if (channelNo > m_maxChannels)
                        {
                            throw new ArgumentException("disp line1 violate maximal channels per sensor value: " + channelType
                                            + ", maximal channels per sensor: " + m_maxChannels
                            , "settings");
                        }
                    }
                    // The code is stored only once all checks pass; the other three lines repeat
                    // this logic for their own array slot.
                    m_channelType[0] = channelType;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse disp line1: " + xmlDispLine1.InnerText, "settings");
                }
            }

            XmlNode xmlDispLine2 = projectProperties[DISP_LINE2_ELEMENT_NAME];
            if (xmlDispLine2 != null)
            {
                try
                {
                    UInt32 channelType = UInt32.Parse(xmlDispLine2.InnerText);
                    if (channelType > 0)
                    {
                        if (channelType > MAX_CHANNEL_VALUE)
                        {
                            throw new ArgumentException("disp line2 out of range: " + channelType
                                            + ", maximal allowed: " + MAX_CHANNEL_VALUE
                            , "settings");
                        }

                        UInt32 sensorNo = (channelType - 1) / 4;
                        if (sensorNo >= m_maxSensors)
                        {
                            throw new ArgumentException("disp line2 violate maximal sensors value: " + channelType
                                            + ", maximal sensors: " + m_maxSensors
                            , "settings");
                        }
                        UInt32 channelNo = channelType - sensorNo * 4;
                        if (channelNo > m_maxChannels)
                        {
                            throw new ArgumentException("disp line2 violate maximal channels per sensor value: " + channelType
                                            + ", maximal channels per sensor: " + m_maxChannels
                            , "settings");
                        }
                    }
                    m_channelType[1] = channelType;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse disp line2: " + xmlDispLine2.InnerText, "settings");
                }
            }

            XmlNode xmlDispLine3 = projectProperties[DISP_LINE3_ELEMENT_NAME];
            if (xmlDispLine3 != null)
            {
                try
                {
                    UInt32 channelType = UInt32.Parse(xmlDispLine3.InnerText);
                    if (channelType > 0)
                    {
                        if (channelType > MAX_CHANNEL_VALUE)
                        {
                            throw new ArgumentException("disp line3 out of range: " + channelType
                                            + ", maximal allowed: " + MAX_CHANNEL_VALUE
                            , "settings");
                        }

                        UInt32 sensorNo = (channelType - 1) / 4;
                        if (sensorNo >= m_maxSensors)
                        {
                            throw new ArgumentException("disp line3 violate maximal sensors value: " + channelType
                                            + ", maximal sensors: " + m_maxSensors
                            , "settings");
                        }
                        UInt32 channelNo = channelType - sensorNo * 4;
                        if (channelNo > m_maxChannels)
                        {
                            throw new ArgumentException("disp line3 violate maximal channels per sensor value: " + channelType
                                            + ", maximal channels per sensor: " + m_maxChannels
                            , "settings");
                        }
                    }
                    m_channelType[2] = channelType;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse disp line3: " + xmlDispLine3.InnerText, "settings");
                }
            }

            XmlNode xmlDispLine4 = projectProperties[DISP_LINE4_ELEMENT_NAME];
            if (xmlDispLine4 != null)
            {
                try
                {
                    UInt32 channelType = UInt32.Parse(xmlDispLine4.InnerText);
                    if (channelType > 0)
                    {
                        if (channelType > MAX_CHANNEL_VALUE)
                        {
                            throw new ArgumentException("disp line4 out of range: " + channelType
                                            + ", maximal allowed: " + MAX_CHANNEL_VALUE
                            , "settings");
                        }

                        UInt32 sensorNo = (channelType - 1) / 4;
                        if (sensorNo >= m_maxSensors)
                        {
                            throw new ArgumentException("disp line4 violate maximal sensors value: " + channelType
                                            + ", maximal sensors: " + m_maxSensors
                            , "settings");
                        }
                        UInt32 channelNo = channelType - sensorNo * 4;
                        if (channelNo > m_maxChannels)
                        {
                            throw new ArgumentException("disp line4 violate maximal channels per sensor value: " + channelType
                                            + ", maximal channels per sensor: " + m_maxChannels
                            , "settings");
                        }
                    }
                    m_channelType[3] = channelType;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse disp line4: " + xmlDispLine4.InnerText, "settings");
                }
            }

            XmlNode xmlCalc = projectProperties[CALC_ELEMENT_NAME];
            if (xmlCalc != null)
            {
                try
                {
                    // 0 switches calculation off and skips all checks, leaving display line four
                    // as set. A nonzero value must be at most 24 and allowed for the current
                    // sensor count.
                    UInt32 calculation = UInt32.Parse(xmlCalc.InnerText);
                    if (calculation > 0)
                    {
                        if (calculation > MAX_CALCULATION_VALUE)
                        {
                            throw new ArgumentException("calculation setting out of range: " + calculation
                                            + ", maximal calculation setting allowed: " + MAX_CALCULATION_VALUE
                            , "settings");
                        }

                        // With one sensor no calculation is allowed at all. With a sensor count
                        // other than 1, 2 or 3, this table excludes no value from 1 to 24.
                        if (m_maxSensors == 1)
                        {
                            throw new ArgumentException("only one sensor allowed, calculation not possible!", "settings");
                        }
                        else if (m_maxSensors == 2)
                        {
                            // With two sensors only 1, 4, 13 and 19 pass. For example, 4 is none
                            // of 2, 3, 5 to 12, 14 to 18 or 20 and up, so it is accepted.
                            if (calculation == 2
                             || calculation == 3
                             || (calculation >= 5 && calculation <= 12)
                             || (calculation >= 14 && calculation <= 18)
                             || calculation >= 20)
                            {
                                throw new ArgumentException("calculation violate maixmal sensor value: " + calculation
                                                + ", maximal sensors: " + m_maxSensors
                                , "settings");
                            }
                        }
                        else if (m_maxSensors == 3)
                        {
                            // With three sensors the allowed values are 1, 2, 4, 5, 7, 8, 13, 14,
                            // 16, 19, 20 and 22.
                            if (calculation == 3
                             || calculation == 6
                             || (calculation >= 9 && calculation <= 12)
                             || calculation == 15
                             || calculation == 17
                             || calculation == 18
                             || calculation == 21
                             || calculation >= 23)
                            {
                                throw new ArgumentException("calculation violate maixmal sensor value: " + calculation
                                                + ", maximal sensors: " + m_maxSensors
                                , "settings");
                            }
                        }

                        // usefull only with there main channels
                        m_channelType[3] = 0;
                    }
                    // dispLine4 is handled before the calculation, so a nonzero calculation
                    // overrides any dispLine4 value from the same document.
                    m_calculationType = calculation;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse calc: " + xmlCalc.InnerText, "settings");
                }
            }

            XmlNode xmlUnitPressure = projectProperties[UNIT_PRESSURE_ELEMENT_NAME];
            if (xmlUnitPressure != null)
            {
                try
                {
                    UInt32 pressureUnit = UInt32.Parse(xmlUnitPressure.InnerText);
                    // Unit selectors are numbers from 0 to their bound: pressure 0 to 4;
                    // temperature, flow, speed, power and code 0 or 1.
                    if (pressureUnit > MAX_UNIT_PRESSURE)
                    {
                        throw new ArgumentException("unit pressure out of range: " + pressureUnit
                                        + ", maximal allowed: " + MAX_UNIT_PRESSURE
                        , "settings");
                    }
                    m_pressureUnit = pressureUnit;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse unit pressure: " + xmlUnitPressure.InnerText, "settings");
                }
            }

            XmlNode xmlUnitTemp = projectProperties[UNIT_TEMP_ELEMENT_NAME];
            if (xmlUnitTemp != null)
            {
                try
                {
                    UInt32 temperatureUnit = UInt32.Parse(xmlUnitTemp.InnerText);
                    if (temperatureUnit > MAX_UNIT_TEMPERATURE)
                    {
                        throw new ArgumentException("unit temperature out of range: " + temperatureUnit
                                        + ", maximal allowed: " + MAX_UNIT_TEMPERATURE
                        , "settings");
                    }
                    m_temperatureUnit = temperatureUnit;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse unit temp: " + xmlUnitTemp.InnerText, "settings");
                }
            }

            XmlNode xmlUnitFlow = projectProperties[UNIT_FLOW_ELEMENT_NAME];
            if (xmlUnitFlow != null)
            {
                try
                {
                    UInt32 flowUnit = UInt32.Parse(xmlUnitFlow.InnerText);
                    if (flowUnit > MAX_UNIT_FLOW)
                    {
                        throw new ArgumentException("unit flow out of range: " + flowUnit
                                        + ", maximal allowed: " + MAX_UNIT_FLOW
                        , "settings");
                    }
                    m_flowUnit = flowUnit;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse unit flow: " + xmlUnitFlow.InnerText, "settings");
                }
            }

            XmlNode xmlUnitSpeed = projectProperties[UNIT_SPEED_ELEMENT_NAME];
            if (xmlUnitSpeed != null)
            {
                try
                {
                    UInt32 speedUnit = UInt32.Parse(xmlUnitSpeed.InnerText);
                    if (speedUnit > MAX_UNIT_SPEED)
                    {
                        throw new ArgumentException("unit speed out of range: " + speedUnit
                                        + ", maximal allowed: " + MAX_UNIT_SPEED
                        , "settings");
                    }
                    m_speedUnit = speedUnit;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse unit speed: " + xmlUnitSpeed.InnerText, "settings");
                }
            }

            XmlNode xmlUnitPower = projectProperties[UNIT_POWER_ELEMENT_NAME];
            if (xmlUnitPower != null)
            {
                try
                {
                    UInt32 powerUnit = UInt32.Parse(xmlUnitPower.InnerText);
                    if (powerUnit > MAX_UNIT_POWER)
                    {
                        throw new ArgumentException("unit power out of range: " + powerUnit
                                        + ", maximal allowed: " + MAX_UNIT_POWER
                        , "settings");
                    }
                    m_powerUnit = powerUnit;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse unit power: " + xmlUnitPower.InnerText, "settings");
                }
            }

            XmlNode xmlUnitCode = projectProperties[UNIT_CODE_ELEMENT_NAME];
            if (xmlUnitCode != null)
            {
                try
                {
                    UInt32 codeUnit = UInt32.Parse(xmlUnitCode.InnerText);
                    if (codeUnit > MAX_UNIT_CODE)
                    {
                        throw new ArgumentException("unit code out of range: " + codeUnit
                                        + ", maximal allowed: " + MAX_UNIT_CODE
                        , "settings");
                    }
                    m_codeUnit = codeUnit;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse unit code: " + xmlUnitCode.InnerText, "settings");
                }
            }

            XmlNode xmlLanguage = projectProperties[LANGUAGE_ELEMENT_NAME];
            if (xmlLanguage != null)
            {
                try
                {
                    // Language 0 to 5 is accepted; 5 is also the value writeCustomLanguage puts in
                    // the field.
                    UInt32 language = UInt32.Parse(xmlLanguage.InnerText);
                    if (language > MAX_LANGUAGE)
                    {
                        throw new ArgumentException("language out of range: " + language
                                        + ", maximal allowed: " + MAX_LANGUAGE
                        , "settings");
                    }
                    m_language = language;
                }
                catch (ArgumentException e)
                {
                    throw e;
                }
                catch (Exception)
                {
                    throw new ArgumentException("can't parse language: " + xmlLanguage.InnerText, "settings");
                }
            }

            // write to device
            RemoteCommand rcWriteParameters = new RemoteCommand(0);
            // The payload is rebuilt from every field in a fixed order, in the record format
            // readUserSettings walks: a 16-bit big-endian tag and length, then the value. Tag and
            // length are written as a zero byte plus one byte, so each tag and each of these sizes
            // must fit in one byte. The reader does not depend on record order, and no 0xFFFF end
            // marker is written, since reading stops at the payload length.
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_VALUE_TYPE);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            // Sizes follow the value type: 4 bytes for unsigned ints, floats and enum numbers, 8
            // for the 64-bit times, and 1 for single bytes.
            rcWriteParameters.writeUInt(m_valueType);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_AUTOPOWER_OFF_TIME);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(8);
            rcWriteParameters.writeULong(m_autoPowerOffTime * 60000000);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_DISPLAY_CONTRAST);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(1);
            rcWriteParameters.writeByte(m_displayContrast);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_BACKLIGHT_BRIGHTNESS);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(1);
            rcWriteParameters.writeByte(m_backlightBrightness);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_BACKLIGHT_TIME);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(8);
            rcWriteParameters.writeULong(m_backlightTime * 1000000);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_SF);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_sfValueA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_AF);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_afValueA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_ST);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_stValueA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_AT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_atValueA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_UNIT);
            rcWriteParameters.writeByte(0);
            // The length byte is the UTF-8 byte count, not the character count: a unit of °C is 2
            // characters but 3 bytes.
            rcWriteParameters.writeByte(Encoding.UTF8.GetByteCount(m_unitA));
            rcWriteParameters.writeUTF8String(m_unitA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_FACTOR);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_factorA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_OFFSET);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_offsetA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL1_SCALE);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt((uint)m_scaleA);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_SF);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_sfValueB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_AF);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_afValueB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_ST);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_stValueB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_AT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_atValueB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(Encoding.UTF8.GetByteCount(m_unitB));
            rcWriteParameters.writeUTF8String(m_unitB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_FACTOR);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_factorB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_OFFSET);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeFloat(m_offsetB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_EXTERNAL2_SCALE);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt((uint)m_scaleB);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_0);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_channelType[0]);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_1);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_channelType[1]);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_2);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_channelType[2]);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_CHANNEL_LINE_3);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_channelType[3]);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_CALCULATION_TYPE);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_calculationType);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_PRESSURE_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_pressureUnit);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_TEMPERATURE_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_temperatureUnit);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_FLOW_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_flowUnit);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_SPEED_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_speedUnit);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_POWER_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_powerUnit);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_CODE_UNIT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_codeUnit);
            // Driver configuration data is written only if the last read found it. It is the only
            // record with a full two-byte length, high byte first, so 300 bytes give the length
            // bytes 0x01 and 0x2C.
            if (m_driverConfigurationData != null)
            {
                rcWriteParameters.writeByte(0);
                rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_DRIVER_CONFIGURATION_DATA);
                int length = m_driverConfigurationData.Length;
                rcWriteParameters.writeByte((byte)((length >> 8) & 0xff));
                rcWriteParameters.writeByte((byte)(length & 0xff));
                rcWriteParameters.writeData(m_driverConfigurationData);
            }
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_LANGUAGE);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_language);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_BLINK_INTERVAL);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(8);
            // Converted back by multiplying by 1000, the inverse of the division on read.
            rcWriteParameters.writeLong(m_blinkInterval * 1000);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_MAX_SENSORS);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_maxSensors);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_MAX_CHANNELS);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_maxChannels);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_DEVICE_VERSION);
            rcWriteParameters.writeByte(0); /* size of element */
            rcWriteParameters.writeByte(1);
            // The device version read from the device is written back unchanged; the XML can only
            // confirm it, never change it.
            rcWriteParameters.writeByte(m_deviceVersion);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_DATE_FORMAT);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_dateFormat);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_MASS_STORAGE_INDEX);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_massStorageIndex);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(SettingTags.SETTINGS_STORAGE_TAG_MEASUREMENT_FILE_COUNTER);
            rcWriteParameters.writeByte(0);
            rcWriteParameters.writeByte(4);
            rcWriteParameters.writeUInt(m_measurementFileCounter);
            // msd now holds just the payload; its length goes into the header and its bytes into
            // the Crc32.
            msd = rcWriteParameters.getData();
            int dataLength = msd.Length;

            // The stream that held the XML text is reused for the partition image. The payload
            // goes at offset 8, and the length is set to exactly 8 plus the payload so that no XML
            // bytes remain after it. The first 8 bytes are then overwritten by the header.
            ms.Position = 8;
            ms.SetLength(8 + dataLength);
            ms.Write(msd, 0, dataLength);
            // first write the length
            ms.Position = 0;
            // Payload length as 4 little-endian bytes, reversed on big-endian hosts, so 300
            // becomes 2C 01 00 00. readUserSettings rejects a total above 10000, so a payload over
            // 9992 bytes could be written but not read back.
            byte[] b = BitConverter.GetBytes((uint)dataLength);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            ms.Write(b, 0, 4);
            // then write the crc
            Crc32 crc = new Crc32();
            // The Crc32 covers the payload alone, the same range readUserSettings checks, and is
            // stored in the next 4 bytes.
            crc.ComputeHash(msd, 0, dataLength);
            b = BitConverter.GetBytes(crc.CrcValue);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            ms.Write(b, 0, 4);

            msd = ms.ToArray();
            // The whole image, header plus payload, replaces the user settings partition.
            m_device.writePartition(PartitionType.USER_SETTINGS, msd);

            // A reload command is sent and its answer awaited. Unlike the read loops, a
            // USBNotReadyException here is not retried and reaches the caller.
            RemoteCommand apply = new RemoteCommand(RemoteCommandIDs.COMMAND_RELOAD_SETTINGS);
            m_device.writeCommandWaitForReponse(apply);
        }

        /// <summary>
        /// Checksum of the bytes before the last &lt;cs&gt; in the stream: they are taken as 4-byte
        /// little-endian words and XORed together, with the last word zero-padded. The stream is
        /// read from position 0 and left wherever reading stopped. If no &lt;cs&gt; occurs, or it
        /// begins at offset 0, the result is 0. The value always fits in 32 bits despite the ulong
        /// return type.
        /// </summary>
        public static ulong calcCS(MemoryStream memStream)
        {
            byte[] memData = memStream.ToArray();

            // Scans backwards from the last position where four bytes still fit, so the match
            // found is the last <cs> and pos ends as its offset, or -1 when there is none. A
            // stream shorter than four bytes starts negative and also gives -1.
            int pos = memData.Length - 4;
            for (; pos >= 0; --pos)
            {
                if (memData[pos] == '<' && memData[pos + 1] == 'c' && memData[pos + 2] == 's' && memData[pos + 3] == '>')
                {
                    break;
                }
            }

            memStream.Position = 0;

            memData = new byte[4];
            int length = 0;
            ulong result = 0;
            // pos now counts the bytes still to include. Each pass reads up to 4 bytes, and the
            // loop stops once pos reaches 0 or the stream is exhausted.
            do
            {
                length = memStream.Read(memData, 0, 4);
                ulong temp = 0;

                for (int i = 0; i < length; i++)
                {
                    if (pos > 0)
                    {
                        // Byte i goes to bits 8i, so the block a, b, c, d forms 0x64636261. Worked
                        // example: for abcde<cs> pos is 5. The first block gives 0x64636261 and
                        // leaves pos at 1, the second includes only e as 0x65, and the XOR is
                        // 0x64636204.
                        temp = temp | (UInt32)(memData[i] << (i * 8));
                        --pos;
                    }
                }
                result = result ^ temp;
            } while (pos > 0 && length > 0);

            return result;
        }
    }
}
