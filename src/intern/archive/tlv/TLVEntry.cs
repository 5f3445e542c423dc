using ILOG.J2CsMapping.Util;

namespace seldelio.sm3.intern.archive.tlv
{
	/// <summary>
	/// An Entry of the TLVContainer. The entry has a type, a byte length and a byte value.
	/// </summary>
	public class TLVEntry : System.IComparable<TLVEntry>
	{
		private const string STR_CAST_CONTENT_ERROR_BOOLEAN = "Can't cast content to boolean.";
		private const string STR_CAST_CONTENT_ERROR_LONG = "Can't cast content to long.";
		private const string STR_CAST_CONTENT_ERROR_SHORT = "Can't cast content to short.";
		private const string STR_CAST_CONTENT_ERROR_BYTE = "Can't cast content to byte.";
		private const string STR_CAST_CONTENT_ERROR_INT = "Can't cast content to int.";

		private int m_id;
		/// <summary>
		/// The full encoding, header included, kept as passed in without copying.
		/// </summary>
		private byte[] m_byteData;
		/// <summary>
		/// A copy of the value only, without the header.
		/// </summary>
		private byte[] m_value;

		/// <summary>
		/// Constructs a TLVEntry.
		/// </summary>
		/// <param name="id"> the type id. </param>
		/// <param name="byteData"> the byte data (header and value). </param>
		/// <param name="typeLength"> the amount of bytes to define the type of the entry. </param>
        public TLVEntry(int id, byte[] byteData, TLVTypeLength typeLength)
		{
			m_id = id;
            int offset;
            // The header is the type width plus two length bytes: 4 bytes for two-byte types, 3
            // for one-byte. typeLength must match how byteData was built; byteData shorter than
            // the header throws.
            if (typeLength == TLVTypeLength.TWO_BYTE)
            {
                offset = 4;
                m_value = new byte[byteData.Length - offset];
            }
            else
            {
                offset = 3;
                m_value = new byte[byteData.Length - offset];
            }
			System.Array.Copy(byteData, offset, m_value, 0, byteData.Length - offset);			
			m_byteData = byteData;
		}
        
		/// <summary>
		/// Gets the type id of this entry.
		/// </summary>
		/// <returns> the type id. </returns>
		public int getId()
		{
			return m_id;
		}

		/// <summary>
		/// Gets the byte data of this entry. Byte data considers type, length and value.
		/// </summary>
		/// <returns> the byte data. </returns>
		public byte[] getByteData()
		{
			return m_byteData;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns> the value as byte array. </returns>
		public byte[] getBytes()
		{
			return m_value;
		}

		/// <summary>
		/// Casts the value of an entry to string if possible.
		/// </summary>
		/// <returns> String </returns>
		public string getString()
		{
            return StringUtil.NewString(m_value);
		}

		/// <summary>
		/// Casts the value of an entry to int if possible.
		/// </summary>
		/// <returns> integer
		/// </returns>
		/// <exception cref="Exception"> Can't cast value to int. </exception>
		public int getInt()
		{
			if (m_value.Length == 4)
			{
				// Big-endian: 00 00 01 02 gives 258.
				return ((m_value[0] & 0xFF) << 24)| ((m_value[1] & 0xFF) << 16)| ((m_value[2] & 0xFF) << 8)| ((m_value[3] & 0xFF));
			}

			// Each getter throws unless the value has exactly its type's width.
			throw new System.Exception(STR_CAST_CONTENT_ERROR_INT);
		}

        /// <summary>
        /// Casts the value of an entry to byte if possible.
        /// </summary>
        /// <returns> byte
        /// </returns>
        /// <exception cref="Exception"> Can't cast value to byte. </exception>
        public byte getByte()
        {
            if(m_value.Length == 1)
            {
                return m_value[0];
            }

            throw new System.Exception(STR_CAST_CONTENT_ERROR_BYTE);
        }

		/// <summary>
		/// Casts the value of an entry to short if possible.
		/// </summary>
		/// <returns> short
		/// </returns>
		/// <exception cref="Exception"> Can't cast value to short. </exception>
        public short getShort()
        {
            if(m_value.Length == 2)
            {
                // The cast keeps the sign: ff fe gives -2.
                return (short)(((m_value[0] & 0xFF) << 8)| ((m_value[1] & 0xFF)));
            }

            throw new System.Exception(STR_CAST_CONTENT_ERROR_SHORT);
        }

		/// <summary>
		/// Casts the value of an entry to long if possible.
		/// </summary>
		/// <returns> long
		/// </returns>
		/// <exception cref="Exception"> Can't cast value to long. </exception>
		public long getLong()
		{
			if (m_value.Length == 8)
			{
				// This int is sign-extended when widened; shifting left by 32 then drops those
				// extended bits.
				long b = ((m_value[0] & 0xFF) << 24)| ((m_value[1] & 0xFF) << 16)| ((m_value[2] & 0xFF) << 8)| ((m_value[3] & 0xFF));
				// The low half is cast to uint so it is zero-extended; as a negative int it would
				// set all high 32 bits.
				b = (b << 32) | (uint)(((m_value[4] & 0xFF) << 24)| ((m_value[5] & 0xFF) << 16)| ((m_value[6] & 0xFF) << 8)| ((m_value[7] & 0xFF)));
				return b;
			}

			throw new System.Exception(STR_CAST_CONTENT_ERROR_LONG);
		}

		/// <summary>
		/// Casts the value of an entry to boolean if possible.
		/// </summary>
		/// <returns> boolean
		/// </returns>
		/// <exception cref="Exception"> Can't cast value to boolean. </exception>
        public bool getBoolean()
        {
            if(m_value.Length == 1)
            {
                // Only 1 is true; 0 and any other byte value give false.
                return m_value[0] == 1;
            }

            throw new System.Exception(STR_CAST_CONTENT_ERROR_BOOLEAN);
        }

		/// <summary>
		/// Compares this entry with the given entry.
		/// How two entries are compared to each other is only based on the type id.
		/// </summary>
		/// <param name="o"> the object to be compared. </param>
		/// <returns> the comparison. </returns>
		public virtual int CompareTo(TLVEntry o)
		{
			// Orders by type id alone, so entries with equal ids compare as 0. o must not be null.
			if (o.getId() < m_id)
			{
				return 1;
			}
			else if (o.getId() > m_id)
			{
				return -1;
			}
            return 0;
		}
	}
}
