using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using seldelio.sm3.intern;
using seldelio.sm3.productionmode;

namespace seldelio.sm3.onlinemode
{
    /// <summary>
    /// Polls the device's live values once per interval and hands each set to the callback as
    /// SMOnlineValues XML. Runs until Dispose.
    /// </summary>
    public class OnlineMode : IDisposable
    {
        /// <summary>
        /// Same culture as ParameterMode, so values always use a point as decimal separator.
        /// </summary>
        private static CultureInfo cultureInfo = new CultureInfo("en-US");

        private const String SM_ONLINE_VALUES_ELEMENT_NAME = "SMOnlineValues";
        private const String SM_ONLINE_VALUE_ELEMENT_NAME = "SMOnlineValue";
        private const String OBJ_VERSION_ELEMENT_NAME = "objVersion";
        private const String INPUT_TYPE_ELEMENT_NAME = "inputType";
        private const String UNIT_ELEMENT_NAME = "unit";
        private const String VALUE_ELEMENT_NAME = "value";
        private const String PROCESSING_INSTRUCTION_FIRST = "xml";
        private const String PROCESSING_INSTRUCTION_LAST = "version=\"1.0\"";
        private const String XMLNS_XSI_ATTRIBUTE_NAME = "xmlns:xsi";
        private const String XMLNS_XSI_VALUE = "http://www.w3.org/2001/XMLSchema-instance";
        private const String XMLNS_XSD_ATTRIBUTE_NAME = "xmlns:xsd";
        private const String XMLNS_XSD_VALUE = "http://www.w3.org/2001/XMLSchema";
        private const String OBJ_VERSION_VALUE = "1";

        protected AbstractSM3Device m_device;
        private readonly TimeSpan m_interval;
        private readonly OnlineModeCallback m_callBack;
        private readonly DeviceType m_deviceType;
        private readonly InputInfo[] m_inputInfos;
        private readonly Thread m_thread;
        private readonly object m_sync = new object();
        private bool m_running = true;

        internal OnlineMode(ISM3Device device, TimeSpan interval, OnlineModeCallback callBack)
        {
            this.m_device = (AbstractSM3Device)device;
            this.m_interval = interval;
            this.m_callBack = callBack;
            this.m_deviceType = m_device.getDeviceType();

            // The input infos name each channel and give its unit.
            this.m_inputInfos = InputUtils.readInputInfos(m_device);

            // The interval goes to the device in microseconds, the unit of its other times.
            RemoteCommand rcStart = new RemoteCommand(RemoteCommandIDs.COMMAND_START_ONLINE_MODE);
            rcStart.writeLong(interval.Ticks / TimeSpan.TicksPerMillisecond * 1000);
            m_device.writeCommandWaitForReponse(rcStart);

            m_thread = new Thread(new ThreadStart(this.pollThreadProc));
            m_thread.Name = "OnlineMode " + m_device.getSerialNumber();
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        private void pollThreadProc()
        {
            AbstractSM3Device device = m_device;
            while (waitInterval())
            {
                RemoteCommand rcAnswer;
                try
                {
                    rcAnswer = device.writeCommandWaitForReponse(new RemoteCommand(RemoteCommandIDs.COMMAND_GET_ONLINE_VALUES));
                }
                catch (DeviceDisconnectedException)
                {
                    // The lost device has been closed, which disposes this mode: Dispose reports it.
                    return;
                }
                catch (Exception)
                {
                    callBack(null, OnlineModeErrorCode.READ_ERROR);
                    continue;
                }
                OnlineModeErrorCode state = (OnlineModeErrorCode)rcAnswer.readByte();
                String xml = createXml(rcAnswer);
                callBack(xml, xml == null ? OnlineModeErrorCode.PARSE_ERROR : state);
            }
        }

        /// <summary>
        /// Waits one interval; false once Dispose has begun.
        /// </summary>
        private bool waitInterval()
        {
            lock (m_sync)
            {
                if (m_running)
                {
                    Monitor.Wait(m_sync, m_interval);
                }
                return m_running;
            }
        }

        /// <summary>
        /// Calls back unless Dispose has begun, so nothing follows ONLINE_MODE_EXITED.
        /// </summary>
        private void callBack(String xml, OnlineModeErrorCode errorCode)
        {
            lock (m_sync)
            {
                if (m_running)
                {
                    m_callBack(xml, errorCode);
                }
            }
        }

        /// <summary>
        /// Reads the values after the state byte: a ushort count, then count times an int channel
        /// type (1..16) and a float value. Null when the reply is shorter than its count says.
        /// </summary>
        private String createXml(RemoteCommand rcAnswer)
        {
            ushort count = rcAnswer.readUShort();
            if (rcAnswer.getLength() < 3 + count * 8)
            {
                return null;
            }

            XmlDocument xmlValues = new XmlDocument();
            xmlValues.AppendChild(xmlValues.CreateProcessingInstruction(PROCESSING_INSTRUCTION_FIRST, PROCESSING_INSTRUCTION_LAST));

            XmlElement xmlOnlineValues = xmlValues.CreateElement(SM_ONLINE_VALUES_ELEMENT_NAME);
            xmlValues.AppendChild(xmlOnlineValues);
            xmlOnlineValues.SetAttribute(XMLNS_XSI_ATTRIBUTE_NAME, XMLNS_XSI_VALUE);
            xmlOnlineValues.SetAttribute(XMLNS_XSD_ATTRIBUTE_NAME, XMLNS_XSD_VALUE);

            XmlElement xmlObjVersion = xmlValues.CreateElement(OBJ_VERSION_ELEMENT_NAME);
            xmlObjVersion.AppendChild(xmlValues.CreateTextNode(OBJ_VERSION_VALUE));
            xmlOnlineValues.AppendChild(xmlObjVersion);

            for (int i = 0; i < count; ++i)
            {
                int channelType = rcAnswer.readInt();
                float value = rcAnswer.readFloat();
                UnitType unitType = channelType >= 1 && channelType <= 16 ? m_inputInfos[channelType - 1].unitType : UnitType.UNKNOWN;

                XmlElement xmlValue = xmlValues.CreateElement(SM_ONLINE_VALUE_ELEMENT_NAME);
                xmlOnlineValues.AppendChild(xmlValue);

                XmlElement xmlInputType = xmlValues.CreateElement(INPUT_TYPE_ELEMENT_NAME);
                xmlInputType.AppendChild(xmlValues.CreateTextNode(InputUtils.getInputType(m_deviceType, channelType, m_inputInfos)));
                xmlValue.AppendChild(xmlInputType);

                XmlElement xmlUnit = xmlValues.CreateElement(UNIT_ELEMENT_NAME);
                xmlUnit.AppendChild(xmlValues.CreateTextNode(InputUtils.getUnitName(unitType, null)));
                xmlValue.AppendChild(xmlUnit);

                XmlElement xmlNumber = xmlValues.CreateElement(VALUE_ELEMENT_NAME);
                xmlNumber.AppendChild(xmlValues.CreateTextNode(Convert.ToString(value, cultureInfo)));
                xmlValue.AppendChild(xmlNumber);
            }

            MemoryStream ms = new MemoryStream();
            xmlValues.Save(ms);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Stops polling, stops online mode on the device while it is open, calls back
        /// DEVICE_DISCONNECTED when the device is lost, then ONLINE_MODE_EXITED, and leaves online
        /// mode. A second Dispose does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            AbstractSM3Device saveDevice = m_device;
            if (saveDevice == null)
            {
                return;
            }
            lock (m_sync)
            {
                m_running = false;
                Monitor.PulseAll(m_sync);
            }
            // A lost device is closed on the polling thread itself, which then reaches here. The
            // join is bounded: when the connection check closes a lost device, the polling
            // thread can be closing it too and waiting for that thread.
            if (!object.ReferenceEquals(m_thread, Thread.CurrentThread))
            {
                m_thread.Join(m_interval + TimeSpan.FromSeconds(11));
            }
            try
            {
                saveDevice.writeCommandWaitForReponse(new RemoteCommand(RemoteCommandIDs.COMMAND_STOP_ONLINE_MODE));
            }
            catch (DeviceDisconnectedException)
            {
                m_callBack(null, OnlineModeErrorCode.DEVICE_DISCONNECTED);
            }
            m_device = null;
            m_callBack(null, OnlineModeErrorCode.ONLINE_MODE_EXITED);
            try
            {
                saveDevice.exitOnlineMode();
            }
            catch (InvalidOperationException) { }
        }
    }
}
