using ILOG.J2CsMapping.IO;
using ILOG.J2CsMapping.Text;

namespace seldelio.sm3.intern.archive.tlv
{
	using System.IO;
    using System.Collections.Generic;
	using System.Text;
	using seldelio.sm3.intern.archive.io;

	/// <summary>
	/// A type-length-value (TLV) container.
	/// Each entry has a type, a length, and a value.
	/// Conform with ADI 28576021.
	/// </summary>
	public class TLVContainer
	{
		/// <summary>
		/// Section End as magic number consisting of two bytes.
		/// </summary>
        public const int TLV_SECTION_TERMINATION_2 = 0xffff;

		/// <summary>
		/// Section End as magic number consisting of one byte.
		/// </summary>
        public const int TLV_SECTION_TERMINATION_1 = 0xff;
		private const string ENCODING_UTF_8 = "UTF-8";

		private const string MSG_TYPE_ID_BELOW_MIN = "Type id size {0} is below the minimum of 0.";
		private const string MSG_TYPE_ID_EXCEEDS_MAX = "Type id size {0} exceeds maximum of {1}.";
		private const string MSG_DATA_EXCEEDS_BUFFER = "{0} bytes expected but only {1} bytes remain.";

		/// <summary>
		/// Sum of the full encoded sizes of all entries (type, two length bytes and value), without
		/// the section terminator.
		/// </summary>
		private int m_contentByteLength;
		/// <summary>
		/// Width of the type field, 1 or 2. It must match m_typeLength, since TLVEntry strips its
		/// header using m_typeLength.
		/// </summary>
		private int m_currentTypeByteLength;
		private List<TLVEntry> m_content = new List<TLVEntry>();
        private TLVTypeLength m_typeLength;

		/// <summary>
		/// Default TVL-Size is TLVTypeLength.ONE_BYTE.
		/// </summary>
		/// <seealso cref= TLVTypeLength </seealso>
        public TLVContainer()
            : this(TLVTypeLength.ONE_BYTE)
        {
		}

        /// <summary>
        /// Creates a TLV-Container using the given TLVTypeLength.
        /// </summary>
        /// <param name="typeLength"> specifies the size. </param>
        /// <seealso cref= TLVTypeLength </seealso>
        public TLVContainer(TLVTypeLength typeLength)
		{
            m_typeLength = typeLength;
            // Compared by name, so any type length other than ONE_BYTE gets a two-byte type field.
            // typeLength must not be null.
            if(typeLength.getName().Equals(TLVTypeLength.ONE_BYTE.getName()))
            {
                m_currentTypeByteLength = 1;
            }
            else
            {
                m_currentTypeByteLength = 2;
            }
		}

		/// <summary>
		/// Adds an type without a value. The length will be 0.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		public void add(int typeId)
		{
			checkTypeIdSize(typeId);
			// A zero-length entry; read(byte[]) uses the same form for entries whose length field
			// is 0.
			add(typeId, new byte[0]);
		}

		/// <summary>
		/// Adds a short to the container.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. </param>
		public void add(int typeId, short value)
		{
			checkTypeIdSize(typeId);
			byte[] shortBytes = new byte[2];
			int l = 0;
			// Big-endian: 0x1234 is stored as 0x12, 0x34.
			shortBytes[l++] = (byte)((value >> 8) & 0xFF);
			shortBytes[l++] = (byte)(value & 0xFF);
			add(typeId, shortBytes);
		}

		/// <summary>
		/// Reads all short values from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of short values. </returns>
		public IList<short> getShort(int typeId)
		{
            IList<short> shortValues = new List<short>();
            // Ids outside 0..max give an empty list here, while add throws for them.
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return shortValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					// getShort throws unless the value is exactly 2 bytes, so one matching entry
					// of another width fails the whole lookup.
					shortValues.Add(entry.getShort());
				}
			}
			return shortValues;
		}

		/// <summary>
		/// Adds an integer to the container.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. </param>
		public void add(int typeId, int value)
		{
			checkTypeIdSize(typeId);
            byte[] intBytes = new byte[4];
			int l = 0;
			// Big-endian: 0x01020304 is stored as 01 02 03 04.
			intBytes[l++] = (byte)((value >> 24) & 0xFF);
			intBytes[l++] = (byte)((value >> 16) & 0xFF);
			intBytes[l++] = (byte)((value >> 8) & 0xFF);
			intBytes[l++] = (byte)(value & 0xFF);
			add(typeId, intBytes);
		}

		/// <summary>
		/// Reads all integer values from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of integer values. </returns>
		public IList<int> getInt(int typeId)
		{
            IList<int> intValues = new List<int>();
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return intValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					intValues.Add(entry.getInt());
				}
			}
			return intValues;
		}

		/// <summary>
		/// Adds a long to the container.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. </param>
		public void add(int typeId, long value)
		{
			checkTypeIdSize(typeId);
            byte[] longBytes = new byte[8];
			int l = 0;
			// Big-endian, most significant byte first, as getLong expects.
			longBytes[l++] = (byte)((value >> 56) & 0xFF);
			longBytes[l++] = (byte)((value >> 48) & 0xFF);
			longBytes[l++] = (byte)((value >> 40) & 0xFF);
			longBytes[l++] = (byte)((value >> 32) & 0xFF);
			longBytes[l++] = (byte)((value >> 24) & 0xFF);
			longBytes[l++] = (byte)((value >> 16) & 0xFF);
			longBytes[l++] = (byte)((value >> 8) & 0xFF);
			longBytes[l++] = (byte)(value & 0xFF);
			add(typeId, longBytes);
		}

		/// <summary>
		/// Reads all long values from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of long values. </returns>
		public IList<long> getLong(int typeId)
		{
            IList<long> longValues = new List<long>();
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return longValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					longValues.Add(entry.getLong());
				}
			}
			return longValues;
		}

		/// <summary>
		/// Adds a byte to the container.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. </param>
		public void add(int typeId, byte value)
		{
			checkTypeIdSize(typeId);
            add(typeId, new byte[] {value});
		}

		/// <summary>
		/// Reads all byte values from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of byte values. </returns>
		public IList<byte> getByte(int typeId)
		{
            IList<byte> byteValues = new List<byte>();
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return byteValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					byteValues.Add(entry.getByte());
				}
			}
			return byteValues;
		}

		/// <summary>
		/// Adds a readable byte to the container. True means readable byte '1' and false means '0'. 
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. If it is true, then readable byte will be '1' otherwise '0'. </param>
        public void add(int typeId, bool value)
		{
			checkTypeIdSize(typeId);
            // Stores the byte values 1 and 0 (a new array is zero-filled); getBoolean reads only 1
            // as true.
            if(value)
            {
                add(typeId, new byte[] {1});
            }
            else
            {
                byte[] booleanBytes = new byte[1];
                add(typeId, booleanBytes);
            }
		}

		/// <summary>
		/// Reads all boolean values from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of boolean values. </returns>
		public IList<object> getBoolean(int typeId)
		{
			IList<object> booleanValues = new List<object>();
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return booleanValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					booleanValues.Add(entry.getBoolean());
				}
			}
			return booleanValues;
		}

		/// <summary>
		/// Adds a string to the container. The given String value will be converted to a byte array using UTF-8 encoding.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. This value will be converted to a byte array using the UTF-8 encoding. </param>
		public void add(int typeId, string value)
		{
			checkTypeIdSize(typeId);
            byte[] stringBytes;
			try
			{
                Encoding encoder = new UTF8Encoding();
                // value must not be null; GetBytes throws ArgumentNullException for it.
                stringBytes = encoder.GetBytes(value);
			}
            catch (IOException)
            {
                Encoding ascii = new ASCIIEncoding();
                stringBytes = ascii.GetBytes(value);
            }
            add(typeId, stringBytes);
		}

		/// <summary>
		/// Reads all string values from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of string values. </returns>
		public IList<string> getString(int typeId)
		{
			IList<string> stringValues = new List<string>();
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return stringValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					stringValues.Add(entry.getString());
				}
			}
			return stringValues;
		}
		
		/// <summary>
		/// Add a byte array to the container.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <param name="value"> the to be stored value. </param>
        public void add(int typeId, byte[] value)
		{
            // Layout: the type (1 or 2 bytes, big-endian), the value length in 2 big-endian bytes,
            // then the value. With a one-byte type, id 5 and value {0xAA}, this gives 05 00 01 AA.
            byte[] buf = new byte[value.Length + this.m_currentTypeByteLength + 2];
			int j;
			// This overload does not range-check typeId; the typed overloads do that before
			// calling it.
			for (j = 0; j < this.m_currentTypeByteLength; j++)
			{
				// For a two-byte type the high byte is written first: shift 8, then 0.
				buf[j] = (byte)((typeId >> (this.m_currentTypeByteLength - 1 - j) * 8) & 0xFF);
			}
			int idx = this.m_currentTypeByteLength;
			buf[idx++] = (byte)((value.Length >> 8) & 0xFF);
			buf[idx++] = (byte)((value.Length) & 0xFF);
            foreach(byte b in value)
            {
                buf[idx++] = b;
            }
			this.m_content.Add(new TLVEntry(typeId, buf, m_typeLength));
			// Must grow by exactly buf.Length, since toByteData sizes its array from this sum.
			this.m_contentByteLength += value.Length + this.m_currentTypeByteLength + 2;
		}

		/// <summary>
		/// Reads all byte arrays from the tlv container using the given type id.
		/// </summary>
		/// <param name="typeId"> the specified ID of a key. </param>
		/// <returns> the list of byte arrays. </returns>
		public IList<byte[]> getBytes(int typeId)
		{
			IList<byte[]> byteValues = new List<byte[]>();
            if(typeId < 0 || typeId > m_typeLength.getMaxValue())
            {
                return byteValues;
            }
			foreach (TLVEntry entry in m_content)
			{
				if (entry.getId() == typeId)
				{
					// Each item is the entry's full encoding, including the type and length bytes;
					// TLVEntry.getBytes gives the value alone.
					byteValues.Add(entry.getByteData());
				}
			}
			return byteValues;
		}

		/// <summary>
		/// Adds all pairs of an IDictionary to the container.
		/// The IDictionary for example represents a polling data record.
		/// Only the supported data types which match with a TLVEntry data type are considered.
		/// So, it is possible to generate dummy polls with a tlv container.
		/// </summary>
		/// <param name="map"> the properties to be added. </param>
        public void addAll(IDictionary<string, object> map)
		{
			// Keys are hex with a "0x" prefix, otherwise decimal: "0x1A" and "26" both give id 26.
			// Non-numeric keys throw.
			foreach (KeyValuePair<string, object> kv in map)
			{
				string keyString = kv.Key;
				int key;
				if (keyString.StartsWith("0x"))
				{
                    key = System.Convert.ToInt32(keyString.Substring(2), 16);
				}
				else
				{
					key = int.Parse(keyString);
				}
				object value = kv.Value;

				// Values of any type not listed here are skipped without error.
				if (value is string)
				{
					string v = (string) value;
					add(key, v);
				}
				else if (value is long?)
				{
					long? v = (long?) value;
					add(key, v.Value);
				}

				else if (value is int?)
				{
					int? v = (int?) value;
					add(key, v.Value);
				}

				else if (value is short?)
				{
					short? v = (short?) value;
					add(key, v.Value);
				}

				else if (value is byte?)
				{
					byte? v = (byte?) value;
					add(key, v.Value);
				}

				else if (value is bool?)
				{
					object v = (bool?)value;
				    add(key, (bool)v);
				}

				else if (value is byte[])
				{
					byte[] v = (byte[]) value;
					add(key, v);
				}

				else if (value == null)
				{
					add(key);
				}
			}
		}

        /// <summary>
        /// Returns the internal list itself; changes made through it bypass the byte length count.
        /// </summary>
        public IList<TLVEntry> getEntries()
        {
            return m_content;
        }

		/// <summary>
		/// Checks the maximum size of the typhe id. Default is TLVTypeLength.ONE_BYTE.
		/// </summary>
		/// <exception cref="IllegalArgumentException"> if the given type Id is greater than the maximum allowed. 
		///  Default is 254 if TLVTypeLength.ONE_BYTE is used. </exception>
		/// <exception cref="IllegalArgumentException"> if the given typeId is less than 0. </exception>
        private void checkTypeIdSize(int typeId)
        {
            // The largest allowed id is one below the terminator, 0xff or 0xffff, so a stored id
            // can never end a section.
            if(typeId > m_typeLength.getMaxValue())
            {
                throw new System.ArgumentException(MessageFormat.Format(MSG_TYPE_ID_EXCEEDS_MAX, typeId
                    , m_typeLength.getMaxValue()));
            }
            if(typeId < 0)
            {
                throw new System.ArgumentException(MessageFormat.Format(MSG_TYPE_ID_BELOW_MIN, typeId));
            }
        }

		/// <summary>
		/// Checks that the given number of bytes is available in the remaining data.
		/// </summary>
		private static void checkRemaining(int needed, int remaining)
		{
			// Each field is checked before it is read, so truncated data throws ArgumentException
			// instead of reading past the array.
			if (needed < 0 || needed > remaining)
			{
				throw new System.ArgumentException(MessageFormat.Format(MSG_DATA_EXCEEDS_BUFFER, needed, remaining));
			}
		}

		/// <summary>
		/// Converts the container content into a byte array.
		/// The container content will be automatically sorted.
		/// </summary>
		/// <returns> the byte array. </returns>
		public byte[] toByteData()
		{
			// Content plus one terminator byte per type byte. Example: one-byte type and one entry
			// with a 2-byte value gives 5 + 1 = 6 bytes.
			byte[] b = new byte[m_contentByteLength + m_currentTypeByteLength];
			int idx = 0;
			// Sorts the list in place by type id. List.Sort is not stable, so entries sharing an
			// id may change order.
			m_content.Sort();
			foreach (TLVEntry entry in m_content)
			{
				byte[] entryBytes = entry.getByteData();
				System.Array.Copy(entryBytes, 0, b, idx, entryBytes.Length);
				idx += entryBytes.Length;
			}
			// The terminator is 0xff for each type byte: ff, or ff ff.
			for (int i = 0; i < m_currentTypeByteLength; i++)
			{
				b[idx++] = (byte)TLV_SECTION_TERMINATION_1;
			}
			return b;
		}

		/// <summary>
		/// Gets the byte length of the TLV-Container.
		/// </summary>
		/// <returns> the byte length of the TLV-Container. </returns>
		public int getLength()
		{
			return m_contentByteLength + m_currentTypeByteLength;
		}

		/// <summary>
		/// Writes the TLV-Container into a given outputStream.
		/// </summary>
		/// <param name="outputStream"> the outputStream to be written. </param>
		/// <exception cref="IOException"> if an IO exception occurs. </exception>
		public void write(Stream outputStream)
		{
			DataOutputStream dos = new DataOutputStream(outputStream);
			
			// Sorts in place like toByteData, so the output follows type id order, not insertion
			// order.
			m_content.Sort();
			foreach (TLVEntry entry in m_content)
			{
				byte[] entryBytes = entry.getByteData();
				dos.Write(entryBytes, 0, entryBytes.Length);
			}
			if (m_typeLength == TLVTypeLength.TWO_BYTE)
			{
				dos.WriteShort(TLV_SECTION_TERMINATION_2);
			}
			else
			{
				dos.WriteByte(TLV_SECTION_TERMINATION_1);
			}
		}

		/// <summary>
		/// Reads the given inputStream and adds all entries to the TLV-Container.
		/// </summary>
		/// <param name="inputStream"> the data stream to be read. </param>
		/// <exception cref="IOException"> if an IO exception occurs. </exception>
		public void read(Stream inputStream)
		{
			// Entries are added to any already present. m_typeLength is not changed, so the stream
			// must use this container's type width.
			DataInputStream @in = new DataInputStream(inputStream);
			int type;
			if (m_typeLength == TLVTypeLength.TWO_BYTE)
			{
				do
				{
					type = @in.ReadUnsignedShort();
					if (type != TLV_SECTION_TERMINATION_2)
					{
						// The length field is two bytes for both type widths.
						int length = @in.ReadUnsignedShort();
						byte[] value = new byte[length];
						StreamTools.readBytes(@in, value, 0, length);
						add(type, value);
					}
				} while (type != TLV_SECTION_TERMINATION_2);
			}
			else
			{
				do
				{
					type = @in.ReadUnsignedByte();
					if (type != TLV_SECTION_TERMINATION_1)
					{
						int length = @in.ReadUnsignedShort();
						byte[] value = new byte[length];
						StreamTools.readBytes(@in, value, 0, length);
						add(type, value);
					}
				} while (type != TLV_SECTION_TERMINATION_1);
			}
		}

		/// <summary>
		/// Posibly replaces content of this container by parsing given data.
		/// </summary>
		/// <param name="tlvData"> data to parse </param>
        public void read(byte[] tlvData)
        {
            // The type width is taken from the end of the data: ff ff selects two bytes, anything
            // else one byte. Entries already in the container are kept.
            int length = tlvData.Length;
            if(length >= 2 && (tlvData[length - 2] << 8 | tlvData[length - 1]) == TLV_SECTION_TERMINATION_2)
            {
                m_typeLength = TLVTypeLength.TWO_BYTE;
                m_currentTypeByteLength = 2;
                // The last two bytes hold the terminator and are left out. An earlier terminator
                // also ends parsing, and anything after it is ignored.
                for(int i = 0; i < length - 2; )
                {
                    int type = ((tlvData[i++])&0xFF) << 8 | (tlvData[i++])&0xFF;
                    if(type == TLV_SECTION_TERMINATION_2)
                    {
                        break;
                    } 

                    checkRemaining(2, length - i);
                    int entryLength = ((tlvData[i++])&0xFF) << 8 | (tlvData[i++])&0xFF;
                    // entryLength is 0..65535 and never negative, so the else branch always adds a
                    // zero-length entry.
                    if(entryLength > 0)
                    {
                        checkRemaining(entryLength, length - i);
                        byte[] entryData = new byte[entryLength];
                        System.Array.Copy(tlvData, i, entryData, 0, entryLength);
                        i += entryLength;
                        add(type, entryData);
                    }
                    else
                    {
                        if(entryLength == 0)
                        {
                            add(type);
                        }
                    }
                }
            }
            else
            {
                m_typeLength = TLVTypeLength.ONE_BYTE;
                m_currentTypeByteLength = 1;
                // Continues while at least 3 bytes remain, the size of the smallest entry; the
                // one-byte terminator normally ends the loop first.
                for(int i = 0; i < length - 2; )
                {
                    int type = ((tlvData[i++])&0xFF);
                    if(type == TLV_SECTION_TERMINATION_1)
                    {
                        break;
                    } 

                    checkRemaining(2, length - i);
                    int entryLength = ((tlvData[i++])&0xFF) << 8 | (tlvData[i++])&0xFF;
                    if(entryLength > 0)
                    {
                        checkRemaining(entryLength, length - i);
                        byte[] entryData = new byte[entryLength];
                        System.Array.Copy(tlvData, i, entryData, 0, entryLength);
                        i += entryLength;
                        add(type, entryData);
                    }
                    else
                    {
                        if(entryLength == 0)
                        {
                            add(type);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Converts the container to a String.
		/// </summary>
		/// <returns> the String representation of the container content. </returns>
		public string toString()
		{
			// Calls toByteData, so this also sorts the content.
			byte[] byteData = toByteData();
			StringBuilder sb = new StringBuilder(2 * byteData.Length);
			for (int i = 0; i < byteData.Length; i++)
			{
				sb.Append(i);
				sb.Append("\t: ");
				int b = byteData[i] & 0xFF;
				// Values below 16 get a leading zero, so each byte shows as two hex digits.
				if (b < 16)
				{
					sb.Append(0);
				}
				sb.Append(ILOG.J2CsMapping.Util.IlNumber.ToString(b, 16));
				sb.Append("\r\n");
			}
			return sb.ToString();
		}
	}
}
