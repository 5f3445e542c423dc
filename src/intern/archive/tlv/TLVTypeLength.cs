namespace seldelio.sm3.intern.archive.tlv
{

	/// <summary>
	/// The TLVTypeLength gives information about the max size of a TLV type.
	/// </summary>
	public class TLVTypeLength
	{
		/// <summary>
		/// Specifies the type with only one byte. Max Size is 254.
		/// </summary>
		public static TLVTypeLength ONE_BYTE = new TLVTypeLength("oneByte", 254);
		
		/// <summary>
		/// Specifies the type with two bytes. Max Size is 65534.
		/// </summary>
		public static TLVTypeLength TWO_BYTE = new TLVTypeLength("twoByte", 65534);

		private string m_name;
        /// <summary>
        /// The largest allowed type id; one more gives the all-ones terminator, 0xff or 0xffff.
        /// </summary>
        private int m_maxValue;

		/// <summary>
		/// Creates a new TLVTypeLength.
		/// </summary>
		/// <param name="name"> </param>
		/// <param name="maxValue"> </param>
		private TLVTypeLength(string name, int maxValue)
		{
			m_name = name;
			m_maxValue = maxValue;
		}

		/// <summary>
		/// Gets the name of this TLVTypeLength.
		/// </summary>
		/// <returns> the name. </returns>
		public string getName()
		{
			return m_name;
		}

		/// <summary>
		/// Gets the max value/size of this TLVTypeLength.
		/// </summary>
		/// <returns> the max value. </returns>
		public int getMaxValue()
		{
			return m_maxValue;
		}

		/// <summary>
		/// Parses the succeeding String and returns the TLVTypeLength.
		/// </summary>
		/// <param name="str"> the String to be parsed. </param>
		/// <returns> the TLVTypeLength according to the given String. Null if no one matches. </returns>
		public static TLVTypeLength parse(string str)
		{
			// A case-sensitive match against "oneByte" and "twoByte". Equals is called on the
			// constant, so str may be null.
			if (ONE_BYTE.getName().Equals(str))
			{
				return ONE_BYTE;
			}
			if (TWO_BYTE.getName().Equals(str))
			{
				return TWO_BYTE;
			}
			// Unknown names give null, which TLVContainer's constructor cannot take.
			return null;
		}
	}
}
