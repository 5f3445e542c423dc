// Stand-in for the HidSharp stream of an attached SM3: takes the host's output reports, splits
// them into command frames and hands each to the device; cuts the device's answers into input
// reports. Read blocks until a report is there or throws TimeoutException, as HidSharp's does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using HidSharp;

namespace SM3StandIn
{
    public class StandInStream : HidStream
    {
        private const int REPORT_LENGTH = StandInDevice.REPORT_LENGTH;
        private const int INPUT_REPORT_ID = 1;
        private const int PADDING_COMMAND = 0xFFFF;

        private readonly StandInDevice m_device;
        private readonly List<byte> m_received = new List<byte>();
        private readonly Queue<byte[]> m_inputReports = new Queue<byte[]>();
        private bool m_closed;

        public StandInStream(StandInDevice device) : base(device)
        {
            m_device = device;
            ReadTimeout = 3000;
            WriteTimeout = 3000;
        }

        public override int ReadTimeout { get; set; }

        public override int WriteTimeout { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (m_inputReports)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(ReadTimeout);
                while (m_inputReports.Count == 0)
                {
                    if (m_closed)
                        throw new IOException("stream closed");
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException();
                    Monitor.Wait(m_inputReports, left);
                }
                byte[] report = m_inputReports.Dequeue();
                int length = Math.Min(count, report.Length);
                Array.Copy(report, 0, buffer, offset, length);
                return length;
            }
        }

        /// <summary>
        /// Takes one output report: the report ID, then stream bytes. A frame is a little-endian
        /// command and length, then that many bytes; padding frames (0xFFFF) are dropped.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_closed)
                throw new ObjectDisposedException("StandInStream");
            for (int i = offset + 1; i < offset + count; i++)
                m_received.Add(buffer[i]);
            while (m_received.Count >= 4)
            {
                int command = m_received[0] | (m_received[1] << 8);
                int length = m_received[2] | (m_received[3] << 8);
                if (m_received.Count < 4 + length)
                    return;
                byte[] data = m_received.GetRange(4, length).ToArray();
                m_received.RemoveRange(0, 4 + length);
                if (command == PADDING_COMMAND)
                    continue;
                byte[] answer = m_device.answer(command, data);
                if (answer != null)
                    send(command, answer);
            }
        }

        /// <summary>
        /// One frame of the command with the answer, then a padding frame that fills the last
        /// report (its header may run into one more report), cut into input reports.
        /// </summary>
        private void send(int command, byte[] answer)
        {
            List<byte> stream = new List<byte> { (byte)command, (byte)(command >> 8), (byte)answer.Length, (byte)(answer.Length >> 8) };
            stream.AddRange(answer);
            int free = (REPORT_LENGTH - 1) - stream.Count % (REPORT_LENGTH - 1);
            if (free != REPORT_LENGTH - 1)
            {
                int padding = free >= 4 ? free : free + REPORT_LENGTH - 1;
                stream.AddRange(new byte[] { 0xFF, 0xFF, (byte)(padding - 4), (byte)((padding - 4) >> 8) });
                stream.AddRange(new byte[padding - 4]);
            }
            lock (m_inputReports)
            {
                for (int i = 0; i < stream.Count; i += REPORT_LENGTH - 1)
                {
                    byte[] report = new byte[REPORT_LENGTH];
                    report[0] = INPUT_REPORT_ID;
                    stream.CopyTo(i, report, 1, REPORT_LENGTH - 1);
                    m_inputReports.Enqueue(report);
                }
                Monitor.PulseAll(m_inputReports);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (m_inputReports)
            {
                m_closed = true;
                Monitor.PulseAll(m_inputReports);
            }
            base.Dispose(disposing);
        }

        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
