using System;
using System.Linq;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.properties.datatype;
using ILOG.J2CsMapping.Text;
using ILOG.J2CsMapping.Util;


namespace seldelio.sm3.intern.archive.properties.datatype {
	/// <summary>
	/// Provides access to properties of unsigned integer type values.
	/// </summary>
	/// <seealso cref="DataType.UINTEGER" />
	/// 
	/// <since>4.5.0</since>
	public class UIntegerDataType : AbstractPrimitiveDataType {

		/// <summary>
		/// Sole constructor.<p />
		/// 
		/// For package scope use only.
		/// </summary>
		/// <param name="id">see {@link IPrimitiveDataType#getId()} </param>
		public UIntegerDataType(String id) : base(id) {}

		public override DataType getType() {
			return DataType.UINTEGER;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="key" /> in the
		/// specified <seealso cref="properties" />, as integer value.
		/// </summary>
		/// <param name="properties"> the properties </param>
		/// <param name="key"> the key </param>
		/// <returns> the integer property value associated with the given key, or
		///         the data type's default value if the key is unknown </returns>
		public int getInteger(IProperties properties, String key) {
			if (!properties.ContainsKey(key))
				return (int) Convert.ToInt64(getDefaultValue());

			// The value is read as a long because unsigned 32-bit values above Int32.MaxValue do
			// not fit in an int.
			long lvalue = properties.getLong(key, 0L);
			verifyValue(lvalue);
			// The cast keeps the low 32 bits, so a stored 4294967295 comes back as -1; setInteger
			// masks it back the same way.
			return (int) lvalue;
		}

		/// <summary>
		/// Stores the specified unsigned integer value in the given <seealso cref="properties" /> container
		/// under the specified <seealso cref="key" />.
		/// </summary>
		/// <param name="i"> the unsigned integer value to store </param>
		/// <param name="properties"> the properties </param>
		/// <param name="key"> the key </param>
		/// <since>7.2.1</since>
		public void setInteger(int i, IProperties properties, String key) {
			// Masking widens the signed int to its unsigned 32-bit value, so -1 is stored as
			// 4294967295 rather than as a negative long.
			long lvalue = i & 0xFFFFFFFFL; // convert signed to unsigned
			verifyValue(lvalue);
			properties.putLong(key, lvalue);
		}

		/// <summary>
		/// Determines whether or not the specified object is a valid value 
		/// in the range of this <seealso cref="UIntegerDataType" />.
		/// </summary>
		/// <param name="value"> the value to verify. </param>
		/// <exception cref="ArgumentException"> if the value type is
		///                 not <code>null</code>, not compatible with the actual
		///                 data type, or not a valid value </exception>
		/// 
		public override void verifyValue(Object value) {
			// Boxed Byte, Int16 and Int32 values are widened to their unsigned long value before
			// the base range check, so a negative Int32 such as -1 is checked as 4294967295.
			if (value is Byte) {
				value = ((Byte) value) & 0xFFL;
			}
			else if(value is Int16) {
				value = ((Int16) value) & 0xFFFFL;
			}
			else if(value is Int32) {
				value = ((Int32) value) & 0xFFFFFFFFL;
			}
			
			base.verifyValue(value);
		}

		/// <summary>
		/// The same unsigned widening as in verifyValue is applied, so the default is stored as a
		/// long.
		/// </summary>
		public override void setDefaultValue(Object defaultValue) {
			if (defaultValue is Byte) {
				defaultValue = ((Byte) defaultValue) & 0xFFL;
			}
			else if(defaultValue is Int16) {
				defaultValue = ((Int16) defaultValue) & 0xFFFFL;
			}
			else if(defaultValue is Int32) {
				defaultValue = ((Int32) defaultValue) & 0xFFFFFFFFL;
			}
			
			base.setDefaultValue(defaultValue);
		}

		/// <summary>
		/// Zero is offered as the default only if it passes verifyValue; otherwise there is no
		/// default and null is returned.
		/// </summary>
		protected internal override Object computeDefaultValue() {
			try {
				Int64 lvalue = 0L;
				verifyValue(lvalue);
				return lvalue;
			}
			catch (  ArgumentException /*e*/) {
			}
			return null;
		}

		// from IDataType
		public override Object parse(String value) {
			try {
				Int64 val;
				try {
					// Decimal text is tried first, then hexadecimal text with or without a "0x"
					// prefix, so "10" parses as ten and "0x10" as sixteen.
					val = Int64.Parse(value);
				} catch (FormatException) {
					if(value.StartsWith("0x")) {
						value = value.Substring(2);
					}
					// NumberStyles.HexNumber rejects a leading "0x", which is why the prefix is
					// stripped first.
					val = Int64.Parse(value, System.Globalization.NumberStyles.HexNumber);
				}
				verifyValue(val);
				return val;
			} catch (FormatException e) {
				throw new ArgumentException(e.Message, e);
			}
		}
	}
}
