using System;
using System.Linq;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.properties.datatype;
using ILOG.J2CsMapping.Text;
using ILOG.J2CsMapping.Util;


namespace seldelio.sm3.intern.archive.properties.datatype {
	/// <summary>
	/// Provides access to properties of unsigned short integer type values.
	/// </summary>
	/// <seealso cref="DataType.USHORT" />
	/// 
	/// <since>4.5.0</since>
	public class UShortDataType : AbstractPrimitiveDataType {

		/// <summary>
		/// Sole constructor.<p />
		/// 
		/// For package scope use only.
		/// </summary>
		/// <param name="id">see {@link IPrimitiveDataType#getId()} </param>
		public UShortDataType(String id) : base(id) {}

		public override DataType getType() {
			return DataType.USHORT;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="key" /> in the
		/// specified <seealso cref="properties" />, as short value.
		/// </summary>
		/// <param name="properties"> the properties </param>
		/// <param name="key"> the key </param>
		/// <returns> the short property value associated with the given key,
		///         or the data type's default value if the key is unknown </returns>
		public short getShort(IProperties properties, String key) {
			if (!properties.ContainsKey(key))
				return (short) Convert.ToInt32(getDefaultValue());

			int ivalue = properties.getInt(key, 0);
			verifyValue(ivalue);
			// The cast keeps the low 16 bits, so a stored 65535 comes back as -1.
			return (short) ivalue;
		}

		/// <summary>
		/// Stores the specified unsigned short integer value in the given <seealso cref="properties" /> container
		/// under the specified <seealso cref="key" />.
		/// </summary>
		/// <param name="s"> the unsigned short integer value to store </param>
		/// <param name="properties"> the properties </param>
		/// <param name="key"> the key </param>
		/// <since>7.2.1</since>
		public void setShort(short s, IProperties properties, String key) {
			// Masking maps a negative short to its unsigned value, so -1 is stored as the int
			// 65535.
			int ivalue = s & 0xFFFF; // convert signed to unsigned
			verifyValue(ivalue);
			properties.putInt(key, ivalue);
		}

		/// <summary>
		/// Determines whether or not the specified object is a valid value 
		/// in the range of this <seealso cref="UShortDataType" />.
		/// </summary>
		/// <param name="value"> the value to verify. </param>
		/// <exception cref="ArgumentException"> if the value type is
		///                 not <code>null</code>, not compatible with the actual
		///                 data type, or not a valid value </exception>
		/// 
		public override void verifyValue(Object value) {
			// Byte and Int16 values are widened to their unsigned int value before the base range
			// check; Int32 values pass through unchanged.
			if (value is Byte) {
				value = ((Byte) value) & 0xFF;
			}
			else if(value is Int16) {
				value = ((Int16) value) & 0xFFFF;
			}
			base.verifyValue(value);
		}

		/// <summary>
		/// The same unsigned widening as in verifyValue is applied, so the default is stored as an
		/// int.
		/// </summary>
		public override void setDefaultValue(Object defaultValue) {
			if (defaultValue is Byte) {
				defaultValue = ((Byte) defaultValue) & 0xFF;
			}
			else if(defaultValue is Int16) {
				defaultValue = ((Int16) defaultValue) & 0xFFFF;
			}
			base.setDefaultValue(defaultValue);
		}

		/// <summary>
		/// Zero is offered as the default only if it passes verifyValue; otherwise null is
		/// returned.
		/// </summary>
		protected internal override Object computeDefaultValue() {
			try {
				int ivalue = 0;
				verifyValue(ivalue);
				return ivalue;
			}
			catch (  ArgumentException /*e*/) {
			}
			return null;
		}

		// from IDataType
		public override Object parse(String value) {
			try {
				int val;
				try {
					// Decimal text is tried first, then hexadecimal text with an optional "0x"
					// prefix.
					val = Int32.Parse(value);
				} catch (FormatException) {
					if(value.StartsWith("0x")) {
						value = value.Substring(2);
					}
					// Convert.ToInt32 with base 16 throws FormatException for invalid digits,
					// which becomes an ArgumentException below.
					val = Convert.ToInt32(value, 16);
				}
				verifyValue(val);
				return val;
			} catch (Exception e) when (e is FormatException || e is OverflowException) {
				throw new ArgumentException(e.Message, e);
			}
		}
	}
}
