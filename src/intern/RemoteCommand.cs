/*
 * Holds one command's numeric ID and a byte payload in a single MemoryStream that serves for both
 * building and parsing. Callers append typed values with the write methods, call complete() to
 * rewind, and can then read the same bytes back. Fixed-width values are laid out little-endian
 * unless setBigEndian() was called first. For replies, setData() loads the received bytes at
 * position 0, and filter() then handles the leading 4-byte status: it either throws for an error
 * code or leaves only the payload after the status for the read methods. The ID is kept apart from
 * the stream and is not written into it.
 */
using System;
using System.Text;
using System.IO;

namespace seldelio.sm3.intern
{
    class RemoteCommand
    {
        /// <summary>
        /// Status codes that filter() matches when a reply is exactly four bytes long; any other
        /// value in that case is treated as corrupt.
        /// </summary>
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_SUCCESS = 0;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_FAILED = -1;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_USB_NOT_READY = -8;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_USB_IN_USE = -9;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_RECORDING_RUNNING = -10;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_DEVICE_OFF = -50;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_NOT_IMPLEMENTED = -98;
        private const int SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_NOT_FOUND = -99;

        /// <summary>
        /// Kept only for getCommand(); no method writes it into the payload.
        /// </summary>
        private int m_commandId;
        /// <summary>
        /// Every fixed-width write and read consults this flag, so it must be set before the first
        /// such call to keep the byte layout consistent.
        /// </summary>
        private bool m_bigEndian = false;
        /// <summary>
        /// Position marks where the next write or read happens. filter() can replace this stream
        /// with a new one, and arrays returned earlier by getData() keep the old bytes.
        /// </summary>
        private MemoryStream m_reportStream = new MemoryStream();

        public RemoteCommand(int commandId)
        {
            m_commandId = commandId;
        }

        public int getCommand() {
            return m_commandId;
        }

        public int getLength() {
            return (int)m_reportStream.Length;
        }

        public void setBigEndian() {
            m_bigEndian = true;
        }

        /// <summary>
        /// Replaces the whole content with length bytes from data, starting at offset. SetLength
        /// drops any older bytes, and the final rewind lets filter() read the status from the first
        /// byte.
        /// </summary>
        public void setData(byte[] data, int offset, int length)
        {
            m_reportStream.Position = 0;
            m_reportStream.SetLength(length);
            m_reportStream.Write(data, offset, length);
            m_reportStream.Position = 0;
        }

        /// <summary>
        /// Returns a copy of every byte in the stream, regardless of the current position.
        /// </summary>
        public byte[] getData() {
            return m_reportStream.ToArray();
        }

        /// <summary>
        /// Rewinds after writing so the next read starts at the first byte.
        /// </summary>
        public void complete() {
            m_reportStream.Seek(0, SeekOrigin.Begin);
        }

        //-------------------------------------------------------
        public void writeByte(int value)
        {
            // The cast keeps only the low 8 bits, so 0x1FF is written as 0xFF.
            m_reportStream.WriteByte((byte) value);
        }

        public void writeShort(short value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // BitConverter produces host byte order, and reversing when the host order equals the
            // flag flips it to the wanted order. On a little-endian host, writeInt(0x01020304)
            // writes 04 03 02 01 by default and 01 02 03 04 after setBigEndian().
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeInt(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }
            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeUInt(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }
            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeLong(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }
            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeULong(ulong value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }
            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeFloat(Single value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }
            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeASCIIString(String value)
        {
            // The encoder replaces characters outside ASCII with its fallback character. No length
            // prefix or terminator is written, so the reader must know the length.
            ASCIIEncoding enc = new ASCIIEncoding();
            byte[] bytes = enc.GetBytes(value);

            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeUTF8String(String value)
        {
            // No length prefix or terminator is written. A character can take several bytes, so
            // readers need the byte count rather than the character count.
            UTF8Encoding enc = new UTF8Encoding();
            byte[] bytes = enc.GetBytes(value);

            m_reportStream.Write(bytes, 0, bytes.Length);
        }

        public void writeData(byte[] data)
        {
            // Appends the raw bytes unchanged; the byte order flag does not apply.
            m_reportStream.Write(data, 0, data.Length);
        }

        //-------------------------------------------------------

        public byte readByte()
        {
            // At end of stream ReadByte returns -1, which the cast turns into 255.
            return (byte) m_reportStream.ReadByte();
        }

        public short readShort()
        {
            byte[] bytes = new byte[2];
            // The count returned by Read is not checked, so near the end of the stream the missing
            // bytes stay zero in the buffer.
            m_reportStream.Read(bytes, 0, 2);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToInt16(bytes, 0);
        }

        public ushort readUShort()
        {
            byte[] bytes = new byte[2];
            m_reportStream.Read(bytes, 0, 2);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToUInt16(bytes, 0);
        }

        public int readInt()
        {
            byte[] bytes = new byte[4];
            m_reportStream.Read(bytes, 0, 4);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToInt32(bytes, 0);
        }

        public uint readUInt()
        {
            byte[] bytes = new byte[4];
            m_reportStream.Read(bytes, 0, 4);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToUInt32(bytes, 0);
        }

        public long readLong()
        {
            byte[] bytes = new byte[8];
            m_reportStream.Read(bytes, 0, 8);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToInt64(bytes, 0);
        }

        public ulong readULong()
        {
            byte[] bytes = new byte[8];
            m_reportStream.Read(bytes, 0, 8);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToUInt64(bytes, 0);
        }

        public Single readFloat()
        {
            byte[] bytes = new byte[4];
            m_reportStream.Read(bytes, 0, 4);
            if (BitConverter.IsLittleEndian == m_bigEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToSingle(bytes, 0);
        }

        public String readASCIIString()
        {
            return readASCIIString(-1);
        }

        public String readASCIIString(int length)
        {
            ASCIIEncoding enc = new ASCIIEncoding();

            // getData() copies the full buffer, so the current stream position serves as an
            // absolute offset into it.
            byte[] bytes = getData();
            int remainingLength = (bytes.Length - (int)m_reportStream.Position);
            // A negative or oversized length reads to the end. With 10 bytes and position 6, a
            // request for 8 yields 4 bytes and leaves the position at 10.
            if (length < 0 || length > remainingLength)
            {
                length = remainingLength;
            }
            String value = enc.GetString(bytes, (int)m_reportStream.Position, length);
            m_reportStream.Position += length;

            return value;
        }

        public String readUTF8String()
        {
            return readUTF8String(-1);
        }

        public String readUTF8String(int length)
        {
            UTF8Encoding enc = new UTF8Encoding();

            // Uses the same clamping as the ASCII version. A length that splits a multi-byte
            // character decodes the partial bytes to a replacement character.
            byte[] bytes = getData();
            int remainingLength = (bytes.Length - (int)m_reportStream.Position);
            if (length < 0 || length > remainingLength)
            {
                length = remainingLength;
            }
            String value = enc.GetString(bytes, (int)m_reportStream.Position, length);
            m_reportStream.Position += length;

            return value;
        }

        /// <summary>
        /// Expects a reply loaded by setData(), with the position at 0, whose first 4 bytes are a
        /// status in the configured byte order.
        /// </summary>
        public void filter()
        {
            int totalLength = getLength();
            // Fewer than four bytes cannot hold a status, so the reply is rejected as corrupt.
            if (totalLength < 4) {
                throw new CommandCorruptException();
            }

            // A reply of exactly four bytes is a status alone. On success an empty stream is
            // swapped in, so getLength() returns 0 and reads find no data.
            if (totalLength == 4) {
                int result = readInt();
                switch (result) {
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_FAILED:
                        throw new CommandFailedException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_USB_NOT_READY:
                        throw new USBNotReadyException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_USB_IN_USE:
                        throw new USBInUseException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_RECORDING_RUNNING:
                        throw new RecordingRunningException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_DEVICE_OFF:
                        throw new DeviceDisconnectedException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_NOT_IMPLEMENTED:
                        throw new CommandNotImplementedException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_NOT_FOUND:
                        throw new CommandUnknownException();
                    case SELDELIO_SM3_MODULES_PC_MODULE_COMMAND_RESULT_SUCCESS:
                        m_reportStream = new MemoryStream();
                        break;
                    default:
                        throw new CommandCorruptException();
                }
            } else {
                // A longer reply keeps only the bytes after the first four and does not examine
                // their status value. A 6-byte reply leaves a 2-byte stream at position 0 for the
                // read methods.
                MemoryStream stream = new MemoryStream();
                byte[] data = getData();

                stream.Write(data, 4, data.Length - 4);
                stream.Position = 0;
                m_reportStream = stream;
            }
        }
    }
}
